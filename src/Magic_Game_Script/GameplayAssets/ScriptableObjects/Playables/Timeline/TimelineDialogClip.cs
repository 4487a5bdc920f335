/*
 * Timeline clip that shows dialog lines when the playhead enters it and can pause the timeline
 * until the dialog ends. The base clip returns a default Playable; the concrete clip builds a
 * ScriptPlayable from its serialized behaviour template. The behaviour caches its PlayableDirector
 * at creation and launches the dialog on the first frame with non-zero weight. In play mode with
 * hasToPause, it schedules a pause that is applied when the clip pauses, and the dialog-end
 * callback sets the speed back to 1.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Magic.UI;

[System.Serializable]
public abstract class BaseTimelineDialogClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        Playable playable = default(Playable);
        return playable;
    }
}

[System.Serializable]
public class TimelineDialogBehaviour : PlayableBehaviour
{
    public DialogLineSelector dialogSelector;

    public bool HideDialogBackground = true;
    public bool needConfirmation;
    public bool hasToPause;

    protected bool clipPlayed = false;
    protected bool pauseScheduled = false;

    protected PlayableDirector director;

    public override void OnPlayableCreate (Playable playable)
    {
        // The resolver is a director only when a PlayableDirector plays the graph; otherwise
        // director stays null and PauseTimeline and ResumeTimeline do nothing.
        director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    // Called each time the playhead goes through the timeClip
    public override void ProcessFrame (Playable playable, FrameData info, object playerData)
    {
        // clipPlayed keeps the dialog from relaunching every frame; OnBehaviourPause clears it, so
        // re-entering the clip shows the lines again.
        if (!clipPlayed && info.weight > 0)
        {
			if (Application.isPlaying && hasToPause)
			{
				pauseScheduled = true;
            }
			
			LaunchDialog(playerData);
            clipPlayed = true;
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
		if (pauseScheduled)
		{
			pauseScheduled = false;
			PauseTimeline();
        }
        clipPlayed = false;
    }

    protected virtual void LaunchDialog(object playerData)
    {
        // A dialog already running is ended first so the new lines replace it.
        if (DialogManagerUI.singleton.IsDialogActive())
        {
            DialogManagerUI.singleton.EndOfDialog();
        }
        DialogManagerUI.singleton.LaunchDialog(dialogSelector.GetLines(), needConfirmation);
            // Each launch adds one handler, which OnDialogEnd removes when that dialog ends.
            DialogManagerUI.singleton.onDialogEnd += OnDialogEnd;
    }

    protected virtual void OnDialogEnd()
    {
			DialogManagerUI.singleton.onDialogEnd -= OnDialogEnd;
        if (hasToPause)
        {
				ResumeTimeline();
        }
		pauseScheduled = false;
    }

    protected void PauseTimeline()
    {
        if (director)
        {
				// Only root playable 0 is changed: speed 0 freezes the graph and ResumeTimeline's
				// speed 1 restores it.
				director.playableGraph.GetRootPlayable(0).SetSpeed(0);
        }
    }

    protected void ResumeTimeline()
    {
        if (director)
        {
				director.playableGraph.GetRootPlayable(0).SetSpeed(1);
        }
    }
}

[System.Serializable]
public class TimelineDialogClip : BaseTimelineDialogClip
{
    /// <summary>
    /// Serialized template; ScriptPlayable.Create copies its field values into the behaviour that
    /// actually runs.
    /// </summary>
    public TimelineDialogBehaviour dialogParameters = new TimelineDialogBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TimelineDialogBehaviour>.Create(graph, dialogParameters);
        return playable;
    }
}

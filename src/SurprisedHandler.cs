/*
 * Plays a short surprise reaction. StartSuprise records the start time, chooses the animation and
 * time limit, plays the animation, spawns an optional FX and runs the configured actions;
 * IsSurpriseFinished later reports when it is over. Settings come from the SurprisedData selected
 * by the current flags, and anim and move are looked up in the controller's children when not
 * assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;


public class SurprisedHandler : MagicBehavior, IFlagable
{
	[System.Serializable]
    public class SurprisedCouple : FlagDataCouple<SurprisedData>
    {
    }

    [System.Serializable]
    public class SurprisedFlagToData : FlagToDataList<SurprisedData, SurprisedCouple> { }

    public SurprisedFlagToData allData = new SurprisedFlagToData();

    public ControllerAnimation anim;

	public ControllerMovement move;

	private float timeStart;

	private float currentSurpriseDuration;

	private string currentSuppriseAnim = "";

	protected override void LinkAllDependencies()
	{
		if (anim == null)
		{
			anim = controller.GetComponentInChildren<ControllerAnimation>();
		}
		if (move == null)
		{
			move = controller.GetComponentInChildren<ControllerMovement>();
		}
	}

	public void StartSuprise(int surpriseTypeIndex = -1)
	{
		timeStart = Time.time;
        currentSuppriseAnim = allData.CurrentData.animationToPlay;
		// An index outside additionalSurpriseType, including the default of -1, falls back to the
		// default animation and maxDuration.
		if (surpriseTypeIndex >= 0 && allData.CurrentData.additionalSurpriseType != null && surpriseTypeIndex < allData.CurrentData.additionalSurpriseType.Length)
		{
			currentSuppriseAnim = allData.CurrentData.additionalSurpriseType[surpriseTypeIndex].animationToPlay;
			currentSurpriseDuration = allData.CurrentData.additionalSurpriseType[surpriseTypeIndex].maxDuration;
		}
		else
        {
			currentSurpriseDuration = allData.CurrentData.maxDuration;
		}
		// An empty animation name skips playback, and IsSurpriseFinished then relies on time
		// alone.
		if (currentSuppriseAnim != "")
		{
			anim.PlayAnim(currentSuppriseAnim);
		}
		if (allData.CurrentData.toSpawn != null && allData.CurrentData.toSpawn.RuntimeKeyIsValid())
		{
			// The FX is placed at the top of the movement bounds (center plus half-height), then
			// raised by yOffsetFxSpawn.
			FxSpawner.SpawnFx(allData.CurrentData.toSpawn, (Vector2)(move.GetControllerCenter() + Vector3.up * move.GetBounds().extents.y + Vector3.up * allData.CurrentData.yOffsetFxSpawn), default, true, move, anim, default);
		}
		if (allData.CurrentData.toDoWhenEnteringSurprised != null)
		{
			for (int i = 0; i < allData.CurrentData.toDoWhenEnteringSurprised.Length; i++)
			{
				allData.CurrentData.toDoWhenEnteringSurprised[i].Action(this);
			}
		}
	}

	public bool IsSurpriseFinished()
    {
		// The animator data is refreshed before CurrentStateInfo is read.
		anim.UpdateAnimatorData();
		// The surprise is finished once elapsed time exceeds the limit or the animator has left
		// the surprise state. For example, started at time 10 with a 0.5 limit, it reports
		// finished at 10.6 even if the animation is still playing.
		return Time.time - timeStart > currentSurpriseDuration || (currentSuppriseAnim != "" && !anim.CurrentStateInfo.IsName(currentSuppriseAnim));
    }

	public void SetThisFlags(List<Flag> flags)
	{
		allData.RefreshCurrentDataFromFlags(flags);
	}
}

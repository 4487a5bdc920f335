/*
 * Timeline track that accepts dialog clips and binds to any MonoBehaviour.
 */
using UnityEngine.Timeline;
using UnityEngine;

[TrackColor(0.5f, 0.3f, 0.5f)]
[TrackClipType(typeof(BaseTimelineDialogClip))]
[TrackBindingType(typeof(MonoBehaviour))]
public class TimelineDialogTrack : TrackAsset
{
	// empty
}

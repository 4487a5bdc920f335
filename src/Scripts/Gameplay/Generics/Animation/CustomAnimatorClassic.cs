/*
 * Plays named animations on a Spine SkeletonAnimation's state, one track per layer, and returns
 * the track entry so callers can adjust it. It also finds skeleton bones by name and reads clip
 * names from animator clip info.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

// Plays the controller's animations on its Spine skeleton
public class CustomAnimatorClassic : MonoBehaviour, ICustomAnimator
{
    public SkeletonAnimation skeletonAnim;

    public TrackEntry weaponTrackEntry;

    public string GetClipName(AnimatorClipInfo clipInfo)
    {
        return clipInfo.clip ? clipInfo.clip.name : "";
    }

    public TrackEntry PlayAnimation(string animationName, bool loop, int layer = 0)
    {
        // Setting an animation on a track replaces what was playing on that track.
        return skeletonAnim.AnimationState.SetAnimation(layer, animationName, loop);
    }

    // Plays at the given speed
    public TrackEntry PlayAnimation(string animationName, bool loop, int layer, float timeScale)
    {
        TrackEntry entry = PlayAnimation(animationName, loop, layer);
        if (entry != null)
        {
            entry.TimeScale = timeScale;
        }
        return entry;
    }

    public bool TryGetBoneData(string boneName, out Bone bone)
    {
        // Gives null when no skeleton animation is assigned or no bone has that name.
        bone = skeletonAnim ? skeletonAnim.Skeleton.FindBone(boneName) : null;
        return bone != null;
    }
}

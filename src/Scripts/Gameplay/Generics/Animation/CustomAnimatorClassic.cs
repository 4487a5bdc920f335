using Spine;
using Spine.Unity;
using UnityEngine;

// Plays the controller's animations on its Spine skeleton
public class CustomAnimatorClassic : MonoBehaviour
{
    public SkeletonAnimation skeletonAnim;

    public TrackEntry weaponTrackEntry;

    public string GetClipName(AnimatorClipInfo clipInfo)
    {
        return clipInfo.clip ? clipInfo.clip.name : "";
    }

    public TrackEntry PlayAnimation(string animationName, bool loop, int layer = 0)
    {
        return skeletonAnim.AnimationState.SetAnimation(layer, animationName, loop);
    }
}

/*
 * Answers bone and animator queries for an object animated without a skeleton. Every bone position
 * resolves to this GameObject's own transform position, and bone and custom animator lookups
 * return null. Only the Unity Animator's layer 0 state and clip info are refreshed, and only while
 * an Animator is assigned.
 */
using UnityEngine;
using MagicAssetsV2;

public class CheapControllerAnimation : ControllerAnimation
{
    public override Spine.Bone GetBone(string boneName)
    {
        return null;
    }

    public override Vector2 GetBonePosition(string boneName)
    {
        return (Vector2)GetGraphicObject().transform.position;
    }
    
    public override Vector2 GetWorldBonePosition(Spine.Bone bone)
    {
        return (Vector2)GetGraphicObject().transform.position;
    }

    public override ICustomAnimator GetCustomAnimator()
    {
        return null;
    }

    public override CustomAnimatorClassic GetCustomAnimatorClassic()
    {
        return null;
    }

    public override GameObject GetGraphicObject()
    {
        return gameObject;
    }

    public override bool ShouldUpdateAnimationEvenIfNotVisible()
    {
        // Animation keeps updating off-screen only during a cinematic.
        return CinematicManager.isInCinematic;
    }

    public override void UpdateAnimatorData()
    {
        if(Animator)
        {
            // Reads layer 0 only. The clip info overload refills the existing CurrentClipInfo list
            // instead of returning a new one.
            CurrentStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            Animator.GetCurrentAnimatorClipInfo(0, CurrentClipInfo);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }

    public void Update()
    {

    }
}

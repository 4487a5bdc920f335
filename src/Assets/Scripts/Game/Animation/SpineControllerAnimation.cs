/*
 * Spine-based animation controller for a character. Bone queries go through the cached
 * CustomAnimatorClassic skeleton, and its GameObject serves as the graphic object. The idleType
 * animator float is mirrored in a property. Missing references are found under the transform root
 * during dependency linking. OnStart reads the current layer-0 state and clip, then starts the
 * matching Spine animation.
 */
using Magic.StateMachine;
using Spine;
using UnityEngine;


/// <summary>
/// Values written to the animator's idleType float parameter through IdleTypeAnimParam.
/// </summary>
public static class IdleType
{
    public static float normal = 0;
    public static float pushedFront = 1;
    public static float pushedBack = 2;
    public static float waiting = 3;
    public static float nearCliff = 4;
    public static float nearCliffBack = 5;
}


public class SpineControllerAnimation : ControllerAnimation, IOnStart
{
    float idleTypeAnimParam = IdleType.normal;

    public float IdleTypeAnimParam
    {
        get { return idleTypeAnimParam; }
        set
        {
            // SetFloat is called only when the value changes, so assigning the same idle type
            // every frame costs nothing.
            if(idleTypeAnimParam != value)
            {
                Animator.SetFloat(AnimToHashCode.idleType,value);
            }
            idleTypeAnimParam = value;
        }
    }

    public CustomAnimatorClassic customAnimatorClassic;
    public StateMachine statemachine;
    public MeshFilter[] subMeshFilters;

    public override Bone GetBone(string boneName)
    {
        return customAnimatorClassic.skeletonAnim.Skeleton.FindBone(boneName);
    }

    public override Vector2 GetBonePosition(string boneName)
    {
        // The bone name must exist in the skeleton, because FindBone returns null otherwise.
        Bone bone = customAnimatorClassic.skeletonAnim.Skeleton.FindBone(boneName);
        // The bone's WorldX/WorldY are taken as local to the graphic object and turned into scene
        // coordinates through its transform.
        return GetGraphicObject().transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0));
    }

    public override Vector2 GetWorldBonePosition(Bone bone)
    {
        return GetGraphicObject().transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0));
    }

    public override ICustomAnimator GetCustomAnimator()
    {
        return customAnimatorClassic;
    }

    public override CustomAnimatorClassic GetCustomAnimatorClassic()
    {
        return customAnimatorClassic;
    }

    public override GameObject GetGraphicObject()
    {
        return customAnimatorClassic.gameObject;
    }


    public override bool ShouldUpdateAnimationEvenIfNotVisible()
    {
        // Keeps animating offscreen during a cinematic or while the FastRunTransition state is
        // active. A missing state machine counts as not active.
        return CinematicManager.isInCinematic || (statemachine && statemachine.IsStateActive("FastRunTransition"));
    }


    public override void UpdateAnimatorData()
    {
        if (Animator)
        {
            // Only layer 0 is read. CurrentClipInfo is refilled in place rather than reallocated.
            CurrentStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            Animator.GetCurrentAnimatorClipInfo(0, CurrentClipInfo);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (customAnimatorClassic == null)
        {
            // Fields assigned in the Inspector win; otherwise the first matching component under
            // the root is used.
            customAnimatorClassic = transform.root.GetComponentInChildren<CustomAnimatorClassic>();
        }

        if (statemachine == null)
        {
            statemachine = transform.root.GetComponentInChildren<StateMachine>();
        }
    
    }

    public void OnStart()
    {
        UpdateAnimatorData();
        // Syncs Spine to the clip the Animator starts in, using that state's loop flag. It is
        // skipped when layer 0 has no clip playing.
        if (customAnimatorClassic && CurrentClipInfo.Count > 0)
            customAnimatorClassic.PlayAnimation(customAnimatorClassic.GetClipName(CurrentClipInfo[0]), CurrentStateInfo.loop, 0,
                1);
    }
}

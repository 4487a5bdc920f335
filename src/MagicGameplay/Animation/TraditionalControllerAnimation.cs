/*
 * Animation controller for characters drawn with a SpriteRenderer instead of a Spine skeleton.
 * Bone queries answer with the sprite object's own position, and skeleton or custom-animator
 * lookups return null. It also mirrors the idleType animator float, finds missing references under
 * the transform root, and refreshes layer-0 state and clip info on start.
 */
using Magic.StateMachine;
using Spine;
using UnityEngine;


public class TraditionalControllerAnimation : ControllerAnimation, IOnStart
{
    float idleTypeAnimParam = IdleType.normal;

    public float IdleTypeAnimParam
    {
        get { return idleTypeAnimParam; }
        set
        {
            // The animator is written only on a change of value.
            if(idleTypeAnimParam != value)
            {
                Animator.SetFloat(AnimToHashCode.idleType,value);
            }
            idleTypeAnimParam = value;
        }
    }

    public SpriteRenderer spriteRenderer;
    public StateMachine statemachine;

    public override Bone GetBone(string boneName)
    {
        // There is no skeleton, so callers must handle a null bone.
        return null;
    }

    public override Vector2 GetBonePosition(string boneName)
    {

        // The bone name is ignored; any name gives the sprite object's local position.
        return GetGraphicObject().transform.localPosition;
    }

    public override Vector2 GetWorldBonePosition(Bone bone)
    {
        // The bone argument is ignored and the sprite object's world position is returned.
        return GetGraphicObject().transform.position;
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
        return spriteRenderer.gameObject;
    }


    public override bool ShouldUpdateAnimationEvenIfNotVisible()
    {
        // Keeps animating offscreen during a cinematic or while FastRunTransition is active.
        return CinematicManager.isInCinematic || (statemachine && statemachine.IsStateActive("FastRunTransition"));
    }


    public override void UpdateAnimatorData()
    {
        if (Animator)
        {
            CurrentStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            Animator.GetCurrentAnimatorClipInfo(0, CurrentClipInfo);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if(spriteRenderer == null)
        {
            // The first SpriteRenderer under the root becomes the graphic object.
            spriteRenderer = transform.root.GetComponentInChildren<SpriteRenderer>();
        }

        if (statemachine == null)
        {
            statemachine = transform.root.GetComponentInChildren<StateMachine>();
        }
    
    }

    public void OnStart()
    {
        UpdateAnimatorData();
    }
}

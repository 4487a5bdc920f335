using Spine;
using UnityEngine;


[ExecuteInEditMode]
public class MagicAnimationController : ControllerAnimation
{
    public MagicSpriteAnimation spriteAnimation;
    public MagicTransformAnimation transAnimation;

    [Tooltip("Use for enable on disable gameObject when playing animation")]
    public CustomEffectEnabler effectEnabler;

    /// <summary>
    /// Searches from transform.root, so the players may sit anywhere in the hierarchy; fields set
    /// in the inspector are kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (spriteAnimation == null)
        {
            spriteAnimation = transform.root.GetComponentInChildren<MagicSpriteAnimation>();
        }

        if (transAnimation == null)
        {
            transAnimation = transform.root.GetComponentInChildren<MagicTransformAnimation>();
        }
    }

    /// <summary>
    /// Effects switch first, then both players receive the same name; a player that is not assigned
    /// is skipped.
    /// </summary>
    public override void PlayAnim(string anim, int layer = 0)
    {
        if (effectEnabler != null)
        {
            effectEnabler.EnableObject(anim);
        }

        if (spriteAnimation != null)
            spriteAnimation.PlayAnim(anim);

        if (transAnimation != null)
            transAnimation.PlayAnim(anim);
    }

    public void PlayAnimAfterCurrent(string name)
    {
        if (spriteAnimation != null)
            spriteAnimation.PlayAfterCurrent(name);

        if (transAnimation != null)
            transAnimation.PlayAfterCurrent(name);
    }

    /// <summary>
    /// Unlike the play methods, this method and the query, lookup and stop methods below do not
    /// check for an unassigned player and throw if it is null.
    /// </summary>
    public bool IsPlayingSpriteAnimation()
    {
        return spriteAnimation.IsPlayingAnimation();
    }

    public void PlaySpriteAnim(string anim)
    {
        if (spriteAnimation != null)
            spriteAnimation.PlayAnim(anim);
    }

    public void PlaySpriteAnim(SpriteAnimationData anim)
    {
        if (spriteAnimation != null)
            spriteAnimation.PlayAnim(anim);
    }
    /// <summary>
    /// GetAnimByName may pick a random variant, so repeated calls for a multi-variant name can
    /// return different data.
    /// </summary>
    public SpriteAnimationData GetSpriteAnimationByName(string animName)
    {
        var anim = spriteAnimation.GetAnimByName(animName);
        if (anim != null)
        {
            return anim;
        }
        return null;
    }

    /// <summary>
    /// Goes through the same lookup, so it may draw a random value; an entry that is not
    /// SpriteAnimationData counts as absent.
    /// </summary>
    public bool InSpriteAnimList(string animName)
    {
        if (spriteAnimation.GetAnimByName(animName) == null) return false;
        return true;
    }

    public override void PlaySpriteAnimationAfterCurrent(string nextAnim)
    {
        spriteAnimation.PlayAfterCurrent(nextAnim);
    }

    public void StopCurrentSpriteAnimation()
    {
        spriteAnimation.StopCurrentAnim();
    }

    public bool IsPlayingTransformAnimation()
    {
        return transAnimation.IsPlayingAnimation();
    }

    public void PlayTransformAnim(string anim, int layer = 0)
    {
        if (transAnimation != null)
            transAnimation.PlayAnim(anim);
    }

    public void PlayTransformAnim(TransformAnimationData anim, int layer = 0)
    {
        if (transAnimation != null)
            transAnimation.PlayTransformAnimation(anim);
    }

    /// <summary>
    /// Same lookup on the transform player, with the same random-variant and wrong-type behaviour.
    /// </summary>
    public TransformAnimationData GetTransformAnimationByName(string animName)
    {
        var anim = transAnimation.GetAnimName(animName);
        if (anim != null)
        {
            return anim;
        }
        return null;
    }

    public bool InTransformAnimList(string animName)
    {
        if (transAnimation.GetAnimName(animName) == null) return false;
        return true;
    }

    public void PlayTransformAnimAfterCurrent(string nextAnim)
    {
        transAnimation.PlayAfterCurrent(nextAnim);
    }

    public void StopCurrentTransformAnimation()
    {
        transAnimation.StopCurrentAnim();
    }

    //Unused
    #region Unused
    public override Vector2 GetWorldBonePosition(Bone bone)
    {
        // Ignores the bone and returns this object's position, as GetBonePosition does.
        return GetGraphicObject().transform.position;
    }

    public override bool ShouldUpdateAnimationEvenIfNotVisible()
    {
        // Keeps updating offscreen only while CinematicManager reports a cinematic.
        return CinematicManager.isInCinematic;
    }

    public override void UpdateAnimatorData()
    { }

    public override Bone GetBone(string boneName)
    { return null; }

    public override Vector2 GetBonePosition(string boneName)
    { return GetGraphicObject().transform.position; }

    public override ICustomAnimator GetCustomAnimator()
    { return null; }

    public override CustomAnimatorClassic GetCustomAnimatorClassic()
    { return null; }

    public override GameObject GetGraphicObject()
    { return gameObject; }
    #endregion
}

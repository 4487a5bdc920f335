/*
 * Animates visualRoot's local scale, position and z rotation from the curves in a named animation
 * asset. SetCurrentAnim picks the data and fixes a random speed and amplitude for the run;
 * OnUpdate then samples the curves and advances time. When the duration passes, a looping
 * animation repeats; any other animation ends and gives way to the queued name, or, with
 * playRandomAnimAfterStop, to a fresh pick of the last name. Setting ShouldPlayAnims to false
 * pauses playback without losing its place.
 */
using Sirenix.Utilities;
using System;
using System.Linq;
using UnityEngine;

public class MagicTransformAnimation : MagicCustomAnimation, IOnStart, IOnUpdate, IOnEnable
{
    public string defaultAnimation = "RoamingNano";

    public Transform visualRoot;
    public MagicAnimationDataList[] transformAnimation;
    public bool playRandomAnimAfterStop;

    public bool ShouldPlayAnims { get; set; } = true;

    private string nextAnimToPlay = null;
    private TransformAnimationData currentAnim;
    /// <summary>
    /// OnUpdate checks this flag rather than currentAnim; a failed lookup clears it but can leave
    /// currentAnim set.
    /// </summary>
    private bool hasCurrentAnim = false;

    private float timeSinceTransformAnimBegin = 0;
    private float timeScale;
    private float animationTime;
    private float animationRandomizeMul;
    /// <summary>
    /// Set only by PlayAnim(string), so PlayTransformAnimation leaves the previous name in place
    /// for a later replay.
    /// </summary>
    string lastAnimName;

    protected override void LinkAllDependencies()
    { }

    public void OnStart()
    {
        PlayAnim(defaultAnimation);
    }

    public void OnUpdate()
    {
        if (!ShouldPlayAnims)
        {
            return;
        }

        if (hasCurrentAnim)
        {
            EffectivePlayAnim();
        }
    }

    public override void PlayAnim(string animName)
    {
        if (string.IsNullOrEmpty(animName))
        {
            return;
        }
        // Unlike the sprite player, an unknown name stops the current transform animation, because
        // SetCurrentAnim clears hasCurrentAnim on null.
        nextAnimToPlay = "";
        lastAnimName = animName;
        SetCurrentAnim(GetAnimName(animName));
    }

    public void PlayTransformAnimation(TransformAnimationData animToPlay)
    {
        nextAnimToPlay = "";
        SetCurrentAnim(animToPlay);
    }

    public override void PlayAfterCurrent(string nextAnim)
    {
        if (!string.IsNullOrEmpty(nextAnim))
        {
            nextAnimToPlay = nextAnim;
        }
    }

    /// <summary>
    /// Same rule as the sprite lookup: the first matching list wins, several variants give a random
    /// pick, an empty list throws, and a non-transform entry gives null.
    /// </summary>
    public TransformAnimationData GetAnimName(string name)
    {
        for (int i = 0; i < transformAnimation.Length; i++)
        {
            if (transformAnimation[i] != null && transformAnimation[i].animName == name)
            {
                if (transformAnimation[i].magicAnimationDatas.Count > 1)
                {
                    return transformAnimation[i].magicAnimationDatas[UnityEngine.Random.Range(0, transformAnimation[i].magicAnimationDatas.Count)] as TransformAnimationData;
                }
                else
                {
                    return transformAnimation[i].magicAnimationDatas[0] as TransformAnimationData;
                }
            }
        }

        return null;
    }

    private void SetCurrentAnim(TransformAnimationData animData)
    {
        if (animData != null)
        {
            StopCurrentAnim();
            currentAnim = animData;
            hasCurrentAnim = true;
            timeSinceTransformAnimBegin = 0;
            // Speed is 1/duration plus a random extra of up to randomAnimationDurationOffset;
            // duration 2, offset 0.2 and a draw of 0.5 give 0.6. The curves are sampled at elapsed
            // time times this speed.
            timeScale = 1 / currentAnim.transformAnimDuration + UnityEngine.Random.value * currentAnim.randomAnimationDurationOffset;
            // Amplitude factor centred on 1: randomAnimationOffset 0.4 gives a value between 0.8
            // and 1.2, applied to scale, position and rotation alike.
            animationRandomizeMul = 1 + (UnityEngine.Random.value - 0.5f) * currentAnim.randomAnimationOffset;
        }
        else
        {
            hasCurrentAnim = false;
        }
    }

    void EffectivePlayAnim()
    {
        // With a duration of zero or less, the animation never advances or ends, so it stays
        // current with no visible change.
        if (currentAnim.transformAnimDuration > 0)
        {
            if (timeSinceTransformAnimBegin <= currentAnim.transformAnimDuration)
            {
                if (visualRoot)
                {
                    // Curves are sampled before time advances, so each frame shows the
                    // animationTime computed on the previous frame.
                    UpdateScale();
                    UpdatePosition();
                    UpdateRotation();
                }
                timeSinceTransformAnimBegin += Time.deltaTime;
                animationTime = timeSinceTransformAnimBegin * timeScale;
            }
            else
            {
                // A looping animation survives StopCurrentAnim with its time reset and keeps the
                // same speed and amplitude, but a queued name still replaces it.
                StopCurrentAnim();
                if (!string.IsNullOrEmpty(nextAnimToPlay))
                {
                    PlayAnim(nextAnimToPlay);
                    nextAnimToPlay = null;
                }
                else if (playRandomAnimAfterStop)
                {
                    PlayAnim(lastAnimName);
                }

            }
        }
    }

    private void UpdateScale()
    {
        var calScale = currentAnim.scaleOverTime.Evaluate(animationTime) * animationRandomizeMul;
        // Scale is uniform in x and y, with z held at 1.
        Vector3 newScale = new Vector3(calScale, calScale, 1f);
        visualRoot.localScale = newScale;
    }

    private void UpdatePosition()
    {
        visualRoot.localPosition = new Vector3(currentAnim.posYoverTime == null ? 0f : currentAnim.posXOverTime.Evaluate(animationTime) * animationRandomizeMul,
            currentAnim.posYoverTime == null ? 0f : currentAnim.posYoverTime.Evaluate(animationTime) * animationRandomizeMul, 0f);
    }

    private void UpdateRotation()
    {
        visualRoot.localRotation = Quaternion.Euler(0, 0, currentAnim.rotationOverTime == null ? 0f : currentAnim.rotationOverTime.Evaluate(animationTime) * animationRandomizeMul);

    }

    /// <summary>
    /// Always rewinds time, but clears only a non-looping animation, so calling this on a looping
    /// one just restarts it.
    /// </summary>
    public override void StopCurrentAnim()
    {
        timeSinceTransformAnimBegin = 0;
        if (hasCurrentAnim && currentAnim.WrapMode != WrapMode.Loop)
        {
            currentAnim = null;
            hasCurrentAnim = false;
        }
    }

    public override bool IsPlayingAnimation()
    {
        return hasCurrentAnim;
    }

    public void OnEnableBehavior()
    {
        ShouldPlayAnims = true;
    }
}

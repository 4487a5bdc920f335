/*
 * Plays frame-by-frame sprite animations on a SpriteRenderer from named groups of
 * SpriteAnimationData, choosing a random variant when a group holds several. PlayAnim resets
 * timing state through SetAnimValue; each OnUpdate then calls EffectivePlayAnim, which shows the
 * current frame and advances the index from elapsed time until the clip's duration passes. At the
 * end, AnimationEnd stops the clip, then either starts the name queued by PlayAfterCurrent or
 * restarts a looping clip by name, which re-rolls its variant.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class MagicSpriteAnimation : MagicCustomAnimation, IOnAwake, IOnStart, IOnUpdate
{
    public string defaultAnimation = "RoamingNano";

    public MagicAnimationDataList[] spriteAnimation;

    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Holds a name queued to play after the current clip. Explicit PlayAnim calls set it to empty,
    /// which drops anything queued.
    /// </summary>
    private string nextAnimToPlay = null;
    SpriteAnimationData currentAnim;

    /// <summary>
    /// Seconds per frame: duration divided by sprite count, so a 1 s clip of 4 sprites switches
    /// every 0.25 s.
    /// </summary>
    float switchSpriteEvery;
    float lastSpriteSwitchTime = 0f;
    float timeSinceAnimBegin = 0f;
    int spriteIndex = 0;

    protected override void LinkAllDependencies()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = controller.transform.root.GetComponentInChildren<SpriteRenderer>();
        }
    }

    public void OnAwake()
    {
        // Replaces any assigned or linked renderer with the one on this object.
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void OnStart()
    {
        PlayAnim(defaultAnimation);
    }

    public void OnUpdate()
    {
        if (currentAnim != null)
            EffectivePlayAnim(currentAnim);
    }

    public void PlayAnimationInEditor(SpriteAnimationData animToPlay)
    {
        float episodeTime = 0;

        SetAnimValue(animToPlay);

        // The loop never yields, so it runs to completion inside this call; the deltaTime check
        // stops it from spinning forever when time is paused.
        while (episodeTime < animToPlay.animationDuration && Time.deltaTime > 0)
        {
            episodeTime += Time.deltaTime;
            EffectivePlayAnim(animToPlay);
        }
    }

    public override void PlayAfterCurrent(string nextAnim)
    {
        if (!string.IsNullOrEmpty(nextAnim))
        {
            nextAnimToPlay = nextAnim;
        }
    }

    public override void PlayAnim(string animName)
    {
        if (string.IsNullOrEmpty(animName))
        {
            return;
        }
        nextAnimToPlay = "";
        SpriteAnimationData animData = GetAnimByName(animName);
        SetAnimValue(animData);
    }

    public void PlayAnim(SpriteAnimationData animToPlay)
    {
        nextAnimToPlay = "";
        SetAnimValue(animToPlay);
    }

    void SetAnimValue(SpriteAnimationData animToPlay)
    {
        if (animToPlay != null)
        {
            currentAnim = animToPlay;
            spriteIndex = 0;
            timeSinceAnimBegin = 0;
            lastSpriteSwitchTime = 0;
            SpriteAnimationData wantedAnimData = animToPlay;

            // With zero duration or no sprites, the previous step length is kept.
            if (wantedAnimData.animationDuration > 0 && wantedAnimData.animationSprites.Length > 0)
            {
                switchSpriteEvery = wantedAnimData.animationDuration / wantedAnimData.animationSprites.Length;
            }
        }
    }

    public SpriteAnimationData GetAnimByName(string name)
    {
        for (int i = 0; i < spriteAnimation.Length; i++)
        {
            var anim = spriteAnimation[i];
            if (anim != null && anim.animName == name)
            {
                // Each lookup of a group with several variants picks one at random, so replays of
                // a looping clip can differ.
                if (anim.magicAnimationDatas.Count > 1)
                {
                    // If the entry is not a SpriteAnimationData, this yields null and SetAnimValue
                    // leaves the current clip playing.
                    return anim.magicAnimationDatas[UnityEngine.Random.Range(0, anim.magicAnimationDatas.Count)] as SpriteAnimationData;
                }
                else
                {
                    return anim.magicAnimationDatas[0] as SpriteAnimationData;
                }
            }
        }
        return null;
    }

    int GetNewSpriteIndex()
    {
        float newIndexFloat = 0;
        if (lastSpriteSwitchTime > 0 && switchSpriteEvery > 0)
        {
            // After the first switch, lastSpriteSwitchTime trails timeSinceAnimBegin by one
            // frame's deltaTime, so a 0.016 s frame against a 0.25 s step gives ceil(0.064) = 1.
            newIndexFloat = (timeSinceAnimBegin - lastSpriteSwitchTime) / switchSpriteEvery;
        }
        else
        {
            newIndexFloat = spriteIndex++;
        }

        return Mathf.CeilToInt(newIndexFloat);
    }

    void EffectivePlayAnim(SpriteAnimationData animation)
    {
        if (animation == null)
        {
            return;
        }

        int spriteArrayLength = animation.animationSprites.Length;

        // Inside the duration, a non-looping clip that runs out of sprites keeps showing its last
        // one until time is up.
        if (timeSinceAnimBegin <= animation.animationDuration)
        {
            if (spriteIndex >= 0 && spriteIndex < spriteArrayLength)
            {
                spriteRenderer.sprite = animation.animationSprites[spriteIndex];

                spriteIndex += GetNewSpriteIndex();

                lastSpriteSwitchTime = timeSinceAnimBegin;
            }
            else if (animation.wrapMode == WrapMode.Loop)
            {
                // Restarts the frames only; timeSinceAnimBegin keeps counting toward the clip's
                // duration.
                spriteIndex = 0;
                lastSpriteSwitchTime = 0;
            }

            timeSinceAnimBegin += Time.deltaTime;
        }
        else
        {
            AnimationEnd(GetAnimName(animation), animation.wrapMode);
        }
    }

    private string GetAnimName(SpriteAnimationData animData)
    {
        for (int i = 0; i < spriteAnimation.Length; i++)
        {
            var anim = spriteAnimation[i];
            if (anim == null)
            {
                continue;
            }
            for (int j = 0; j < anim.magicAnimationDatas.Count; j++)
            {
                if (anim.magicAnimationDatas[j] == animData)
                {
                    return anim.animName;
                }
            }
        }
        return null;
    }

    private void AnimationEnd(string spriteAnimationName, WrapMode animationWrapMode)
    {
        StopCurrentAnim();

        if (!string.IsNullOrEmpty(nextAnimToPlay))
        {
            // PlayAnim clears the queue to empty; it is then set to null.
            PlayAnim(nextAnimToPlay);
            nextAnimToPlay = null;
        }
        else if (animationWrapMode == WrapMode.Loop)
        {
            // If the clip's group name cannot be found, PlayAnim receives null and returns,
            // leaving nothing playing.
            PlayAnim(spriteAnimationName);
        }
    }

    public override void StopCurrentAnim()
    {
        currentAnim = null;
        spriteIndex = 0; timeSinceAnimBegin = 0;
        lastSpriteSwitchTime = 0;
    }

    public override bool IsPlayingAnimation()
    {
        return currentAnim != null;
    }
}

/*
 * Settings for a sprite-swap animation: a duration in seconds, a wrap mode and the frames to show.
 */
using UnityEngine;


public class SpriteAnimationData : MagicAnimationData
{
    [Tooltip("Animation time in second.")]
    public float animationDuration;

    public WrapMode wrapMode;

    [Space, Tooltip("Sprite to switch to play animation")]
    public Sprite[] animationSprites;

}

/*
 * Common play, queue, stop and query contract the controller uses for both animation players.
 */
using UnityEngine;

public abstract class MagicCustomAnimation : MagicBehavior
{
    public abstract void StopCurrentAnim();
    public abstract void PlayAnim(string animName);
    public abstract void PlayAfterCurrent(string nextAnim);
    public abstract bool IsPlayingAnimation();
}

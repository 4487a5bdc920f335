/*
 * Freezes the caller's animator for duration seconds. Action sets its speed to zero and registers
 * the ControllerAnimation as the delayable param, and PerformActionAtEnd sets the speed back to 1.
 */
using UnityEngine;

public class StopAnimatorGameAction : GameAction, IDelayable
{
    public float duration = 0.2f;
    
    public override void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
        {
            return;
        }

        ControllerAnimation anim = null;
        if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out anim) && anim.Animator)
        {
            anim.Animator.speed = 0;
            DelayableManager.AddDelayable(this, duration, anim, false, false, "");
        }
    }
    
    public void PerformActionAtEnd(object param, float totalTime)
    {
        ControllerAnimation anim = param as ControllerAnimation;
        if (anim)
        {
            // Restores to 1, not to whatever speed the animator had before the freeze.
            anim.Animator.speed = 1;
        }
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime) {}
}

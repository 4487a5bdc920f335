/*
 * Plays the animation named by anim on the caller's controller. This happens only when the caller
 * is a MagicBehavior whose controller has a ControllerAnimation; otherwise it does nothing.
 */
using UnityEngine;

public class PlayAnimGameAction : GameAction
{
    public string anim = "Missing Name";

    public override void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
        {
            return;
        }

        ControllerAnimation anim = null;
        if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out anim))
        {
            anim.PlayAnim(this.anim);
        }
    }
}

/*
 * Asks the caller controller's StretchAndSquashVisualHandler to apply this action as an effect,
 * with the handler reading the settings from it. This happens only when the caller is a
 * MagicBehavior, its controller has both that handler and a ControllerAnimation, and the current
 * renderer type matches `renderType`.
 */
using UnityEngine;


public class StretchAndSquashAction : GameAction
{
    public float duration = 1;
    public ControllerAnimation.RendererType renderType = ControllerAnimation.RendererType.All;

    /// <summary>
    /// Range only limits the value in the Inspector. Code can still set values outside -1..1.
    /// </summary>
    [Range(-1, 1)]
    public float deformationRatio;

    public override void Action(MonoBehaviour actionCaller)
    {
        if (actionCaller is MagicBehavior)
        {
            StretchAndSquashVisualHandler scsVisualhandler = null;
            ControllerAnimation animationCpt = null;

            if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out scsVisualhandler)
                && (actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out animationCpt))
            {
                // `All` passes at once. Any other value passes when it shares at least one flag
                // bit with the current renderer type.
                if (renderType == ControllerAnimation.RendererType.All || (animationCpt.CurrentRendType & renderType) != 0)
                {
                    scsVisualhandler.ApplyEffect(this);
                }
            }
        }
    }
}

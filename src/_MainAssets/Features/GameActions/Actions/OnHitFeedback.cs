/*
 * Starts a damage blink on a MagicBehavior's controller. It hands itself, with its duration and
 * gradient, to the controller's AnimateDamageFeedback together with its ControllerAnimation.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicVisual.VisualObject;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.VFX;

public class OnHitFeedback : GameAction
{
    public float duration = 0.2f;
    [GradientUsage(true)]
    public Gradient blinkGradient = new Gradient();

    public override void Action(MonoBehaviour actionCaller)
    {
        MagicBehavior mb = (MagicBehavior)actionCaller;
        if (mb == null)
            return;

        ControllerAnimation controllerAnimation = null;
        AnimateDamageFeedback animateFeedbackRef = null;
        mb.controller.TryGetSpecificBehavior(out controllerAnimation);
        mb.controller.TryGetSpecificBehavior(out animateFeedbackRef);

        // Both components are required; if either is missing, nothing happens.
        if (animateFeedbackRef != null && controllerAnimation != null)
        {
            animateFeedbackRef.StartHitAnimation(controllerAnimation, this);
        }
    }
}

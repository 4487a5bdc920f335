/*
 * Shows a fixed or localized text as floating feedback at a hit point or at a controller's centre,
 * through FeedbackTextSpawner. Colour and size come from this action's overrides only. No status
 * settings are passed, so no extra hit actions run.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicVisual.Runtime.Visual.Animation;
using Magic.Packages.MagicVisual.VisualObject;
using UnityEngine;
using UnityEngine.Events;

public class OnHitFeedbackTextAction : OnHitAction
{
    public MagicAsset displayAsset;
    public Vector2 offset;
    public bool useTerm;
    [I2Term]
    public string term;
    public string directText;
    public bool overrideTextColor;
    public Color overrideColor = Color.white;

    public bool overrideTextSize;

    public float sizeMultiplier = 1;

    public override void Action(MonoBehaviour actionCaller)
    {
        MagicBehavior mb = actionCaller as MagicBehavior;
        if (mb == null)
            return;

        ControllerMovement cm = null;
        if (mb.controller.TryGetSpecificBehavior(out cm))
        {
            // Without a ControllerMovement on the controller, no text is shown.
            DisplayFeedback(cm.GetControllerCenter());
        }
    }

    /// <summary>
    /// The giver is ignored; the text appears at the receiver's centre.
    /// </summary>
    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        Action(receiver);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // Uses the collision point as given; a zero point places the text at the world origin plus
        // offset.
        DisplayFeedback(collision2D.point);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D , Vector2 contactPoint)
    {
        DisplayFeedback(contactPoint);
    }

    public override void Action(Vector2 direction)
	{
	}

    private void DisplayFeedback(Vector2 position)
    {
        // With useTerm, the term is passed on and translated by the text object; otherwise
        // directText is shown as is.
        string text = useTerm ? term : directText;
        float size = overrideTextSize ? sizeMultiplier : 1;
        FeedbackTextSpawner.SpawnTextFeedback(displayAsset, position + offset, text, useTerm, size, overrideTextColor, overrideColor);
    }
}

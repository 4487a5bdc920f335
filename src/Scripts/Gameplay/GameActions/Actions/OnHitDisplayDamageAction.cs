/*
 * Shows the last damage a receiver took as pooled floating text at the hit point. Display settings
 * come from the DisplayDamageInfo singleton. The value is scaled either by this action's
 * multiplier or by the global player damage multiplier. Status effects on the attacker can add
 * visual overrides and extra hit actions.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class OnHitDisplayDamageAction : OnHitAction
{
	public MagicAsset damageDisplayAsset;
	public Vector2 offset;
	public float mulitplier = 1;
	public bool applyGameplayHandlerMultiplier;
	public bool changeColorDependingOnDamageType = true;

	public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
	{
        // A contact point of exactly zero is treated as missing, and the receiver's position is
        // used instead.
        Action(receiver , atkCpt , originalAttacker , collision2D , collision2D.point == Vector2.zero ? (Vector2)receiver.transform.position : collision2D.point);
	}

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D , Vector2 contactPoint)
    {
        if (!CanDisplayDamage())
            return;

        DisplayDamageInfo ddi = SingletonScriptableObject<DisplayDamageInfo>.Instance;

        Vector2 os = offset;
        // Mirrors the horizontal offset when the attacker is right of the contact point, so the
        // text drifts away from the attacker. Example: offset (0.5, 1), attacker at x = 5, contact
        // at x = 3 gives (-0.5, 1).
        if (ddi.horizontalOffsetDependOnPostion && atkCpt != null)
        {
            if (atkCpt.controller.transform.position.x > contactPoint.x)
                os.x *= -1;
        }

        float damage = GetDamage(receiver);

        // Negative damage is never shown; zero is shown only when stillShowIfZero is set.
        if (((ddi.stillShowIfZero && damage == 0) || damage > 0))
        {
            string text = damage.ToString(ddi.damageFormat);
            float textSize = ddi.GetSizeMultiplier(damage);
            Color customColor = ddi.GetColor(receiver.LastReceivedDamageType);
            StatusFeedbackDataList.DamageVisualSettings settings = null;
            // Status settings are looked up only when the attacker has temporary statuses applied.
            if (ddi.checkStatuFeedbackModifier && SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance && atkCpt != null && atkCpt.TemporaryStatusApplied.Count > 0)
                settings = SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetDamageVisualSettingsFromStatus(atkCpt.TemporaryStatusApplied);
            // Passes useHitAction as true, so status-driven extra actions that are on-hit actions
            // receive the full hit context.
            FeedbackTextSpawner.SpawnTextFeedback(damageDisplayAsset, contactPoint + os, text, false, textSize, changeColorDependingOnDamageType, customColor, settings, true, receiver, atkCpt, collision2D);
        }
    }

    public override void Action(Vector2 direction)
	{
	}

	public override void Action(MonoBehaviour caller, ContactPoint2D collision2D)
	{
        MagicBehavior magicBehavior = caller as MagicBehavior;
		if (magicBehavior != null)
		{
            // Uses the caller directly when it is a DamageReceiver, otherwise looks one up on its
            // controller. Either way, no attacker is passed and the receiver's position is the
            // contact point.
            DamageReceiver directReceiver = magicBehavior as DamageReceiver;
			if (directReceiver != null)
				Action(directReceiver, null, null, collision2D, directReceiver.controller.transform.position);
			else
			{
				DamageReceiver dmgRecevier = null;
				if (magicBehavior.controller.TryGetSpecificBehavior(out dmgRecevier))
					Action(dmgRecevier, null, null, collision2D, dmgRecevier.controller.transform.position);
			}
		}
	}

	public float GetDamage(DamageReceiver receiver)
	{
		// The two multipliers are exclusive: with the global multiplier on, mulitplier is ignored.
		// Example: 20 damage × mulitplier 1.5 shows 30.
		return receiver.LastReceivedDamage * (applyGameplayHandlerMultiplier ? SingletonScriptableObject<GameplayHandler>.Instance.playerDamageMultiplier : mulitplier);
	}

	/// <summary>
	/// Override point for subclasses that suppress the display; here it always allows it.
	/// </summary>
	protected virtual bool CanDisplayDamage()
	{
		return true;
	}
}

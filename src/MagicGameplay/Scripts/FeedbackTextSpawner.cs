/*
 * Spawns a pooled floating-text feedback object at a world position and configures its text, scale
 * and colour. The short overload forwards to the full one with plain text, no colour override and
 * white. The full overload applies the caller's colour override first, then any damage-visual
 * settings from status effects, which can recolour, rescale and fire extra hit actions. The text
 * falls back to its prefab colour only when neither step changed it.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class FeedbackTextSpawner
{
    /// <summary>
    /// Wrapper for non-localized text that keeps the prefab colour unless the damage settings
    /// change it.
    /// </summary>
    public static void SpawnTextFeedback(MagicAsset textAsset, Vector3 position, string text, float size, StatusFeedbackDataList.DamageVisualSettings settings = null, bool useHitAction = false, MagicBehavior receiver = null, FightComponent atkCpt = null, ContactPoint2D collision2D = new ContactPoint2D())
    {
        SpawnTextFeedback(textAsset, position, text, false, size, false, Color.white, settings, useHitAction, receiver, atkCpt, collision2D);
    }

    public static void SpawnTextFeedback(MagicAsset textAsset, Vector3 position, string text, bool useTerm, float size, bool overrideTextColor, Color color, StatusFeedbackDataList.DamageVisualSettings settings = null, bool useHitAction = false, MagicBehavior receiver = null, FightComponent atkCpt = null, ContactPoint2D collision2D = default)
    {
        // The first element of the pool's returned tuple is the spawned object, which must carry a
        // FeedbackTextBehaviour.
        FeedbackTextBehaviour feedback = PoolManager.InstantiateAtPos(textAsset, position, Quaternion.identity).Item1.GetComponent<FeedbackTextBehaviour>();

        if (useTerm)
        {
            feedback.SetLocalizeText(text);
        }
        else
            feedback.SetText(text);

        feedback.SetScaleMultiplier(size);

        // Records whether any step recoloured the text, so the default colour is restored only
        // when nothing did.
        bool changed = false;
        if (overrideTextColor)
        {
            feedback.SetTextColor(color);
            changed = true;
        }

        if (settings != null)
        {
            if (settings.changeColor)
            {
                feedback.SetTextColor(settings.color);
                changed = true;
            }

            // Scales from the caller's base size, not from the current scale: size 2 with
            // sizeMultiplier 1.5 gives 3.
            if (settings.changeSize)
                feedback.SetScaleMultiplier(size * settings.sizeMultiplier);

            // Each extra action gets the full hit context only when useHitAction is set and it is
            // an OnHitAction; otherwise it falls back to the receiver-and-attacker overload, or to
            // the receiver-only overload when there is no attacker.
            for (int i = 0; i < settings.onHitAdditionalAction.Length; i++)
            {
                OnHitAction oha = settings.onHitAdditionalAction[i] as OnHitAction;
                if (oha != null && useHitAction)
                {
                    oha?.Action(receiver as DamageReceiver, atkCpt, atkCpt != null ? atkCpt.controller : null, collision2D);
                }
                else
                {
                    if (atkCpt)
                        settings.onHitAdditionalAction[i]?.Action(receiver, atkCpt);
                    else
                        settings.onHitAdditionalAction[i]?.Action(receiver);
                }
            }
        }

        // A pooled object may still carry the colour from an earlier use, so an unchanged text is
        // reset to the colour cached in Awake.
        if (!changed)
            feedback.ReinitColor();
    }
}

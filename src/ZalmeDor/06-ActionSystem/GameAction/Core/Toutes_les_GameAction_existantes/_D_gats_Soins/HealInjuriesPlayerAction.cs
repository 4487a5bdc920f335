/*
 * Reduces the first player's permanent damage, either by a flat amount or by a percentage, and can
 * spawn floating text with the amount healed. The amount is negated and passed to
 * AddPermanentDamage. The displayed number is read back from LastPermanentDamagesHeal, so it shows
 * what the health manager applied rather than what was requested.
 */
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[Serializable]
/// <summary>
/// Soigne le joueur
/// </summary>
public class HealInjuriesPlayerAction : GameAction, IGameActionWithValue
{
    public Color textColor = Color.gray;
    public bool isPercentageValue = false;
    /// <summary>
    /// Les dégâts permanents à appliquer au joueur.
    /// </summary> 
    public float addPermanentDamagesValue = 0f;
    public bool displayFloatingText;
    public MagicAsset floatingText;

    public override void Action(MonoBehaviour actionCaller)
    {
        ClassicHealthManager healthManager = null;
        var player = PlayerSpawner.GetFirstPlayer()?.controller;
        player?.TryGetSpecificBehavior<ClassicHealthManager>(out healthManager);
        if(healthManager != null)
        {
            float healAmount = 0;
            if(isPercentageValue)
            {
                // This is a percentage of CurrentMaxLife - CurrentLife + CurrentPermanentDamage.
                // For example, max 100, current 60, permanent 20 and a value of 50 give
                // (100-60+20)*0.5 = 30.
                healAmount = (healthManager.CurrentMaxLife - healthManager.CurrentLife + healthManager.CurrentPermanentDamage)
                    * (addPermanentDamagesValue / 100f);
            }
            else
            {
                healAmount = addPermanentDamagesValue;
            }
            healthManager.AddPermanentDamage(-healAmount);
            // The text appears only when the last permanent-damage heal was positive.
            if(displayFloatingText && healthManager.LastPermanentDamagesHeal > 0)
            {
                // The text is placed 1.5 units above the player.
                Vector3 textPos = player.transform.position + Vector3.up * 1.5f;
                FeedbackTextSpawner.SpawnTextFeedback(floatingText, textPos, healthManager.LastPermanentDamagesHeal.ToString(),
                    false, SingletonScriptableObject<DisplayDamageInfo>.Instance.GetSizeMultiplier(healthManager.LastPermanentDamagesHeal),
                    true, textColor);
            }
        }
        else
        {
            Magic.Helpers.MagicDebug.DebugLogError("Could not find player's health manager", null);
        }

    }

    public string GetValueAsString()
    {
        // Only positive values get a "+". For example, 25 as a percentage gives "+25%", 0 gives
        // "0" and a negative value keeps its own minus sign.
        string sign = addPermanentDamagesValue > 0f ? "+" : "";
        string suffix = isPercentageValue ? "%" : "";
        return $"{sign}{addPermanentDamagesValue:F0}{suffix}";
    }
}

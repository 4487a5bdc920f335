/*
 * Heals the first spawned player by a flat amount or by a percentage of their current max life. It
 * can heal permanent damage instead of normal health, and it can spawn a green floating number
 * showing the heal. GetValueAsString formats the configured value for display.
 */
using System;
using UnityEngine;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class HealPlayerAction : GameAction, IGameActionWithValue {
    public bool ratio;
    public bool healPermanentDamages;
    public bool displayFloatingText;
    public MagicAsset floatingText;
    public HandleFloat ratioHandleValue = new HandleFloat(0, "HealPlayerActionRatioValue", typeof(HealPlayerAction));
    public HandleFloat handleValue = new HandleFloat(0, "HealPlayerActionFlatValue", typeof(HealPlayerAction));

    public override void Action(MonoBehaviour actionCaller) {
        UserControllableSimple player = PlayerSpawner.GetFirstPlayer();
        if (player) {
            ClassicHealthManager healthManager = player.controller.GetComponentInChildren<ClassicHealthManager>();
            if (healthManager) {
                // With ratio set, a value of 25 and a CurrentMaxLife of 80 give 25 / 100 * 80 =
                // 20; without ratio, the flat value is used as it is.
                float amount = ratio ? ratioHandleValue.GetValue(player.controller) / 100f * healthManager.CurrentMaxLife : handleValue.GetValue(player.controller);
                if (healPermanentDamages) {
                    healthManager.HealPermanentDamage(amount);
                } else {
                    healthManager.AddHealth(amount, false, actionCaller);
                }
                // Shows the health manager's LastHealGiven, not the amount requested, and only
                // when that value is above zero.
                if (displayFloatingText && healthManager.LastHealGiven > 0f) {
                    Vector3 pos = player.transform.position + Vector3.up * 1.5f;
                    string txt = (healthManager.LastHealGiven).ToString(DisplayDamageInfo.Instance.healFormat);
                    FeedbackTextSpawner.SpawnTextFeedback(floatingText, pos, txt, false, DisplayDamageInfo.Instance.GetSizeMultiplier(healthManager.LastHealGiven), true, Color.green);
                }
            } else {
                MagicDebug.DebugLogError("Could not find player's health manager");
            }
        } else {
            MagicDebug.DebugLogError("Could not find a player to heal");
        }
    }

    public string GetValueAsString() {
        // When there is no player, a null controller is passed to GetValue.
        float ratioValue = this.ratioHandleValue.GetValue(PlayerSpawner.GetFirstPlayer()?.controller);
        float handleValue = this.handleValue.GetValue(PlayerSpawner.GetFirstPlayer()?.controller);
        float value = ratio ? ratioValue : handleValue;
        // A "+" is added to any nonzero value, and F0 rounds to a whole number, so a ratio value
        // of 25 reads "+25%", a flat value of 12.6 reads "+13", and 0 reads "0".
        string sign = Mathf.Abs(value) > 0 ? "+" : "";
        string percent = ratio ? "%" : "";
        return sign + value.ToString("F0") + percent;
    }
}

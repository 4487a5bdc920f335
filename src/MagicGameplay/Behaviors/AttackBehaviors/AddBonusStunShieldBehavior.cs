/*
 * While an attack runs, raises the stun shield of the first spawned player's StunHandler by the
 * data's amount, and lowers it again on exit.
 */
using MagicLib;
using UnityEngine;

public class AddBonusStunShieldBehavior : GenericAttackBehavior
{
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        AddBonusStunShieldData additionalData = data as AddBonusStunShieldData;

        // The handler is looked up on the first player, not on this controller, and is cached
        // after the first success.
        if (stunHandler == null)
            PlayerSpawner.GetFirstPlayer().controller.TryGetSpecificBehavior(out stunHandler);

        if (stunHandler != null)
            stunHandler.IncreaseBonusShieldFromAttack(additionalData.BonusStunShield);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        if (stunHandler != null)
            stunHandler.DecreaseBonusShieldFromAttack();
    }

    private StunHandler stunHandler;
}

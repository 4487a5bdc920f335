/*
 * Swaps the fight collider's ColType for the length of an attack: OnAtkStart saves the current
 * type in colType and applies the data's type, and OnAtkExit puts the saved type back, so start
 * must come before exit.
 */
using static FightColliderIgnoreManager;

public class ChangeFightcolliderTypeAttackBehavior : GenericAttackBehavior
{
    private ColType colType;
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);

        colType = fightComponent.fightCol.CurrentColType;

        var actions = (data as ChangeFightcolliderTypeAttackData);
        fightComponent.fightCol.CurrentColType = actions.colType;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        fightComponent.fightCol.CurrentColType = colType;
    }
}

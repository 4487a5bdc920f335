/// <summary>
/// Overrides the FightCollider's same-enemy hit cooldown for the length of an attack: OnAtkStart
/// turns the override on with NewCoolDownTimer only when that is above zero, and OnAtkExit turns it
/// off again. The collider is looked up among the controller's children when unassigned, and
/// neither hook calls its base method.
/// </summary>
public class ChangeColliderCooldownBehavior : GenericAttackBehavior
{
    #region privateFields

    public FightCollider fc;

    #endregion

    #region MonoBehavior

    #region AttackHandling
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (fc == null)
        {
            fc = controller.GetComponentInChildren<FightCollider>();
        }
    }
    #region DepretiatedAttackHandling
    
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        ChangeColliderCooldownData thisData = data as ChangeColliderCooldownData;
        if (thisData.NewCoolDownTimer > 0)
        {
            fc.OverrideCooldownOnSameEnemyEnable = true;
            fc.OverrideCooldownOnSameEnemy = thisData.NewCoolDownTimer;
        }
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        fc.OverrideCooldownOnSameEnemyEnable = false;
    }
    #endregion

    #region difinitiveAttackHandling

    #endregion

    #endregion

    #endregion
}

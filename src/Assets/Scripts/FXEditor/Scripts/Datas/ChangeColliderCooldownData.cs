/*
 * Holds the cooldown used by ChangeColliderCooldownBehavior; a NewCoolDownTimer of zero or less
 * leaves the collider's own cooldown in place.
 */
using System;
using static MagicAttack;

public class ChangeColliderCooldownData : AttackSubBehaviorData
{
    #region ChangeColliderCooldownData

    /// <summary>
    /// new enemy CoolDown timer
    /// </summary>
    public float NewCoolDownTimer = 0.2f;

    #endregion

    #region MagicBehaviorData

    public override int uniqueID => 23;

    public override Type neededBehavior => typeof(ChangeColliderCooldownBehavior);

    #endregion

}

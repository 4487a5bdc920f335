/*
 * Data for AddStunBehavior, ID 17: the stun damage applied during the attack.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;

public class AddStunData : AttackSubBehaviorData
{ 
    public override int uniqueID => 17;

    #region Behaviours
    public override Type neededBehavior => typeof(AddStunBehavior);
    #endregion

    #region Data from behaviour


    public float stunDamage;
    #endregion
}

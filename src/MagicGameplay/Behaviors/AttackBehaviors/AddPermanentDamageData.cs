/*
 * Data for AddPermanentDamageBehaviour, ID 20. The value is read per controller from a handle
 * whose default is 25.
 */
using MagicLib;
using System;
using Sirenix.OdinInspector;
using UnityEngine;

public class AddPermanentDamageData : AttackSubBehaviorData
{ 
    /// <summary>
    /// Behaviours
    /// </summary>
    #region Behaviours
    public override Type neededBehavior => typeof(AddPermanentDamageBehaviour);
    #endregion
    #region Data from behaviour

    public HandleFloat permanentDamagePercent = new HandleFloat(25, "PermanentDamagePercent", typeof(AddPermanentDamageData));

    public override int uniqueID => 20;
    #endregion
}

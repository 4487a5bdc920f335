/*
 * Data for AddParalisysBehavior, ID 301. The paralysis handle is evaluated per controller and
 * defaults to false.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;

[Serializable]
public class AddParalisysData : AttackSubBehaviorData
{
    public override int uniqueID => 301;

    #region Behaviours
    public override Type neededBehavior => typeof(AddParalisysBehavior);
    #endregion

    #region Data from behaviour


    public bool isAnimationFrozen;
    /// <summary>
    /// When this evaluates false for the attacking controller, the behavior exposes no data for the
    /// hit.
    /// </summary>
    public HandleBool paralisysHandle = new HandleBool(false, "Paralisys", typeof(AddParalisysData));
    public float timer;
    #endregion
}

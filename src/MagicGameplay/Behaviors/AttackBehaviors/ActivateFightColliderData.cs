/*
 * Data for ActivateFightColliderBehaviour, registered under ID 14.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

public class ActivateFightColliderData : OneTimeAttackSubBehaviorData, IRefactorizationCallback
{

    public float delay;

    #region Behaviours
    public override Type neededBehavior => typeof(ActivateFightColliderBehaviour);
    #endregion


    public override int uniqueID => 14;

    /// <summary>
    /// Converts the legacy delay into the sub behavior's timing; for example, a delay of 0.2
    /// enables specific timing with beginTime 0.2, and a delay of 0 changes nothing.
    /// </summary>
    public void OnRefactorization()
    {
        if (delay != 0)
        {
            hasSpecificTiming = true;
            beginTime = delay;
        }
    }
}

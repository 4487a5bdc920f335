/*
 * Per-flag settings for AbsorbDamageBehavior: the absorb mode, the 0–1 share used by the
 * percentage modes, the group run on each absorb, and the group run for each protected controller.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
public class AbsorbDamageBehaviorData : GameData
{
    [Range(0, 1)]
    public float absorbPercentage = .5f;

    public EAbsorbType absorbType = EAbsorbType.FROM_CURRENT_DAMAGES;

    public OnReceiveDamageActionGroup onAbsorbDamageActionGroup;

    public UpdatableGameActionGroup updatableGameactionWhenBeingProtected;

    public enum EAbsorbType
    {
        FROM_BASE_DAMAGES,
        FROM_CURRENT_DAMAGES,
        /// <summary>
        /// In this mode absorbPercentage is ignored; the behavior's FixedDamageToAbsorb pool is
        /// used instead.
        /// </summary>
        FIX_VALUE
    }
}

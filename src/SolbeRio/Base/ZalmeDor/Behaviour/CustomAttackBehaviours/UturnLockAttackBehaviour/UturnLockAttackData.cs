/*
 * Timing for UturnLockAttackBehaviour: U-turns stay allowed when canPerformUturn is true.
 * Otherwise the offsets set when the lock starts and how long before the end it lifts.
 */
using System;
using UnityEngine;

public class UturnLockAttackData : AttackSubBehaviorData
{
    public override int uniqueID => 10;

    public override Type neededBehavior => typeof(UturnLockAttackBehaviour);

    public bool canPerformUturn = false;
    [Tooltip("Offset after which we lock the uturn.")]
    public float lockUturnOffset = 0;
    [Tooltip("Offset (before the end of attack) after which we unlock the uturn.")]
    public float unlockUturnEndOffset = 0;

}

/*
 * Per-flag counter-attack settings: the attack flag to perform, the timed window, when to stop,
 * and the two condition lists, one for counting hits and one for launching the counter.
 */
using System.Collections.Generic;
using UnityEngine;

public class CounterAttackBehaviorData : SerializedGameData
{
    public enum EBehavior
    {
        STOP_AFTER_X_COUNTER,
        STOP_AFTER_ONE_COUNTER,
    }
    public Flag counterAttackFlag;

    public bool hasEndTime = true;
    public float endTime = 5f;
    /// <summary>
    /// When this is set together with hasEndTime, the combat handler gets a global cooldown lasting
    /// endTime seconds.
    /// </summary>
    public bool disableDecisionList = true;

    public EBehavior behavior = EBehavior.STOP_AFTER_ONE_COUNTER;
    /// <summary>
    /// Read only in STOP_AFTER_X_COUNTER mode.
    /// </summary>
    public int counterNbLimit = 2;

    [Space]
    public List<CounterAttackCondition> isValidReceivedAttackConditions = new List<CounterAttackCondition>();

    [Space]
    public List<CounterAttackCondition> launchAttackConditions = new List<CounterAttackCondition>();
}

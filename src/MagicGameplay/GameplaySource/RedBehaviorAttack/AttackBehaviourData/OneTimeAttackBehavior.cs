/*
 * Runs Execute at most once per sub-behavior data during an attack. Start clears that data's
 * record and may execute at once, and each update tries again. Exit clears the record so the next
 * attack can execute again.
 */
using System.Collections.Generic;

public abstract class OneTimeAttackBehavior : GenericAttackBehavior
{
    private readonly List<AttackSubBehaviorData> executedData = new List<AttackSubBehaviorData>();

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        executedData.Remove(data);
        if (data.ExecuteAtStart)
        {
            TryExecute(data);
        }
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        TryExecute(data);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f = null)
    {
        base.OnAtkExit(data, f);
        executedData.Remove(data);
    }

    private void TryExecute(AttackSubBehaviorData data)
    {
        if (executedData.Contains(data))
        {
            return;
        }
        executedData.Add(data);
        // Data that is not a OneTimeAttackSubBehaviorData reaches Execute as null.
        Execute(data as OneTimeAttackSubBehaviorData);
    }

    protected virtual void Execute(OneTimeAttackSubBehaviorData data) { }
}

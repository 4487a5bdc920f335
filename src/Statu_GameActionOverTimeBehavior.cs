/*
 * A status behavior that, each time ApplyEffect runs, applies the base effect, runs its data's
 * OnTick actions through the manager, then plays the tick feedbacks; starting plays the start
 * feedbacks. TryGetMyBehavior tells whether an action belongs to this status by searching OnTick
 * and the base data's action arrays.
 */
using System;

// Does the actions of its data at each tick
public class Statu_GameActionOverTimeBehavior : GenericStatusBehavior
{
    public new Statu_GameActionOverTimeBehaviorData MyStatuData
    {
        // Uses "as", so base data of another type reads as null here.
        get { return base.MyStatuData as Statu_GameActionOverTimeBehaviorData; }
        set { base.MyStatuData = value; }
    }

    public Statu_GameActionOverTimeBehavior(GenericStatusData data, MagicCustomController controller, StatusBehavior manager, float specificStartTime = 0) : base(data, controller, manager, specificStartTime)
    {
    }

    public override void OnStatuStart()
    {
        base.OnStatuStart();
        OnStatuStartFeedbacks(Manager);
    }

    public override void ApplyEffect()
    {
        base.ApplyEffect();
        Manager.ExecuteActions(MyStatuData.OnTick, this);
        OnStatuTickFeedbacks(Manager);
    }

    // This status when the action is one of its own
    public GenericStatusBehavior TryGetMyBehavior(GameAction act)
    {
        GenericStatusData data = base.MyStatuData;
        if (Contains(MyStatuData?.OnTick, act) || Contains(data.OnStatuAddStack, act) || Contains(data.OnStatuRemoveStack, act)
            || Contains(data.OnStatuMaxStacks, act) || Contains(data.OnStatuStartFeedback, act) || Contains(data.OnStatuEndFeedback, act)
            || Contains(data.OnStatuTickFeedback, act) || Contains(data.OnStatuHitFeedback, act) || Contains(data.OnDeathActions, act))
        {
            return this;
        }
        return null;
    }

    private static bool Contains(GameAction[] actions, GameAction act)
    {
        // Matches through Array.IndexOf; a null array counts as not containing the action.
        return actions != null && Array.IndexOf(actions, act) >= 0;
    }
}

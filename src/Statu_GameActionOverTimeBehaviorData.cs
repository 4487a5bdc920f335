/// <summary>
/// Status data whose CreateInstance builds a Statu_GameActionOverTimeBehavior running its OnTick
/// actions.
/// </summary>
public class Statu_GameActionOverTimeBehaviorData : GenericStatusData
{
    public GameAction[] OnTick;

    public override GenericStatusBehavior CreateInstance(MagicCustomController caller, StatusBehavior manager, float specificStartTime)
    {
        return new Statu_GameActionOverTimeBehavior(this, caller, manager, specificStartTime);
    }
}

/*
 * Status data holding event names, event filters and an action array. CreateInstance hands this
 * data, with the caller and manager, to a new Statu_GameActionListenEventBehavior.
 */
using System.Collections.Generic;
using Magic.Gameplay.GameRunEvents;

public class Statu_GameActionListenEventBehaviorData : GenericStatusData
{
    [GameRunEvent]
    public List<string> eventToListen = new List<string>();
    public List<GameRunEventFilterData> eventFilters = new List<GameRunEventFilterData>();

    public GameAction[] OnEventListened;

    public override GenericStatusBehavior CreateInstance(MagicCustomController caller, StatusBehavior manager, float specificStartTime)
    {
        return new Statu_GameActionListenEventBehavior(this, caller, manager, specificStartTime);
    }
}

/*
 * A status that, while active, listens for game-run events from GameRunManager and runs the
 * actions in its data when an event passes every filter and the status chance draw succeeds. It
 * registers the listener in OnStatuStart and removes it in OnStatuEnd. When actions cannot run yet
 * (no spawned player, a level transition, or the run manager forbids actions), it defers them by
 * subscribing to OnPlayerSpawnedAndPlayable and retries once the player is playable.
 * shouldExecuteActionsOnPlayerSpawn is both a setting that makes start run the actions and the
 * flag for a pending deferred run.
 */
using DefaultNamespace.General;
using Magic.Gameplay.GameRunEvents;

public class Statu_GameActionListenEventBehavior : GenericStatusBehavior
{
    public new Statu_GameActionListenEventBehaviorData MyStatuData
    {
        get { return base.MyStatuData as Statu_GameActionListenEventBehaviorData; }
        set { base.MyStatuData = value; }
    }

    /// <summary>
    /// When true before start, the actions run at start; while a deferred run is pending it stays
    /// true, and OnStatuEnd then removes the spawn handler.
    /// </summary>
    public bool shouldExecuteActionsOnPlayerSpawn;
    
    public Statu_GameActionListenEventBehavior(GenericStatusData data, MagicCustomController controller, StatusBehavior manager, float specificStartTime = 0) : base(data, controller, manager, specificStartTime)
    {
    }
    
    public override void OnStatuStart()
    {
        base.OnStatuStart();
        SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunEvents(MyStatuData.eventToListen,OnReceiveEvent,true);
        
        if (shouldExecuteActionsOnPlayerSpawn)
        {
            TryExecuteEffects(true);
        }
    }

    public override void OnStatuEnd()
    {
        if (shouldExecuteActionsOnPlayerSpawn)
        {
            SingletonNoEdit<GameRunManager>.singleton.OnPlayerSpawnedAndPlayable -= OnPlayerSpawned;
        }
        
        SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunEvents(MyStatuData.eventToListen, OnReceiveEvent,false);
        base.OnStatuEnd();
    }

    protected virtual void LaunchActions()
    {
        Manager.ExecuteActions(MyStatuData.OnEventListened, this);
    }

    private void OnReceiveEvent(GameRunEvent evt)
    {
        if (IsEventValid(evt) && DrawStatusChance())
        {
            TryExecuteEffects(false);
        }
    }
    
    /// <summary>
    /// An empty filter list or null filters pass; the first filter that rejects evt makes the whole
    /// check fail.
    /// </summary>
    private bool IsEventValid(GameRunEvent evt)
    {
        foreach (var filter in MyStatuData.eventFilters)
        {
            if (filter != null && !filter.IsEventValid(evt))
            {
                return false;
            }
        }
        
        return true;
    }
    
    private void TryExecuteEffects(bool comeFromStart)
    {
        if (CanExecuteEffects())
        {
            LaunchActions();
            shouldExecuteActionsOnPlayerSpawn = false;
        }
        else if ((!shouldExecuteActionsOnPlayerSpawn) || comeFromStart)
        {
            shouldExecuteActionsOnPlayerSpawn = true;
            SingletonNoEdit<GameRunManager>.singleton.OnPlayerSpawnedAndPlayable += OnPlayerSpawned;
        }
    }

    private void OnPlayerSpawned()
    {
        // Unsubscribes before retrying; if effects are still blocked, the flag is still true and
        // comeFromStart is false, so no new subscription is made and this retry is the last one.
        SingletonNoEdit<GameRunManager>.singleton.OnPlayerSpawnedAndPlayable -= OnPlayerSpawned;
        TryExecuteEffects(false);
    }
    
    private bool CanExecuteEffects()
    {
        return PlayerSpawner.AtLeastOneSpawnedPlayer() && !SingletonMagic<LevelManager>.singleton.IsInLevelTransition && SingletonNoEdit<GameRunManager>.singleton.CanExecuteActions;
    }
}

/*
 * Keeps the active status instances of one controller and routes game events to them.
 * RegisterEffect either creates an instance from GenericStatusData or, when instances with the
 * same data GUID exist, applies the data's addable, stackable, refreshable and resetable rules to
 * them and reuses the first. Unregister removes an instance, ends it and raises OnStatusRemoved.
 * Fixed updates, frame updates and hits dealt or taken are forwarded to instances from newest to
 * oldest. Enabling subscribes to the death manager and registers with the GlobalStatusManager
 * singleton, disabling undoes both, and a death runs each status's death actions before removing
 * it.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;

public class StatusBehavior : MagicBehavior, IOnFixedUpdate, IOnEnable
{

    #region Fields

    public DeathManager deathManager;
    public StatusResistBehaviour statusResist;
    public StatuManagerData statuMngdata;
    /// <summary>
    /// Scratch list that holds the instances matching the data being registered; it is cleared and
    /// refilled on each RegisterEffect.
    /// </summary>
    private List<GenericStatusBehavior> alreadyExistingBvhBuffer = new List<GenericStatusBehavior>();
    #endregion

    #region Accessors

    /// <summary>
    /// Instances are appended on creation, so the newest is last.
    /// </summary>
    public List<GenericStatusBehavior> AllEffects { get; protected set; } = new List<GenericStatusBehavior>();
    /// <summary>
    /// Set by ExecuteActions, so running actions can see which status started them.
    /// </summary>
    public GenericStatusBehavior LastCallingStatus { get; set; }
    public StatusFeedbackHandler FeedbackHandler { get; set; }
    #endregion

    #region Events

    public event Action<GenericStatusBehavior> OnStatusAdded;
    public event Action<GenericStatusBehavior> OnStatusStackChanged;
    public event Action<GenericStatusBehavior> OnStatusRemoved;

    #endregion

    #region StatusBehaviour Functions

    private bool IsResistingTo(GenericStatusData statusData)
    {
        // Without a resist component nothing is ever resisted.
        return statusResist != null && statusResist.CheckResistances(statusData, this);
    }

    /// <summary>
    /// Add a temporary effect for a certain amount of time.
    /// This function will create a StatusEffect according to the data provided.
    /// </summary>
    public void RegisterEffect(GenericStatusData data, float specificStartTime = 0f, StatusChance chance = null, List<StatusChance> chances = null, int stacks = 0, bool executeActions = false, List<int> upgradesIds = null)
    {
        // Null data or a resisted status changes nothing, including the chances and upgrades
        // passed in.
        if (data == null || IsResistingTo(data))
        {
            return;
        }

        // Matching is by data GUID, not by reference; the four checks below run in order on every
        // match.
        FillExistingBehaviors(data);
        if (alreadyExistingBvhBuffer.Count > 0)
        {
            CheckAddeable(data);
            CheckStackable(data, stacks);
            CheckRefreshable(data);
            CheckResetable(data);
        }

        // A new instance is created only when nothing matched; otherwise the first match is
        // returned and receives the chances and upgrades.
        GenericStatusBehavior instance = InstantiateOrGetInstance(data, specificStartTime, alreadyExistingBvhBuffer, stacks, executeActions);
        AddChancesToInstance(instance, chance, chances);
        instance.AddOrRemoveUpgrades(upgradesIds, true);
    }

    public void RemoveStatusFromData(List<GenericStatusData> statusToRemove)
    {
        // GUIDs go into a set, so each effect is checked with one lookup and repeated entries in
        // the input collapse.
        HashSet<string> hashedStatusesToRemoveGuids = new();
        foreach (GenericStatusData statusToRemoveData in statusToRemove)
        {
            hashedStatusesToRemoveGuids.Add(statusToRemoveData.GetGuid());
        }

        // Walks backwards because Unregister removes entries; the index check covers one removal
        // shrinking the list by more than one entry.
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            if (i >= AllEffects.Count)
                continue;

            GenericStatusBehavior status = AllEffects[i];
            if (status != null && hashedStatusesToRemoveGuids.Contains(status.MyStatuData.GetGuid()))
            {
                Unregister(AllEffects[i]);
            }
        }
    }

    private void CheckAddeable(GenericStatusData data)
    {
        if (!data.IsAddeable())
        {
            return;
        }

        for (int i = 0; i < alreadyExistingBvhBuffer.Count; i++)
        {
            alreadyExistingBvhBuffer[i].OnAddable();
        }
    }

    private void CheckStackable(GenericStatusData data, int stacks)
    {
        if (!data.IsStackable())
        {
            return;
        }

        // An explicit stack count wins; otherwise the data's value for this controller is rounded,
        // where RoundToInt gives 2 for 1.5 and also 2 for 2.5.
        int stacksTransfered = stacks > 0 ? stacks : Mathf.RoundToInt(data.stackToApplyHandle.GetValue(controller));
        // A result of zero or less adds no stacks.
        if (stacksTransfered > 0)
        {
            for (int i = 0; i < alreadyExistingBvhBuffer.Count; i++)
            {
                // Stacks added to an existing instance always pass 0 as the start time.
                alreadyExistingBvhBuffer[i].AddStack(stacksTransfered, data.durationHandle.GetValue(controller), 0f, data.isStackIllimitedTime.GetValue(controller));
            }
        }
    }

    private void CheckRefreshable(GenericStatusData data)
    {
        if (!data.IsRefreshable())
        {
            return;
        }

        for (int i = 0; i < alreadyExistingBvhBuffer.Count; i++)
        {
            alreadyExistingBvhBuffer[i].OnRefreshable();
        }
    }

    private void CheckResetable(GenericStatusData data)
    {
        if (!data.IsResetable())
        {
            return;
        }

        for (int i = 0; i < alreadyExistingBvhBuffer.Count; i++)
        {
            alreadyExistingBvhBuffer[i].OnReset();
        }
    }

    private void FillExistingBehaviors(GenericStatusData statusData)
    {
        alreadyExistingBvhBuffer.Clear();
        for (int i = 0; i < AllEffects.Count; i++)
        {
            if (AllEffects[i].MyStatuData.GetGuid() == statusData.GetGuid())
            {
                alreadyExistingBvhBuffer.Add(AllEffects[i]);
            }
        }
    }

    private GenericStatusBehavior InstantiateOrGetInstance(GenericStatusData data, float specificStartTime, List<GenericStatusBehavior> alreadyExistingBvh, int stacks = 0, bool shouldExecuteActionOnPlayerSpawned = false)
    {
        // When several instances share the GUID, only the first is reused.
        if (alreadyExistingBvh.Count > 0)
        {
            return alreadyExistingBvh[0];
        }

        GenericStatusBehavior instance = data.CreateInstance(controller, this, specificStartTime);
        AddToListAndFillData(instance, data, specificStartTime, stacks, shouldExecuteActionOnPlayerSpawned);
        return instance;
    }

    private void AddChancesToInstance(GenericStatusBehavior instance, StatusChance chance, List<StatusChance> chances)
    {
        if (instance == null)
        {
            return;
        }

        if (chances != null && chances.Count > 0)
        {
            for (int i = 0; i < chances.Count; i++)
            {
                instance.AddStatusChance(chances[i], false);
            }
        }

        if (chance != null)
        {
            instance.AddStatusChance(chance, false);
        }
    }

    private void AddToListAndFillData(GenericStatusBehavior instance, GenericStatusData data, float specificStartTime = 0f, int stacks = 0, bool shouldExecuteActionsOnPlayerSpawn = false)
    {
        // The instance is already in AllEffects when AddStack and OnStatuStart run.
        AllEffects.Add(instance);

        if (instance is Statu_GameActionListenEventBehavior statuGaActioEvent)
        {
            statuGaActioEvent.shouldExecuteActionsOnPlayerSpawn = shouldExecuteActionsOnPlayerSpawn;
        }

        int nbOfStacksToApplyOnCreate = 0;
        // Non-stackable statuses pass 0 stacks to AddStack; stackable ones take the explicit count
        // or the data's value.
        if (data.statuType.HasFlag(GenericStatusData.StatuType.Stackable))
        {
            nbOfStacksToApplyOnCreate = stacks > 0 ? stacks : data.stackToApplyHandle.GetValue(controller);
        }
        instance.AddStack(nbOfStacksToApplyOnCreate, data.durationHandle.GetValue(controller), specificStartTime, data.isStackIllimitedTime.GetValue(controller));
        instance.OnStatuStart();
        // This subscription is removed again in Unregister.
        instance.OnStackChanged += OnStatusInstanceStackChanged;
        OnStatusAdded?.Invoke(instance);
    }

    private void OnStatusInstanceStackChanged(GenericStatusBehavior status)
    {
        OnStatusStackChanged?.Invoke(status);
    }

    /// <summary>
    /// OnFixedUpdate delegate to update every effects.
    /// </summary>
    public void OnFixedUpdate()
    {
        // We do it from the most recent to the oldest.
        // This way new effects that may be added by an existing one will not be called.
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            AllEffects[i].OnStatuFixedUpdate();
        }
    }

    /// <summary>
    /// Remove the effect from the effect list.
    /// </summary>
    public void Unregister(GenericStatusBehavior status, bool doStatusEnd = true)
    {
        // Unknown or already removed statuses are ignored, so a second call does nothing.
        if (status == null || !AllEffects.Contains(status))
        {
            return;
        }

        // The status is out of the list and unsubscribed before OnStatuEnd runs; doStatusEnd false
        // skips the end logic but still raises OnStatusRemoved.
        AllEffects.Remove(status);
        status.OnStackChanged -= OnStatusInstanceStackChanged;
        if (doStatusEnd)
        {
            status.OnStatuEnd();
        }
        OnStatusRemoved?.Invoke(status);
    }

    public void RegisterChance(GenericStatusData statusData, StatusChance chance, bool addIfNotExist)
    {
        if (addIfNotExist)
        {
            // This runs the full RegisterEffect path, so an existing instance also gets the
            // stacking and refresh rules, not just the chance.
            RegisterEffect(statusData, 0f, chance, null, 0, false, null);
        }
        else
        {
            GenericStatusBehavior behavior = GetBehaviorAssociatedWithData(statusData);
            if (behavior != null)
            {
                behavior.AddStatusChance(chance, false);
            }
        }
    }

    public void UnregisterStatusChance(GenericStatusData statusData, StatusChance chance)
    {
        GenericStatusBehavior behavior = GetBehaviorAssociatedWithData(statusData);
        if (behavior != null)
        {
            behavior.RemoveStatusChance(chance);
        }
    }

    public void UnregisterAll()
    {
        // Counts only rounds where removing the first status did not shrink the list, meaning its
        // end added statuses back; after 9999 such rounds the loop stops and logs.
        int timeOutIter = 9999;
        int prevCount = 0;
        while (AllEffects.Count > 0 && timeOutIter > 0)
        {
            prevCount = AllEffects.Count;
            Unregister(AllEffects[0]);
            if (AllEffects.Count >= prevCount)
            {
                --timeOutIter;
            }
        }

        if (timeOutIter == 0)
        {
            MagicDebug.DebugLogError("[StatusBehaviour] UnregisterAll Time-Out. Check if status does not add another status infinitely.", this);
        }
    }


    /// <summary>
    /// Returns the first instance whose data GUID matches, skipping null entries.
    /// </summary>
    public GenericStatusBehavior GetBehaviorAssociatedWithData(GenericStatusData data)
    {
        if (data == null)
        {
            return null;
        }

        for (int i = 0; i < AllEffects.Count; i++)
        {
            if (AllEffects[i] != null && AllEffects[i].MyStatuData != null && AllEffects[i].MyStatuData.GetGuid() == data.GetGuid())
            {
                return AllEffects[i];
            }
        }

        return null;
    }


    public void ExecuteActions(IList<GameAction> gameActionList, GenericStatusBehavior fromStatus, DamageReceiver receiver = null, FightComponent fightComp = null, ContactPoint2D contact = default)
    {
        if (gameActionList == null)
        {
            return;
        }

        // Stays set after the loop ends.
        LastCallingStatus = fromStatus;
        foreach (GameAction action in gameActionList)
        {
            if (action == null)
            {
                continue;
            }

            if (action is OnHitAction onHitAction)
            {
                // Hit context is needed for the hit variant; an on-hit action with neither
                // receiver nor fight component falls through to Action(this).
                if (receiver != null || fightComp != null)
                {
                    onHitAction.Action(receiver, fightComp, fightComp != null ? fightComp.controller : null, contact);
                    continue;
                }
            }

            action.Action(this);
        }
    }

    public void OnHitOtherController(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, FightCollider fightCollider)
    {
        // Backwards, so a callback that removes the current entry doesn't shift the entries still
        // to visit.
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            if (AllEffects[i].CanApplyStatuHit(fightComp, fightCollider, receiver))
            {
                AllEffects[i].OnStatuHit(fightComp, receiver, contact);
            }
        }
    }

    public void OnAfterHitOtherController(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, float finalDamage, FightCollider fightCollider)
    {
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            if (AllEffects[i].CanApplyStatuHit(fightComp, fightCollider, receiver))
            {
                AllEffects[i].OnStatuAfterHit(fightComp, receiver, contact, finalDamage);
            }
        }
    }

    public void OnReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, ref float finalDamage)
    {
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            // finalDamage passes through each status in turn, so each one sees the changes made
            // before it.
            AllEffects[i].OnStatuReceiveHit(fightComp, receiver, contact, ref finalDamage);
        }
    }

    public void OnSimulateReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, ref float finalDamage)
    {
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            AllEffects[i].OnStatuSimulateReceiveHit(fightComp, receiver, contact, ref finalDamage);
        }
    }

    public void OnAfterReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, ref float finalDamage)
    {
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            AllEffects[i].OnStatuAfterReceiveHit(fightComp, receiver, contact, ref finalDamage);
        }
    }


    public void OnEnableBehavior()
    {
        // Non-player controllers lose their statuses on enable without end logic or
        // OnStatusRemoved; the controller tagged Player keeps its own.
        if (controller.tag != "Player")
        {
            AllEffects.Clear();
        }


        if (deathManager)
        {
            deathManager.OnDeath += OnDeath;
        }

        // Registration is skipped when no GlobalStatusManager singleton exists.
        SingletonMagic<GlobalStatusManager>.singleton?.RegisterNewController(this);
    }

    public void OnDisable()
    {
        if (deathManager)
        {
            deathManager.OnDeath -= OnDeath;
        }

        SingletonMagic<GlobalStatusManager>.singleton?.UnregisterController(this);
    }

    public void Update()
    {
        for (int i = AllEffects.Count - 1; i >= 0; i--)
        {
            AllEffects[i].OnStatuUpdate();
        }
    }

    private void OnDeath(DeathManager deathManager)
    {
        // Loops until empty, so statuses added during removal also get their death actions and
        // removal.
        while (AllEffects.Count != 0)
        {
            AllEffects[0].OnDeathActions(this);
            Unregister(AllEffects[0]);
        }
    }

    public void AddOrRemoveUpgrades(StatusUpgradeList upgradeList, bool add)
    {
        if (upgradeList == null)
        {
            return;
        }

        GenericStatusBehavior targetedStatus = GetBehaviorAssociatedWithData(upgradeList.statusData);
        if (targetedStatus == null)
        {
            return;
        }

        targetedStatus.AddOrRemoveUpgrades(upgradeList.upgradesIds, add);
    }

    /// <summary>
    /// Searches over-time statuses only and returns the first that claims the action, or null.
    /// </summary>
    public GenericStatusBehavior TryGetMyBehavior(GameAction act)
    {
        GenericStatusBehavior foundBvh = null;
        foreach (GenericStatusBehavior bvh in AllEffects)
        {
            if (bvh is Statu_GameActionOverTimeBehavior overTimeBvh)
            {
                foundBvh = overTimeBvh.TryGetMyBehavior(act);
                if (foundBvh != null)
                {
                    return foundBvh;
                }
            }
        }

        return foundBvh;
    }

    public bool ContainsMyData(GenericStatusData data)
    {
        if (data == null)
        {
            return false;
        }

        foreach (GenericStatusBehavior bvh in AllEffects)
        {
            if (bvh.MyStatuData != null && bvh.MyStatuData.GetGuid() == data.GetGuid())
            {
                return true;
            }
        }

        return false;
    }


    #endregion

    #region MagicBehavior Functions

    protected override void LinkAllDependencies()
    {
        // References set in the inspector are kept; only missing ones are looked up in the
        // controller's children.
        if (deathManager == null)
        {
            deathManager = controller.GetComponentInChildren<DeathManager>();
        }

        if (statusResist == null)
        {
            statusResist = controller.GetComponentInChildren<StatusResistBehaviour>();
        }
    }

    #endregion
}

/*
 * Turns contacts of a set of 2D attack colliders into damage on DamageReceiver targets, with the
 * rules taken from a FightColliderData that flags select through allData. Physics collision
 * callbacks, or a CollidingEnumerator's StartCollisionEvent, pass the first contact point to
 * OnDamageReceive. That method filters out the owner, blocked line of sight, the wrong controller
 * type, blocking targets and cooldowns, then calls receiver.OnTouch and runs the kill or
 * apply-damage action groups. Each hit that is not blocked records pooled cooldown entries per
 * receiver and per tag. OnFixedUpdate counts these down and, when one expires while the target is
 * still touching, hits again with the cooldown check bypassed. The enable and disable hooks empty
 * these lists, subscribe to or unsubscribe from the ignore manager and the enumerator, and toggle
 * the colliders.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using System;
using Magic.Packages.MagicLoading.Utils.ClassPool.Runtime;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicUI.MagicFlags.Runtime;

/// <summary>
/// The framework calls the OnAwake, OnFixedUpdate and enable/disable hooks, and IFlagable lets
/// flags choose which FightColliderData is current.
/// </summary>
public class FightCollider : MagicBehavior, IOnAwake, IOnFixedUpdate, IFlagable, IOnEnable, IOnDisable
{
    /// <summary>
    /// If this is empty, LinkAllDependencies fills it from the controller's children. OnAwake
    /// copies it into CurrentFightComponent, and OnEnable does the same when it is set.
    /// </summary>
    [SerializeField] private FightComponent fightComp;
    /// <summary>
    /// If this is empty at link time, it is filled with every Collider2D in the children, inactive
    /// ones included, and each child collider is given a SubFightCollider.
    /// </summary>
    public List<Collider2D> atkCols = new List<Collider2D>();
    public ProjectileBehavior projBeha;
    /// <summary>
    /// CurrentData is the FightColliderData picked by SetThisFlags, and nearly every rule below
    /// reads from it at the moment it runs.
    /// </summary>
    public FightCollider.CustomFlagToData allData = new FightCollider.CustomFlagToData();
    public bool CanApplyDamage { get; set; } = true;
    /// <summary>
    /// When this is set, OnCollisionEnter2D is skipped unless
    /// applyCollisionEvenIfCollidingEnumerator is true, and hits arrive through the enumerator's
    /// event instead.
    /// </summary>
    public CollidingEnumerator collidingEnumerator;
    public bool applyCollisionEvenIfCollidingEnumerator;

    float currentDamage;

    /// <summary>
    /// The getter returns overridedDamageValue when the current data enables the override, and the
    /// setter always writes the stored value. For example, with a stored 10 and an override of 25,
    /// this returns 25 while CurrentDamageNoOverride still returns 10.
    /// </summary>
    public float CurrentDamage
    {
        get
        {
            if (allData.CurrentData.overrideDamageFromFightComponent)
            {
                return allData.CurrentData.overridedDamageValue;
            }
            else
            {
                return currentDamage;
            }
        }

        set
        {
            currentDamage = value;
        }
    }

    public float CurrentDamageNoOverride
    {
        get
        {
            return currentDamage;
        }
    }

    public bool OverrideDamageTypeEnable { get; set; }
    public int OverrideDamageType { get; set; }

    /// <summary>
    /// This is the DamageReceiver on the owning FightComponent's controller. It keeps the collider
    /// from hitting its own owner and, for projectiles, supplies the collider type to ignore.
    /// </summary>
    DamageReceiver ownerDamageReceiver;

    /// <summary>
    /// ChangeCurrentColType sets this to true and OnEnable resets it. While it is true, the
    /// gameObject-based owner check in OnDamageReceive is skipped.
    /// </summary>
    public bool ForceCanTouchMyOwner { get; set; }



    public event Action OnBlock;

    /// <summary>
    /// This is invoked after each hit that is not blocked, with the touched collider and its
    /// receiver.
    /// </summary>
    public Action<Collider2D, DamageReceiver> OnHitSomething { get; set; }

    /// <summary>
    /// These actions run after the apply-damage groups. They are filled from the FightComponent's
    /// AdditionnalOnApplyDamageActions and cleared on the disable paths.
    /// </summary>
    public List<GameAction> OnHitAction { get; set; } = new List<GameAction>();


    /// <summary>
    /// This pool is shared by toCheckCD and AdditionnalToCheckCD, and the Remove helpers hand
    /// entries back to it.
    /// </summary>
    ClassPool<CooldownDamage> allCooldownDmgPool = new ClassPool<CooldownDamage>(3, false);

    /// <summary>
    /// A receiver with an entry here is refused by InCooldownList until the entry is re-checked or
    /// dropped in CheckCollidersInCooldown.
    /// </summary>
    List<CooldownDamage> toCheckCD = new List<CooldownDamage>();

    /// <summary>
    /// These entries have no collider, so they are only timed and released. Only
    /// InAdditionnalCooldownList reads them, not InCooldownList.
    /// </summary>
    List<CooldownDamage> AdditionnalToCheckCD = new List<CooldownDamage>();

    public FightComponent CurrentFightComponent { get; private set; }

    /// <summary>
    /// time holds the seconds left and is lowered by fixedDeltaTime on each physics step.
    /// </summary>
    public class CooldownDamage
    {
        public float time;
        public Collider2D collider;
        public DamageReceiver receiver;
    }

    ClassPool<CooldownTagDamage> allTagCooldownDmgPool = new ClassPool<CooldownTagDamage>(3, false);

    List<CooldownTagDamage> toCheckTagCD = new List<CooldownTagDamage>();

    /// <summary>
    /// cooldown keeps the starting duration so that time can be reset after a failed re-hit.
    /// </summary>
    public class CooldownTagDamage
    {
        public float time;
        public Collider2D collider;
        public string tag;
        public float cooldown;
    }

    /// <summary>
    /// This fixed three-slot buffer serves RaycastNonAlloc in CheckColliderBetween, so only the
    /// first three hits are examined.
    /// </summary>
    RaycastHit2D[] allHits = new RaycastHit2D[3];

    /// <summary>
    /// This is the type passed to FightColliderIgnoreManager. Change it through
    /// ChangeCurrentColType so the ignores already applied are lifted first.
    /// </summary>
    public FightColliderIgnoreManager.ColType CurrentColType
    {
        get; set;
    }

    /// <summary>
    /// Loads the flag's asset dependencies, then looks up the owner receiver. For projectiles the
    /// lookup waits until projBeha raises OnInit, so it sees whatever FightComponent is current at
    /// that time; otherwise it runs at once.
    /// </summary>
    public void OnAwake()
    {
        CurrentFightComponent = fightComp;

        // Prewarm flag tracked assets load
        if (allData.CurrentData)
        {
            ResourceLoader.singleton.LoadMany(allData.CurrentData.MagicAssetsDependencies, true);
        }

        if (projBeha)
        {
            projBeha.OnInit += GetOwnerDamageReceiver;
        }
        else
        {
            GetOwnerDamageReceiver();
        }
    }

    /// <summary>
    /// Skips null entries and returns true at the first collider that is both enabled and active in
    /// the hierarchy. An empty list gives false.
    /// </summary>
    public bool AtLeastOneColActive()
    {
        for (int i = 0; i < atkCols.Count; i++)
        {
            if (atkCols[i] && atkCols[i].isActiveAndEnabled && atkCols[i].gameObject.activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes the owner receiver's collider type only when the data allows an override and its own
    /// type is not TouchBoth; otherwise it uses the data's type. Then it sets up the ignores.
    /// Without a CurrentFightComponent nothing runs and ownerDamageReceiver stays null.
    /// </summary>
    void GetOwnerDamageReceiver()
    {
        ownerDamageReceiver = null;
        if (CurrentFightComponent)
        {
            CurrentFightComponent.controller.TryGetSpecificBehavior(ref ownerDamageReceiver);
            if (ownerDamageReceiver != null && allData.CurrentData.colliderType != FightColliderIgnoreManager.ColType.TouchBoth && allData.CurrentData.allowOverrideColliderType)
            {
                ownerDamageReceiver.CheckInit();
                CurrentColType = ownerDamageReceiver.CurrentColliderType;
            }
            else
            {
                CurrentColType = allData.CurrentData.colliderType;
            }
            IgnoreCollisions(true);
        }
    }
    /// <summary>
    /// Does nothing without an owner receiver, so a collider with no owner only ever has its type
    /// recorded.
    /// </summary>
    void IgnoreCollisions(bool ignore)
    {
        if (ownerDamageReceiver)
        {
            for (int i = 0; i < atkCols.Count; i++)
            {
                FightColliderIgnoreManager.IgnoreMyType(CurrentColType, atkCols[i], ignore);
            }
        }
    }

    /// <summary>
    /// Both newFightComponent and its fightCol are dereferenced without checks. The controller's
    /// own DamageReceiver is given the new type even when allowOverrideColliderType is false.
    /// </summary>
    public void ChangeFightComponent(FightComponent newFightComponent)
    {
        CurrentFightComponent = newFightComponent;
        if (allData.CurrentData.allowOverrideColliderType)
        {
            ChangeCurrentColType(CurrentFightComponent.fightCol.CurrentColType);
        }

        DamageReceiver damageReceiver = null;
        controller.TryGetSpecificBehavior(ref damageReceiver);
        damageReceiver?.ChangeColliderType(CurrentFightComponent.fightCol.CurrentColType);
    }

    /// <summary>
    /// The old type's ignores must be lifted before CurrentColType changes, or they would stay in
    /// place. Passing the same type does nothing and leaves ForceCanTouchMyOwner as it was.
    /// </summary>
    public void ChangeCurrentColType(FightColliderIgnoreManager.ColType newColType)
    {
        if (newColType != CurrentColType)
        {
            IgnoreCollisions(false);
            CurrentColType = newColType;
            IgnoreCollisions(true);
            ForceCanTouchMyOwner = true;
        }
    }

    /// <summary>
    /// Brings the collider back to the data's state: the data's type, no forced owner touching, and
    /// ignores reapplied for non-projectiles. It empties the cooldown lists and hooks up the
    /// events.
    /// </summary>
    public void OnEnable()
    {
        if (fightComp != null)
        {
            CurrentFightComponent = fightComp;
        }

        CurrentColType = allData.CurrentData.colliderType;
        ForceCanTouchMyOwner = false;
        if (!projBeha)
        {
            IgnoreMyColType();
        }

        // The update step removes entry i and returns i-1, and i++ brings it back to the same
        // index. The loop therefore keeps releasing index 0 to the pool until the list is empty.
        for (int i = 0; i < toCheckCD.Count; i = RemoveFromToCheck(i), i++)
        {
        }
        toCheckCD.Clear();

        AdditionnalToCheckCD.Clear();

        for (int i = 0; i < toCheckTagCD.Count; i = RemoveFromToCheckTag(i), i++)
        {
        }
        toCheckTagCD.Clear();

        // Whenever a new DamageReceiver is announced, the ignores are reapplied at the end of the
        // frame.
        FightColliderIgnoreManager.OnNewDamageReceiver += IgnoreMyColTypeEndOfFrame;

        if (collidingEnumerator)
        {
            collidingEnumerator.StartCollisionEvent += OnEnumeratorCollisionEnter;
        }

        // The paralysis data is linked now if lastHitData already exists, otherwise at the end of
        // the frame. Without addParalisys it is cleared.
        if (CurrentFightComponent && CurrentFightComponent.addParalisys)
        {
            if (CurrentFightComponent.addParalisys.lastHitData)
            {
                LinkParalisysData();
            }
            else
            {
                MagicUtility.RunAtEndOfFrame(LinkParalisysData);
            }
        }
        else
        {
            addParalisysData = null;
        }

        // Turning each enabled collider off and on makes the physics engine drop and rebuild its
        // contacts, so bodies that are already overlapping raise a new collision enter.
        for (int i = 0; i < atkCols.Count; i++)
        {
            if (atkCols[i].enabled)
            {
                atkCols[i].enabled = false;
                atkCols[i].enabled = true;
            }
        }
    }

    void LinkParalisysData()
    {
        addParalisysData = CurrentFightComponent.addParalisys.lastHitData;
    }

    public AddParalisysData addParalisysData { get; set; }

    /// <summary>
    /// When this object or its controller is inactive, it unsubscribes itself so later
    /// announcements stop reaching it. Projectiles with an owner use the owner's current type
    /// instead of CurrentColType.
    /// </summary>
    void IgnoreMyColType()
    {
        if (this && gameObject && gameObject.activeInHierarchy && controller && controller.gameObject.activeInHierarchy)
        {
            for (int i = 0; i < atkCols.Count; i++)
            {
                if (atkCols[i])
                {
                    FightColliderIgnoreManager.IgnoreMyType(projBeha && ownerDamageReceiver ? ownerDamageReceiver.CurrentColliderType : CurrentColType, atkCols[i], true);
                }
            }
        }
        else
        {
            FightColliderIgnoreManager.OnNewDamageReceiver -= IgnoreMyColTypeEndOfFrame;
        }
    }

    /// <summary>
    /// Defers the work to the end of the frame, after the new receiver has finished its own setup.
    /// </summary>
    void IgnoreMyColTypeEndOfFrame()
    {
        MagicUtility.RunAtEndOfFrame(IgnoreMyColType);
    }

    /// <summary>
    /// For projectiles that take the caster's actions, FetchFightCompAction is hooked to OnInit, so
    /// each init pulls the actions of the FightComponent current at that moment.
    /// </summary>
    public void OnEnableBehavior()
    {
        OnEnable();

        if (projBeha)
        {
            // Subscribe onInit if the Hitbox is a projectile to check if the FightComponent have changed since the first Init call (e.g. Projectiles pooled in a weapon)
            if (projBeha.takeCasterApplyDamageActions)
            {
                projBeha.OnInit += FetchFightCompAction;
            }
        }
    }

    /// <summary>
    /// AddRange appends rather than replaces, so entries build up until one of the Clear calls on a
    /// disable path runs.
    /// </summary>
    void FetchFightCompAction()
    {
        if (CurrentFightComponent != null && CurrentFightComponent.AdditionnalOnApplyDamageActions != null)
        {
            OnHitAction.AddRange(CurrentFightComponent.AdditionnalOnApplyDamageActions);
        }
    }

    /// <summary>
    /// Only non-projectiles reapply the ignore, and only for the collider that belongs to this sub
    /// collider.
    /// </summary>
    public void OnEnableSubCollider(SubFightCollider subFight)
    {
        if (!projBeha)
        {
            for (int i = 0; i < atkCols.Count; i++)
            {
                if (atkCols[i] == subFight.myCollider)
                {
                    FightColliderIgnoreManager.IgnoreMyType(CurrentColType, atkCols[i], true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Any sub collider being disabled empties the whole OnHitAction list.
    /// </summary>
    public void OnDisableSubCollider(SubFightCollider subFight)
    {
        OnHitAction.Clear();
    }

    /// <summary>
    /// Returns every cooldown entry to the pool and toggles the colliders the same way OnEnable
    /// does. It also undoes all the subscriptions made by OnEnable and OnEnableBehavior.
    /// </summary>
    public void OnDisableBehavior()
    {
        for (int i = 0; i < toCheckCD.Count; i = RemoveFromToCheck(i), i++)
        {
        }
        toCheckCD.Clear();

        toCheckTagCD.Clear();
        AdditionnalToCheckCD.Clear();

        FightColliderIgnoreManager.OnNewDamageReceiver -= IgnoreMyColTypeEndOfFrame;

        for (int i = 0; i < atkCols.Count; i++)
        {
            if (atkCols[i].enabled)
            {
                atkCols[i].enabled = false;
                atkCols[i].enabled = true;
            }
        }

        if (collidingEnumerator)
        {
            collidingEnumerator.StartCollisionEvent -= OnEnumeratorCollisionEnter;
        }

        if (projBeha)
        {
            if (projBeha.takeCasterApplyDamageActions)
            {
                projBeha.OnInit -= FetchFightCompAction;
            }
        }
        OnHitAction.Clear();
    }

    /// <summary>
    /// Only removes the subscriptions. The cooldown lists are emptied by OnDisableBehavior or by
    /// the next OnEnable.
    /// </summary>
    public void OnDisable()
    {
        // Because it's the same method to OnDisableBehavior and OnDisable, the first enabled removes the subscription from OnDisableBehavior
        FightColliderIgnoreManager.OnNewDamageReceiver -= IgnoreMyColTypeEndOfFrame;

        if (collidingEnumerator)
        {
            collidingEnumerator.StartCollisionEvent -= OnEnumeratorCollisionEnter;
        }
    }

    /// <summary>
    /// The ignore manager's event is reached through the type, so the handler is removed here to
    /// keep it from calling a destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        FightColliderIgnoreManager.OnNewDamageReceiver -= IgnoreMyColTypeEndOfFrame;
    }

    /// <summary>
    /// Returns true only when the target was not blocked and was not in cooldown, or the cooldown
    /// was bypassed. A block, any failed filter or a caught exception returns false.
    /// </summary>
    protected virtual bool OnDamageReceive(ContactPoint2D contact, bool byPassCooldownList = false)
    {
        try
        {
            // This check compares gameObjects and can be lifted by ForceCanTouchMyOwner. The later
            // check at the receiver stage compares controllers and cannot be lifted that way.
            if (!ForceCanTouchMyOwner && !allData.CurrentData.canTouchMyOwner && ownerDamageReceiver && ownerDamageReceiver.gameObject == contact.collider.gameObject)
            {
                return false;
            }
            // The target
            DamageReceiver receiver = contact.collider.GetComponentInParent<DamageReceiver>();

            // The line-of-sight raycast and the controller-type filter only run once the receiver
            // has accepted this collider and data.
            if (receiver && receiver.CanApplyDamage(this, allData.CurrentData) && CheckColliderBetween(contact) && CheckControllerType(receiver))
            {
                if (!allData.CurrentData.canTouchMyOwner && receiver.controller == controller)
                {
                    return false;
                }
                // The non-short-circuit | binds tighter than &&, so this reads as not blocked and
                // (not in cooldown or bypassed). A re-check with the bypass still respects a
                // block.
                if (!receiver.Blocked() && !InCooldownList(receiver) | byPassCooldownList)
                {
                    // wasDead is read before OnTouch, so the kill groups run only when OnTouch
                    // returns true for a receiver that was alive before this hit.
                    bool wasDead = receiver.healthManager && receiver.healthManager.IsDead;

                    if (!allData.CurrentData.onlyApplyEffect && receiver.OnTouch(this, CurrentDamage, contact, CurrentFightComponent, allData.CurrentData, false, false))
                    {
                        if (!wasDead)
                        {
                            try
                            {
                                if (CurrentFightComponent && CurrentFightComponent.AdditionnalOnKillGroup)
                                {
                                    CurrentFightComponent.AdditionnalOnKillGroup.OnTouch(receiver, CurrentFightComponent, controller, contact);
                                }
                                allData.CurrentData.onKillActionGroup.OnTouch(receiver, CurrentFightComponent, controller, contact);
                            }
                            catch (Exception e)
                            {
                                MagicDebug.DebugLogException(e);
                            }
                        }
                    }
                    else
                    {
                        // Reached when onlyApplyEffect is set, in which case OnTouch is never
                        // called, or when OnTouch returns false. An override group on the
                        // FightComponent replaces the data's own apply-damage group.
                        try
                        {
                            if (CurrentFightComponent && CurrentFightComponent.OverrideOnApplyDamageGroup != null)
                            {
                                CurrentFightComponent.OverrideOnApplyDamageGroup.OnTouch(receiver, CurrentFightComponent, controller, contact);
                            }
                            else
                            {
                                allData.CurrentData.onApplyDamageActionGroup.OnTouch(receiver, CurrentFightComponent, controller, contact);
                            }
                        }
                        catch (Exception e)
                        {
                            MagicDebug.DebugLogException(e);
                        }

                        if (CurrentFightComponent)
                        {
                            try
                            {
                                // Non-projectiles fetch the FightComponent's actions lazily, on
                                // the first hit after the list has been emptied.
                                if (!projBeha && OnHitAction.Count == 0)
                                {
                                    FetchFightCompAction();
                                }
                                if (CurrentFightComponent.AdditionnalOnApplyDamageGroup)
                                {
                                    CurrentFightComponent.AdditionnalOnApplyDamageGroup.OnTouch(receiver, CurrentFightComponent, controller, contact);
                                }
                            }
                            catch (Exception e)
                            {
                                MagicDebug.DebugLogException(e);
                            }
                            if (OnHitAction != null)
                            {
                                for (int i = 0; i < OnHitAction.Count; i++)
                                {
                                    try
                                    {
                                        // Only applied if the object is not null
                                        if (OnHitAction[i])
                                        {
                                            // If the action can add some stuff affected to this FC
                                            if (OnHitAction[i] is OnHitAction)
                                            {
                                                (OnHitAction[i] as OnHitAction).Action(receiver, CurrentFightComponent, controller, contact);
                                                continue;
                                            }
                                            OnHitAction[i].Action(receiver);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        MagicDebug.DebugLogException(e);
                                    }
                                }
                            }
                        }
                    }

                    // A re-hit from the cooldown scan adds a fresh entry here, and the scan then
                    // removes the old one, so one entry per receiver remains.
                    try
                    {
                        if (CurrentFightComponent)
                        {
                            CurrentFightComponent.OnAttackHit(receiver, this);
                        }
                        AddToCheck(contact.collider, receiver);

                        OnHitSomething?.Invoke(contact.collider, receiver);
                    }
                    catch (Exception e)
                    {
                        MagicDebug.DebugLogException(e);
                    }
                    return true;
                }
                else if (receiver.Blocked())
                {
                    receiver.OnBlock(this);
                    OnBlock?.Invoke();

                    if (!byPassCooldownList)
                    {
                        AddToCheck(contact.collider, receiver);
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
        return false;
    }

    /// <summary>
    /// Uses OverrideCooldownOnSameEnemy when its flag is on. The global cooldown only ever grows:
    /// with 0.2 left and a data value of 0.5 it becomes 0.5, and with 0.8 left it stays 0.8. Only
    /// the first tag in cooldownPerTag that matches the receiver's tag gets an entry.
    /// </summary>
    public void AddToCheck(Collider2D collider, DamageReceiver r)
    {
        var check = allCooldownDmgPool.GetNextAvailable();
        check.collider = collider;
        check.receiver = r;
        if (!OverrideCooldownOnSameEnemyEnable)
        {
            check.time = allData.CurrentData.cooldownOnSameEnemy;
        }
        else
        {
            check.time = OverrideCooldownOnSameEnemy;
        }

        if (allData.CurrentData.globalCooldown > 0)
        {
            CurrentGlobalCooldown = Mathf.Max(CurrentGlobalCooldown, allData.CurrentData.globalCooldown);
        }

        toCheckCD.Add(check);

        if (allData.CurrentData.cooldownPerTag != null)
        {
            for (int i = 0; i < allData.CurrentData.cooldownPerTag.Length; i++)
            {
                if (r.CompareTag(allData.CurrentData.cooldownPerTag[i].tag))
                {
                    var checkTag = allTagCooldownDmgPool.GetNextAvailable();
                    checkTag.collider = collider;
                    checkTag.time = allData.CurrentData.cooldownPerTag[i].time;
                    checkTag.cooldown = allData.CurrentData.cooldownPerTag[i].time;
                    checkTag.tag = allData.CurrentData.cooldownPerTag[i].tag;
                    toCheckTagCD.Add(checkTag);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// These entries have a null collider and are never contact-checked; CheckCollidersInCooldown
    /// only lets them run out.
    /// </summary>
    public void AddAdditionnalToCheck(DamageReceiver r, float time)
    {
        var check = allCooldownDmgPool.GetNextAvailable();
        check.collider = null;
        check.receiver = r;
        check.time = time;
        AdditionnalToCheckCD.Add(check);
    }

    /// <summary>
    /// A running global cooldown refuses every receiver. A tag entry refuses any receiver with that
    /// tag, not only the one that was hit.
    /// </summary>
    public bool InCooldownList(DamageReceiver r)
    {
        if (CurrentGlobalCooldown > 0)
        {
            return true;
        }

        for (int i = 0; i < toCheckCD.Count; i++)
        {
            if (toCheckCD[i].receiver == r)
            {
                return true;
            }
        }

        for (int i = 0; i < toCheckTagCD.Count; i++)
        {
            if (r.CompareTag(toCheckTagCD[i].tag))
            {
                return true;
            }
        }

        return false;
    }

    public bool InAdditionnalCooldownList(DamageReceiver r)
    {
        for (int i = 0; i < AdditionnalToCheckCD.Count; i++)
        {
            if (AdditionnalToCheckCD[i].receiver == r)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false only when the filter is on and the receiver's controller type differs from
    /// controllerTypeToTouch.
    /// </summary>
    private bool CheckControllerType(DamageReceiver dr)
    {
        return !(allData.CurrentData.onlyTouchSpecificControllerType && dr.controller.controllerType != allData.CurrentData.controllerTypeToTouch);
    }

    /// <summary>
    /// Casts from this transform toward the contact point against raycastMask. In one-way mode, a
    /// hit on a collider used by an effector blocks only when the ray points against its up vector.
    /// For example, with the platform's up at (0,1), a ray going up gives a dot of 1 and passes,
    /// while a ray going down gives -1 and blocks. Any other hit blocks. Outside one-way mode, any
    /// hit blocks.
    /// </summary>
    bool CheckColliderBetween(ContactPoint2D contact)
    {
        if (!allData.CurrentData.checkColliderBetween)
        {
            return true;
        }
        Vector2 dirToContactPoint = contact.point - (Vector2)transform.position;
        if (allData.CurrentData.checkOneWay)
        {
            int count = Physics2D.RaycastNonAlloc(transform.position, dirToContactPoint.normalized, allHits, dirToContactPoint.magnitude, allData.CurrentData.raycastMask);
            int indexOfColliderInBetween = -1;
            for (int i = 0; i < count; i++)
            {
                if (allHits[i])
                {
                    if (!allHits[i].collider.usedByEffector || (Vector2.Dot(dirToContactPoint.normalized, allHits[i].transform.up)) < 0)   // If the targeted hitbox hit an effector (i.e. jumpThrough) with the dot comparison
                    {
                        indexOfColliderInBetween = i;
                        break;
                    }
                }
            }

            if (indexOfColliderInBetween != -1)
            {
                return false;
            }
            return true;
        }
        else if ((Physics2D.RaycastNonAlloc(transform.position, dirToContactPoint.normalized, allHits, dirToContactPoint.magnitude, allData.CurrentData.raycastMask)) > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when the collider carries none of the ignored tags, which means the contact may
    /// be processed.
    /// </summary>
    bool CompareIgnoredTags(Collision2D collision)
    {
        foreach (string tag in allData.CurrentData.ignoredTags)
        {
            if (collision.collider.CompareTag(tag))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only the first contact point of the collision is used.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (applyCollisionEvenIfCollidingEnumerator || collidingEnumerator == null)
        {
            if (CompareIgnoredTags(collision))
            {
                ContactPoint2D contact = collision.contacts[0];

                OnDamageReceive(contact);
            }
        }
    }

    /// <summary>
    /// The length check keeps a collision with no contacts from throwing on index 0.
    /// </summary>
    private void OnEnumeratorCollisionEnter(Collision2D collision)
    {
        if (CompareIgnoredTags(collision))
        {
            if (collision.contacts.Length > 0)
            {
                ContactPoint2D contact = collision.contacts[0];

                OnDamageReceive(contact);
            }
        }
    }

    /// <summary>
    /// Colliders on this object's own transform get no SubFightCollider. Only child colliders that
    /// don't already have one get it.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (atkCols.Count == 0)
        {
            var ColsAllChildren = GetComponentsInChildren<Collider2D>(true);
            if (ColsAllChildren != null)
                atkCols.AddRange(ColsAllChildren);
        }
        for (int i = 0; i < atkCols.Count; i++)
        {
            if (atkCols[i] && atkCols[i].transform != transform && atkCols[i].transform.IsChildOf(transform) && atkCols[i].GetComponent<SubFightCollider>() == null)
            {
                SubFightCollider sub = atkCols[i].gameObject.AddComponent<SubFightCollider>();
                sub.myCollider = atkCols[i];
                sub.associatedFightCollider = this;
            }
        }

        if (fightComp == null)
            fightComp = controller.GetComponentInChildren<FightComponent>();

        if (projBeha == null)
            projBeha = controller.GetComponentInChildren<ProjectileBehavior>();

        if (collidingEnumerator == null)
            collidingEnumerator = GetComponent<CollidingEnumerator>();
    }

    /// <summary>
    /// Both cooldown lists tick once per physics step.
    /// </summary>
    public void OnFixedUpdate()
    {
        CheckCollidersInCooldown();
        CheckCollidersTagInCooldown();
    }

    /// <summary>
    /// Reused contact buffer for the Physics2D.GetContacts calls in the cooldown scans.
    /// </summary>
    List<ContactPoint2D> contacts = new List<ContactPoint2D>(5);

    /// <summary>
    /// For each entry, a destroyed or inactive target is dropped. An expired entry searches the
    /// current contacts of the enabled attack colliders for its target: if touching, it hits again
    /// with the bypass, then removes the entry on success or restarts the timer on failure; if not
    /// touching, it removes the entry. With a cooldown of 0.5 and fixedDeltaTime of 0.02, the entry
    /// counts down for roughly 25 steps before the check.
    /// </summary>
    void CheckCollidersInCooldown()
    {
        if (CurrentGlobalCooldown > 0)
        {
            CurrentGlobalCooldown -= Time.fixedDeltaTime;
        }

        for (int i = 0; i < toCheckCD.Count; i++)
        {
            if (toCheckCD[i].collider == null || !toCheckCD[i].collider.isActiveAndEnabled || !toCheckCD[i].collider.gameObject.activeInHierarchy)   // If the object is getting destroy or disable
            {
                allCooldownDmgPool.PutBackAvailable(toCheckCD[i]);
                toCheckCD.RemoveAt(i);
                i--;
                continue;
            }
            else if (toCheckCD[i].time <= 0)
            {
                bool touch = false;

                for (int ii = 0; ii < atkCols.Count; ii++)
                {
                    if (atkCols[ii].enabled)
                    {
                        int cont = Physics2D.GetContacts(atkCols[ii], contacts);
                        for (int iii = 0; iii < cont; iii++)
                        {
                            if (contacts[iii].collider == toCheckCD[i].collider)
                            {
                                touch = true;
                                newContact = contacts[iii];
                                break;
                            }
                        }
                    }
                }

                if (touch)
                {
                    if (OnDamageReceive(newContact, true))
                    {
                        i = RemoveFromToCheck(i);
                    }
                    else
                    {
                        if (!OverrideCooldownOnSameEnemyEnable)
                        {
                            toCheckCD[i].time = allData.CurrentData.cooldownOnSameEnemy;
                        }
                        else
                        {
                            toCheckCD[i].time = OverrideCooldownOnSameEnemy;
                        }
                    }
                }
                else
                {
                    i = RemoveFromToCheck(i);
                }
            }
            else
            {
                toCheckCD[i].time -= Time.fixedDeltaTime;
            }
        }

        // These entries are only counted down and released.
        for (int i = 0; i < AdditionnalToCheckCD.Count; i++)
        {
            if (AdditionnalToCheckCD[i].time <= 0)
            {
                i = RemoveFromToAdditionnalToCheck(i);
            }
            else
            {
                AdditionnalToCheckCD[i].time -= Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// Returns i-1 so that the caller's i++ lands on the entry that moved into slot i.
    /// </summary>
    int RemoveFromToCheck(int i)
    {
        allCooldownDmgPool.PutBackAvailable(toCheckCD[i]);
        toCheckCD.RemoveAt(i);
        i--;
        return i;
    }

    int RemoveFromToAdditionnalToCheck(int i)
    {
        allCooldownDmgPool.PutBackAvailable(AdditionnalToCheckCD[i]);
        AdditionnalToCheckCD.RemoveAt(i);
        i--;
        return i;
    }

    /// <summary>
    /// Works like CheckCollidersInCooldown, but a failed re-hit restores the entry's stored
    /// cooldown rather than the data's same-enemy value.
    /// </summary>
    void CheckCollidersTagInCooldown()
    {
        for (int i = 0; i < toCheckTagCD.Count; i++)
        {
            if (toCheckTagCD[i].collider == null || !toCheckTagCD[i].collider.isActiveAndEnabled || !toCheckTagCD[i].collider.gameObject.activeInHierarchy)   // If the object is getting destroy or disable
            {
                allTagCooldownDmgPool.PutBackAvailable(toCheckTagCD[i]);
                toCheckTagCD.RemoveAt(i);
                i--;
                continue;
            }
            else if (toCheckTagCD[i].time <= 0)
            {
                bool touch = false;

                for (int ii = 0; ii < atkCols.Count; ii++)
                {
                    if (atkCols[ii].enabled)
                    {
                        int cont = Physics2D.GetContacts(atkCols[ii], contacts);
                        for (int iii = 0; iii < cont; iii++)
                        {
                            if (contacts[iii].collider == toCheckTagCD[i].collider)
                            {
                                touch = true;
                                newContact = contacts[iii];
                                break;
                            }
                        }
                    }
                }

                if (touch)
                {
                    if (OnDamageReceive(newContact, true))
                    {
                        i = RemoveFromToCheckTag(i);
                    }
                    else
                    {
                        toCheckTagCD[i].time = toCheckTagCD[i].cooldown;
                    }
                }
                else
                {
                    i = RemoveFromToCheckTag(i);
                }
            }
            else
            {
                toCheckTagCD[i].time -= Time.fixedDeltaTime;
            }
        }
    }

    int RemoveFromToCheckTag(int i)
    {
        allTagCooldownDmgPool.PutBackAvailable(toCheckTagCD[i]);
        toCheckTagCD.RemoveAt(i);
        i--;
        return i;
    }

    public Flag WeaponUsedFlag
    {
        get; set;
    }

    /// <summary>
    /// Scratch contact filled by the cooldown scans and passed to OnDamageReceive.
    /// </summary>
    ContactPoint2D newContact;
    /// <summary>
    /// The checks read CurrentData each time they run, so a flag change applies to the next hit.
    /// CurrentColType, however, only follows it on OnEnable or during the owner lookup.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Zeroing the timers makes the next physics step re-check contact: a target still touching is
    /// hit again, and any other entry is dropped. The global cooldown and the additional list are
    /// left untouched.
    /// </summary>
    public void ResetToCheckCD()
    {
        for (int i = 0; i < toCheckCD.Count; i++)
        {
            toCheckCD[i].time = 0f;
        }
        for (int i = 0; i < toCheckTagCD.Count; i++)
        {
            toCheckTagCD[i].time = 0f;
        }
    }

    /// <summary>
    /// Concrete serializable subclasses that bind the generic flag-to-data types to
    /// FightColliderData, giving allData a concrete type to serialize.
    /// </summary>
    [Serializable]
    public class Couple : FlagDataCouple<FightColliderData>
    {

    }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<FightColliderData, Couple> { }

    /// <summary>
    /// Read only while OverrideCooldownOnSameEnemyEnable is true, both when an entry is created and
    /// when it is reset after a failed re-hit.
    /// </summary>
    public float OverrideCooldownOnSameEnemy { get; set; }

    public bool OverrideCooldownOnSameEnemyEnable { get; set; }

    /// <summary>
    /// While this is above zero, InCooldownList refuses every receiver. CheckCollidersInCooldown
    /// lowers it each physics step, so it can end slightly below zero.
    /// </summary>
    public float CurrentGlobalCooldown { get; private set; }
}

/*
 * Runs a character's death: it forces the body into a configured dead state-machine state and
 * animation, fires death actions, loot and enemy/boss events, then either schedules the body's
 * return to the pool or, after a random roll, turns it into a loose physics corpse that may be
 * shootable until it breaks. Every step reads the current entry of allData, which SetThisFlags
 * selects. A physics corpse saves its rigidbody setup and restores it when the pooled object is
 * released, and it stays in the static corpse lists until then. A child body can follow its
 * parent's death through SetParent.
 */
using System;
using System.Collections.Generic;
using FightSystem;
using Rewired;
using static ControllerMovement;
using Magic.Gameplay;
using Magic.Helpers;
using Magic.NanoSystem;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Magic.StateMachine;
using MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using UnityEngine;
using Time = UnityEngine.Time;

public class SimpleDeathManager : DeathManager, IDelayable, IFlagable, IOnEnable, IOnDisable, IPooled, IOnUpdate
{
    /// <summary>
    /// Death settings keyed by flags; SetThisFlags picks the CurrentData entry that every death
    /// step reads.
    /// </summary>
    public SimpleDeathFlagToData allData = new SimpleDeathFlagToData();
    public float TimeDeath { get; set; }
    /// <summary>
    /// One-shot switch: the next EffectiveDeath skips its death actions and loot and then clears
    /// it, but the death events are still sent.
    /// </summary>
    public bool DisableNextDeathAction { get; set; }
    public float ResurectionLifeRatio { get; set; }
    public bool rebindAnimOnPhysDeath = true;

    public StateMachine statemachine;
    /// <summary>
    /// Counts ReactToDeath calls; nothing here resets it on pool release.
    /// </summary>
    [NonSerialized] public int nbTimesDead;
    public ControllerAnimation anim;
    public BaseControllerMovement move;
    public LootBehavior lootBehavior;
    public UturnHandler uturn;
    public DamageReceiver damageReceiver;
    public GenericGravityHandler grav;
    public RoomChangeDetector roomC;

    /// <summary>
    /// Bodies that became physics objects, plain or shootable; DisablePhysicObject removes them
    /// when they are released.
    /// </summary>
    public static List<SimpleDeathManager> allCorpses = new List<SimpleDeathManager>();
    /// <summary>
    /// Only plain physics corpses, whose damage receivers were switched off; shootable corpses
    /// never join this list.
    /// </summary>
    public static List<SimpleDeathManager> invincibleCorpses = new List<SimpleDeathManager>();


    /// <summary>
    /// True while the body is a physics corpse; it guards the restore in DisablePhysicObject and
    /// keeps OnUpdate checking the dead state.
    /// </summary>
    private bool shouldPutBackRigidbodyValues;
    private RigidbodyType2D oldRigidBodyType;
    private RigidbodyConstraints2D oldConstraints;
    /// <summary>
    /// Remaining hit points of a shootable corpse, seeded from lifeBeforeExplodeInShootable.
    /// </summary>
    private float currentBodyLife;
    private SimpleDeathManager parentDeathManager;

    public void PerformActionAtEnd(object param, float totalTime)
    {
        PoolManager.Release(controller.pooled); //We use pool instead of SetActive(false) directly
        if (gameObject && gameObject.activeInHierarchy)
        {
            controller.gameObject.SetActive(false);
        }
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
    }

    [Serializable]
    public class SimpleDeathCouple : FlagDataCouple<SimpleDeathManagerData>
    {
    }

    [Serializable]
    public class SimpleDeathFlagToData : FlagToDataList<SimpleDeathManagerData, SimpleDeathCouple>
    {
    }

    /// <summary>
    /// Order matters: the counter and base reaction come first, EffectiveDeath freezes the body and
    /// runs its actions, the random roll then picks a physics corpse or the normal disappear path,
    /// and the parent subscription is dropped last so a later parent death does not kill this body
    /// again.
    /// </summary>
    public override void ReactToDeath()
    {
        nbTimesDead++;
        base.ReactToDeath();
        EffectiveDeath(true);
        if (!HandleSpecialCases())
            ToDoOnlyWhenNormalDeath();

        RegisterOnParentDeath(false);
        TimeDeath = Time.time;
    }

    /// <summary>
    /// Normal ending: replays the death animation, queues the pooled release after delayDisappear
    /// when disappearAtEnd is set, and makes the health manager refill life when the object is
    /// enabled again.
    /// </summary>
    void ToDoOnlyWhenNormalDeath()
    {
        if (anim)
            anim.PlayAnim(allData.CurrentData.animToPlay);
        if (allData.CurrentData.disappearAtEnd) DelayableManager.AddDelayable(this, allData.CurrentData.delayDisappear);
        healthManager.ReinitLifeOnEnable = true;
    }

    void EffectiveDeath(bool doActionsAndLoot)
    {
        BodyInit();
        if (DisableNextDeathAction)
        {
            DisableNextDeathAction = false;
        }
        else
        {
            if (doActionsAndLoot)
            {
                if (allData.CurrentData.toDoOnDeathHitActions != null)
                {
                    // Hit actions receive the last collider that hit this body, along with its
                    // fight component and controller, or null for those parts when no collider is
                    // recorded.
                    allData.CurrentData.toDoOnDeathHitActions.Execute(damageReceiver.lastFightCollider, damageReceiver,
                        damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null,
                        damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.controller : null,
                        damageReceiver.lastContact, null);
                }

                if (lootBehavior)
                    lootBehavior.DoLoot();
            }

            if (damageReceiver)
                allData.CurrentData.toDoOnDeath.Execute(this, damageReceiver.lastFightCollider?.CurrentFightComponent);
        }


        // These events go out even when DisableNextDeathAction skipped the actions.
        if (controller.controllerType == "Enemy")
            EventManager.SendMessage(controller, EventStrings.ENEMY_DEATH);
        if (controller.controllerTags.Contains("Boss"))
            EventManager.SendMessage(controller, EventStrings.BOSS_DEATH);
        if (controller.controllerTags.Contains("MiniBoss"))
            EventManager.SendMessage(controller, EventStrings.MINIBOSS_DEATH);
    }

    /// <summary>
    /// Puts the body into its dead pose: a state machine transition, the death animation, normal
    /// movement switched off with zero horizontal speed, and turning blocked. OnUpdate calls it
    /// again to force the dead state back.
    /// </summary>
    void BodyInit()
    {
        if (statemachine)
            statemachine.TransitionTo(allData.CurrentData.statemachineStateName);
        if (anim)
            anim.PlayAnim(allData.CurrentData.animToPlay);
        if (move)
        {
            move.CanPerformNormalMovement = -1;
            move.DesiredSpeedX = 0;
        }

        if (uturn)
        {
            uturn.CanFlipCharacter = false;
            uturn.CanPerformUturn = false;
        }
    }

    /// <summary>
    /// Rolls one Random.value in [0,1] against cumulative chances. With physic 0.2 and shootable
    /// 0.3, a roll of 0.1 gives a plain physics corpse, 0.4 gives a shootable one, and 0.7 returns
    /// false so the normal death runs. If both chances are zero, no roll is made.
    /// </summary>
    bool HandleSpecialCases()
    {
        if (allData.CurrentData.chanceToBecomePhysicObject > 0 ||
            allData.CurrentData.chanceToBecomeShootablePhysicObject > 0)
        {
            var rand = UnityEngine.Random.value;
            if (rand <= allData.CurrentData.chanceToBecomePhysicObject)
            {
                GenericInitPhysicObjectDeath();
                InitOnlyPhysicObjectDeath();
                return true;
            }

            if (rand <= allData.CurrentData.chanceToBecomePhysicObject +
                allData.CurrentData.chanceToBecomeShootablePhysicObject)
            {
                InitShootablePhysicObjectDeath();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Plain physics corpse: runs its actions, switches off the damage receivers so it cannot be
    /// hit, and joins invincibleCorpses.
    /// </summary>
    void InitOnlyPhysicObjectDeath()
    {
        if (allData.CurrentData.physicObjectData.toDoOnPhysicObjectDeathHitActions != null)
            allData.CurrentData.physicObjectData.toDoOnPhysicObjectDeathHitActions.Execute(damageReceiver.lastFightCollider, damageReceiver,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.controller : null, damageReceiver.lastContact, null);

        if (allData.CurrentData.physicObjectData.toDoOnPhysicObjectDeathActions != null)
            allData.CurrentData.physicObjectData.toDoOnPhysicObjectDeathActions.Execute(this);


        if (damageReceiver)
            damageReceiver.EnableDamageReceivers(false);
        invincibleCorpses.Add(this);
    }

    /// <summary>
    /// Saves the rigidbody type and constraints before changing them so DisablePhysicObject can
    /// restore them. The body then moves by forces with no constraints, stops counting as a
    /// registered controller, and stops updating its room.
    /// </summary>
    void GenericInitPhysicObjectDeath()
    {
        shouldPutBackRigidbodyValues = true;
        oldRigidBodyType = move.rigidB2D.bodyType;
        oldConstraints = move.rigidB2D.constraints;
        move.CurrentMoveType = MoveType.AddForces;
        move.SetBodyType(RigidbodyType2D.Dynamic);
        move.SetConstraints(RigidbodyConstraints2D.None);
        controller.DoUnregisterController();
        roomC.ResetAll();
        roomC.CanUpdateRoom = false;
        move.SetDrag(allData.CurrentData.physicObjectData.newDrag);
        move.rigidB2D.sharedMaterial = allData.CurrentData.physicObjectData.physicMat;
        move.DesiredSpeedX = 0;
        // The physics material is cleared after removePhysicMatAfter seconds.
        MagicUtility.RunAfter(ResetPhysicMat, allData.CurrentData.physicObjectData.removePhysicMatAfter);
        // When the corpse moves into a room that is not being updated, OnRoomChangedWhenPhysic
        // releases it.
        roomC.OnRoomChanged += OnRoomChangedWhenPhysic;

        //StateMachine stuff
        statemachine.GlobalCanChangeState = false;

        // Physics corpses do not refill life when re-enabled, unlike the normal path.
        healthManager.ReinitLifeOnEnable = false;
        if (anim.Animator)
        {
            if (rebindAnimOnPhysDeath)
                ((Animator)anim.Animator)
                    .Rebind(); //To avoid messing with animator prefabs, we need to rebind when instantiated
            move.DesiredSpeedX = 0;
        }

        // DisablePhysicObject removes the modifier by reading the same gravityRatio field from
        // CurrentData.
        if (grav)
            grav.AddGravityModifier(allData.CurrentData.physicObjectData.gravityRatio);


        allCorpses.Add(this);
    }

    /// <summary>
    /// Shootable corpse: unlike the plain one, it keeps its damage receivers on, counts hits
    /// against currentBodyLife, and is not added to invincibleCorpses.
    /// </summary>
    void InitShootablePhysicObjectDeath()
    {
        GenericInitPhysicObjectDeath();
        if (allData.CurrentData.physicObjectData.toDoOnShootablePhysicObjectDeathHitActions != null)
            allData.CurrentData.physicObjectData.toDoOnShootablePhysicObjectDeathHitActions.Execute(damageReceiver.lastFightCollider, damageReceiver,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.controller : null, damageReceiver.lastContact, null);

        if (allData.CurrentData.physicObjectData.toDoOnShootablePhysicObjectDeathActions != null)
            allData.CurrentData.physicObjectData.toDoOnShootablePhysicObjectDeathActions.Execute(this);

        if (damageReceiver)
        {
            // Lets the receiver keep taking hits after death so that OnReceiveHitWhenShootable
            // fires.
            damageReceiver.CanReceiveDamageAfterDeath = true;
            damageReceiver.OnReceiveHit += OnReceiveHitWhenShootable;
        }

        currentBodyLife = allData.CurrentData.physicObjectData.lifeBeforeExplodeInShootable;
    }

    void OnRoomChangedWhenPhysic(RoomData r)
    {
        if (!GridManager.singleton.RoomIsUpdated(r)) PerformActionAtEnd(null, 0);
    }

    /// <summary>
    /// Each hit runs the on-hit actions and subtracts the hit's damage. With
    /// lifeBeforeExplodeInShootable at 2, hits of 1.5 and 1 leave 0.5 and then -0.5. The second hit
    /// breaks the body: it unsubscribes, tells the receiver to react to death, reruns
    /// EffectiveDeath without hit actions or loot, and follows the normal disappear path.
    /// </summary>
    void OnReceiveHitWhenShootable(FightCollider fc)
    {
        if (allData.CurrentData.physicObjectData.onReceiveDamageToAddIfShootableHitAction != null)
            allData.CurrentData.physicObjectData.onReceiveDamageToAddIfShootableHitAction.Execute(damageReceiver.lastFightCollider,
                damageReceiver, damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.controller : null,
                damageReceiver.lastContact, null);

        if (allData.CurrentData.physicObjectData.onReceiveDamageToAddIfShootable != null)
            allData.CurrentData.physicObjectData.onReceiveDamageToAddIfShootable.Execute(this);

        currentBodyLife -= fc.CurrentDamage;
        if (currentBodyLife <= 0)
        {
            damageReceiver.OnReceiveHit -= OnReceiveHitWhenShootable;
            damageReceiver.ReactToDeath(damageReceiver.lastContact,
                damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null);
            EffectiveDeath(false);
            ToDoOnlyWhenNormalDeath();
        }
    }

    void ResetPhysicMat()
    {
        move.rigidB2D.sharedMaterial = null;
    }


    /// <summary>
    /// Undoes GenericInitPhysicObjectDeath when the object is released to the pool, and does
    /// nothing for bodies that never became physics corpses. It also resets the rotation and
    /// removes the body from both corpse lists.
    /// </summary>
    void DisablePhysicObject()
    {
        if (shouldPutBackRigidbodyValues)
        {
            //StateMachine stuff
            statemachine.GlobalCanChangeState = true;
            move.CurrentMoveType = MoveType.SetVelocity;
            move.SetDrag(0);
            move.SetBodyType(oldRigidBodyType);
            move.SetConstraints(oldConstraints);
            shouldPutBackRigidbodyValues = false;
            ResetPhysicMat();
            roomC.OnRoomChanged -= OnRoomChangedWhenPhysic;
            roomC.CanUpdateRoom = true;
            if (damageReceiver)
            {
                damageReceiver.CanReceiveDamageAfterDeath = false;
                damageReceiver.EnableDamageReceivers(true);
                damageReceiver.OnReceiveHit -= OnReceiveHitWhenShootable;
            }

            if (grav)
                grav.RemoveGravityModifier(allData.CurrentData.physicObjectData.gravityRatio);
            move.rigidB2D.transform.rotation = Quaternion.identity;

            allCorpses.Remove(this);
            invincibleCorpses.Remove(this);
        }
    }

    /// <summary>
    /// Picks which SimpleDeathManagerData entry CurrentData returns for later deaths.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Fills each reference left unassigned with the first matching component under the controller.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (statemachine == null) statemachine = controller.GetComponentInChildren<StateMachine>();
        if (anim == null) anim = controller.GetComponentInChildren<ControllerAnimation>();
        if (move == null) move = controller.GetComponentInChildren<BaseControllerMovement>();
        if (lootBehavior == null) lootBehavior = controller.GetComponentInChildren<LootBehavior>();
        if (uturn == null) uturn = controller.GetComponentInChildren<UturnHandler>();
        if (damageReceiver == null) damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
        if (grav == null) grav = controller.GetComponentInChildren<GenericGravityHandler>();
        if (roomC == null) roomC = controller.GetComponentInChildren<RoomChangeDetector>();
    }

    /// <summary>
    /// Unlocks the state machine that a physics death locked.
    /// </summary>
    public void OnDisableBehavior()
    {
        if (statemachine)
        {
            statemachine.GlobalCanChangeState = true;
        }
    }

    public void OnEnableBehavior()
    {
        SimpleDeathManagerData data = allData.CurrentData;
        if (data != null && data.toDoOnEnable != null)
            data.toDoOnEnable.Execute(this);
    }

    /// <summary>
    /// A fresh instance starts with nothing to restore.
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();
        shouldPutBackRigidbodyValues = false;
    }

    public override void OnRelease()
    {
        base.OnRelease();
        DisablePhysicObject();
        try
        {
            var data = allData.CurrentData;
            if (data == null || data.toDoOnDisable == null) return;
            data.toDoOnDisable.Execute(this);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, gameObject);
        }
    }

    /// <summary>
    /// Moves the OnDeath subscription from the old parent to the new one; passing null only
    /// unsubscribes.
    /// </summary>
    public void SetParent(SimpleDeathManager parent)
    {
        RegisterOnParentDeath(false);
        parentDeathManager = parent;
        RegisterOnParentDeath(true);
    }

    void RegisterOnParentDeath(bool register)
    {
        if (parentDeathManager != null)
        {
            if (register)
                parentDeathManager.OnDeath += OnParentDeath;
            else
                parentDeathManager.OnDeath -= OnParentDeath;
        }
    }

    /// <summary>
    /// Fires when the parent dies; the child runs its full death only if dieIfParentDies is set.
    /// </summary>
    void OnParentDeath(DeathManager deathManager)
    {
        if (allData.CurrentData.dieIfParentDies) ReactToDeath();
    }

    /// <summary>
    /// While the body is dead or still a physics corpse, and checkIfInGoodStateMachineState is set,
    /// this forces the state machine back into the dead state if something moved it. The lock is
    /// lifted only for BodyInit's transition and set again right after.
    /// </summary>
    public void OnUpdate()
    {
        if (IsDead || shouldPutBackRigidbodyValues)
        {
            if (allData.CurrentData.checkIfInGoodStateMachineState &&
                !statemachine.IsStateActive(allData.CurrentData.statemachineStateName))
            {
                statemachine.GlobalCanChangeState =
                    true; //I can change the state to put it back, because stupid StateMachine doesn't have public IsTransitioning 
                BodyInit(); //We just put it back in the dead state
                statemachine.GlobalCanChangeState = false; //normal
            }
        }
    }
}

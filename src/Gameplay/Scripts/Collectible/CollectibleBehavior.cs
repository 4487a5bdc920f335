/*
 * Drives one collectible pickup: it counts toward a player's total when a trigger reports contact,
 * or when the item comes near a named special object, and it can home in on nearby players.
 * OnEnableBehavior resets all per-spawn state, starts the pickup delay and subscribes OnCollected
 * to the trigger; OnDisableBehavior removes that subscription. Every setting is read from
 * allData.CurrentData, which SetThisFlags picks from the controller's flags. OnFixedUpdate steers
 * the body toward a player and turns gravity and the physics collider on or off. A successful
 * pickup marks the item inactive and hands it back to PoolManager one frame later.
 */
using Magic.Bonjour;
using Magic.GPE.Link;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectibleBehavior : MagicBehavior, IFlagable, IOnEnable, IOnDisable, IOnUpdate, IOnFixedUpdate
{
    /// <summary>
    /// One flag-to-data pair. CustomFlagToData holds the list that RefreshCurrentDataFromFlags
    /// chooses CurrentData from.
    /// </summary>
    [System.Serializable]
    public class Couple : FlagDataCouple<CollectibleBehaviorData>
    {
    }

    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<CollectibleBehaviorData, Couple> { }
    public CustomFlagToData allData = new CustomFlagToData();

    public ControllerMovement move;
    public ControllerAnimation anim;
    public PlayerDetectorBehavior playerDetector;
    public GenericGravityHandler grav;
    public TriggerListener collide;
    public Collider2D takeCol;
    bool followPlayer;
    float timeLastOnEnable;
    /// <summary>
    /// The setter touches gravity only when the value changes, so gravity is off exactly while the
    /// item is following a player. OnFixedUpdate sets it on every physics step.
    /// </summary>
    private bool FollowPlayer
    {
        get
        {
            return followPlayer;
        }
        set
        {
            if (value != followPlayer)
            {
                if (grav)
                    grav.ShouldApplyGravity = !value;
            }

            followPlayer = value;
        }
    }
    /// <summary>
    /// Each missing reference is looked up under the controller; references already set on the
    /// component are kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (move == null)
            move = controller.GetComponentInChildren<ControllerMovement>();

        if (anim == null)
            anim = controller.GetComponentInChildren<ControllerAnimation>();

        if (playerDetector == null)
            playerDetector = controller.GetComponentInChildren<PlayerDetectorBehavior>();

        if (grav == null)
            grav = controller.GetComponentInChildren<GenericGravityHandler>();
    }

    /// <summary>
    /// A touch on an inactive item, one already collected this frame, only releases it again.
    /// Otherwise the pickup delay applies: with timeBeforeBeingTakable 1 and enable time 10.0, a
    /// touch at 10.4 is ignored and a touch at 11.0 collects.
    /// </summary>
    public void OnCollected(Collider2D col)
    {
        if(!active)
        {
            Release();
            return;
        }

        if (Time.time - timeLastOnEnable >= allData.CurrentData.timeBeforeBeingTakable)
            EffectiveCollect(col);
    }

    private void EffectiveCollect(Collider2D col)
    {
        UserControllableSimple p = null;

        // A null collider comes from the special-object check in OnUpdate, so the first spawned
        // player gets the credit.
        if (col != null)
            p = PlayerSpawner.GetControllablePlayer(col.transform.root.GetComponent<MagicCustomController>());
        else
            p = PlayerSpawner.GetFirstPlayer();

        // With no matching player, nothing is counted and the item stays active.
        if (p)
        {
            PlayerData.instance.IncrementCollectibleCount(p.PlayerIdInputs, allData.CurrentData.collectibleType, 1);
            if (!string.IsNullOrEmpty(allData.CurrentData.collectEvt) && SingletonNoEdit<MagicAudio>.singleton.canSendSoundSubBehavior)
            {
                MagicAudio.SendEventOneShot(allData.CurrentData.collectEvt, transform);
            }

            if (allData.CurrentData.fxToSpawn != null && allData.CurrentData.fxToSpawn.RuntimeKeyIsValid())
            {
                FxSpawner.SpawnFx(allData.CurrentData.fxToSpawn, move.GetPosition(), default(Quaternion), true, move, anim);
            }

            for (int i = 0; i < allData.CurrentData.otherActionsToDo.Count; i++)
            {
                allData.CurrentData.otherActionsToDo[i].Action(this, p);
            }

            // Clearing active right away sends any further OnCollected in this frame to Release,
            // so the count is not raised twice.
            active = false;
            MagicUtility.RunNextFrame(() => { Release(); });
        }
    }

    void Release()
    {
        PoolManager.Release(controller.pooled, false);
    }
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    bool checkSpecialObject;
    Transform target;
    /// <summary>
    /// Every per-spawn field is reset here because pooled instances are reused; a stale
    /// neverLosePlayer latch or a stale target would otherwise carry over.
    /// </summary>
    public void OnEnableBehavior()
    {
        active = true;
        timeLastOnEnable = Time.time;
        checkSpecialObject = false;
        target = null;
        neverLosePlayer = false;
        // Restores the physics collider that OnFixedUpdate may have switched off during the last
        // life.
        move.MainPhysicColComp.enabled = true;
        if (collide)
            collide.OnTriggerEnter += OnCollected;

        // The special object is looked up once, at enable time; if none is registered under that
        // id, the distance check stays off for this spawn.
        if (!string.IsNullOrEmpty(allData.CurrentData.collectWhenNearSpecialObject))
        {
            var thing = RegisterSpecialObject.Find(allData.CurrentData.collectWhenNearSpecialObject);
            target = thing != null ? thing.transform : null;
            checkSpecialObject = target != null;
        }

        if(takeCol)
        {
            // takeCol stays disabled for the same delay that OnCollected checks, then
            // EnableTakeCol turns it back on.
            if(allData.CurrentData.timeBeforeBeingTakable > 0)
            {
                takeCol.enabled = false;
                MagicUtility.RunAfter(EnableTakeCol, allData.CurrentData.timeBeforeBeingTakable);
            }
            else takeCol.enabled = true;
        }
    }

    void EnableTakeCol()
    {
        if(takeCol)
        {
            takeCol.enabled = true;
        }
    }

    public void OnDisableBehavior()
    {
        if (collide)
            collide.OnTriggerEnter -= OnCollected;
    }

    /// <summary>
    /// False from the moment a pickup is accepted until the next OnEnableBehavior.
    /// </summary>
    bool active = true;

    /// <summary>
    /// Latch: once set, the item keeps homing even after the detector loses the player. timer
    /// records when it was set.
    /// </summary>
    bool neverLosePlayer;
    float timer;
    float multiplier = 1;
    public void OnUpdate()
    {
        if (checkSpecialObject)
        {
            // The squared distance is compared to collectDistance as it stands, so a
            // collectDistance of 4 collects within 2 units.
            if((move.GetPosition() - target.transform.position).sqrMagnitude < allData.CurrentData.collectDistance)
            {
                OnCollected(null);
            }
        }
    }

    public void OnFixedUpdate()
    {
        // With no players spawned, FollowPlayer is left unchanged.
        if (PlayerSpawner.SpawnedPlayers.Count <= 0)
            return;

        var followPlayerBuffer = false;
        // The latch is set only once per spawn, on the first detection, and only when the data
        // asks for it.
        if (playerDetector && playerDetector.HasPlayerNearby() && allData.CurrentData.neverLosePlayer && !neverLosePlayer)
        {
            neverLosePlayer = true;
            timer = Time.time;
        }

        // Homing starts only after timeBeforeActivatedGoToPlayer has passed since enable; before
        // that, followPlayerBuffer stays false and gravity stays on.
        if (allData.CurrentData.goToPlayerWhenNear && Time.time - timeLastOnEnable >= allData.CurrentData.timeBeforeActivatedGoToPlayer)
        {
            if ((playerDetector && playerDetector.HasPlayerNearby()) || neverLosePlayer)
            {
                followPlayerBuffer = true;

                Vector2 dir = Vector2.zero;
                // When only the latch keeps the item following, the push uses the raw offset to
                // the first spawned player, so a player farther away gives a larger push.
                if (neverLosePlayer && !playerDetector.HasPlayerNearby())
                {
                    dir = move.allData.CurrentData.speedXHandle.GetValue(controller) * allData.CurrentData.moveToPlayerSpeedRatio * multiplier * (PlayerSpawner.GetFirstPlayer().controller.transform.position - move.GetPosition());
                }
                else
                    dir = move.allData.CurrentData.speedXHandle.GetValue(controller) * allData.CurrentData.moveToPlayerSpeedRatio * multiplier * playerDetector.GetDirectionToPlayer();

                // The drag change is timed from when the latch was set, not from enable.
                if (allData.CurrentData.increaseDragIfNotCollected && Time.time - timer >= allData.CurrentData.timeBeforeIncreasingDrag)
                {
                    move.SetDrag(allData.CurrentData.newDragValue);
                }

                move.AddMovement(dir);

                Debug.DrawRay(transform.position, dir, Color.red);

                // The solid collider is switched off while homing, but only once the item is
                // takable, and switched back on when no player is being followed.
                if (allData.CurrentData.disableColliderWhenGoToPlayer && Time.time - timeLastOnEnable >= allData.CurrentData.timeBeforeBeingTakable)
                {
                    move.MainPhysicColComp.enabled = false;
                }
            }
            else if (allData.CurrentData.disableColliderWhenGoToPlayer && Time.time - timeLastOnEnable >= allData.CurrentData.timeBeforeBeingTakable)
            {
                move.MainPhysicColComp.enabled = true;
            }
        }

        FollowPlayer = followPlayerBuffer;
    }
}

/*
 * Holds an object in place until a player is detected or, if the data asks for it, until it takes
 * a hit, and then drops it under physics. Enabling resets it: gravity off, a kinematic body, the
 * listed objects shown, the tile component on, and the triggers subscribed. The first trigger sets
 * the fallen flag, removes the subscriptions, runs the start-fall actions, and then switches to a
 * dynamic body with gravity. It also hides the listed objects and turns the tile component off.
 * SetThisFlags chooses which data set is current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;

public class FallingBehavior : MagicBehavior, IFlagable, IOnEnable, IOnDisable {
    [Serializable] public class Couple : FlagDataCouple<FallingData> { }
    [Serializable] public class FlagToData : FlagToDataList<FallingData, Couple> { }

	public FlagToData allData = new FlagToData();
    [Space]
    public GenericGravityHandler grav;
    public PlayerDetectorBehavior playerDetect;
    public SetTileOnEnable tile;
    public BaseControllerMovement move;
    public GameObject[] toDisableDuringFalling;
    public DamageReceiver damageReceiver;
    
    /// <summary>
    /// Guards Fall so that it only runs once per enable, even if detection and a hit arrive in the
    /// same frame; OnEnableBehavior clears it.
    /// </summary>
    bool fallen;

    public void OnDisableBehavior() {
        DisableCallBacks();
    }

    public void OnEnableBehavior() {
        fallen = false;
        grav.ShouldApplyGravity = false;
        move.SetBodyType(RigidbodyType2D.Kinematic);
        for (int i = 0; i < toDisableDuringFalling.Length; i++) {
            toDisableDuringFalling[i].SetActive(true);
        }
        tile.enabled = true;
        playerDetect.OnDetectNewplayerEvt += Fall;
        // Falls back to the default data so that the reads of CurrentData here, in Fall and in
        // DisableCallBacks find a value.
        if(allData.CurrentData == null) {
            allData.CurrentData = allData.DefaultData;
        }
        if(allData.CurrentData.fallOnDamageReceive && damageReceiver) {
            damageReceiver.OnReceiveHit += OnReceiveHit;
        }
    }

    void OnReceiveHit(FightCollider fc) {
        Fall();
    }

    void Fall() {
        if (fallen)
            return;
        fallen = true;
        // Unsubscribes before doing any work, so further player detections or hits after the first
        // one are ignored.
        DisableCallBacks();
        for (int i = 0; i < allData.CurrentData.toDoOnStartFall.Length; i++) {
            allData.CurrentData.toDoOnStartFall[i].Action(this);
        }
        move.SetBodyType(RigidbodyType2D.Dynamic);
        grav.ShouldApplyGravity = true;
        for (int i = 0; i < toDisableDuringFalling.Length; i++) {
            toDisableDuringFalling[i].SetActive(false);
        }
        tile.enabled = false;
    }

    void DisableCallBacks() {
        playerDetect.OnDetectNewplayerEvt -= Fall;
        // Uses the same condition as the subscription in OnEnableBehavior, so it only removes a
        // handler that was added there.
        if (allData.CurrentData.fallOnDamageReceive && damageReceiver) {
            damageReceiver.OnReceiveHit -= OnReceiveHit;
        }
    }

    public void SetThisFlags(List<Flag> flags) {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    protected override void LinkAllDependencies() {
        if (grav == null) {
            grav = controller.GetComponentInChildren<GenericGravityHandler>();
        }
        if (playerDetect == null) {
            playerDetect = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
        if (tile == null) {
            tile = controller.GetComponentInChildren<SetTileOnEnable>();
        }
        if (move == null) {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if (damageReceiver == null) {
            damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
        }
    }

}
public class FallingData : GameData {
    public GameAction[] toDoOnStartFall;
    public bool fallOnDamageReceive = true;
}

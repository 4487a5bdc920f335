/*
 * Serializable per-flag settings for a collectible: the counter it adds to, the pickup delay, the
 * sound, effect and extra actions on pickup, the special-object proximity pickup, and the homing
 * options (start delay, speed ratio, latching onto the player, drag after a delay).
 */
using Magic.GPE.Link;
using Magic.Packages.MagicLoading.Runtime;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections.Generic;
using UnityEngine;

public class CollectibleBehaviorData : GameData
{
    [Collectible]
    public int collectibleType;

    /// <summary>
    /// In seconds since enable. It gates both OnCollected and the re-enabling of the take collider.
    /// </summary>
    public float timeBeforeBeingTakable = 1;
    [EventRefGuidAttribute]
    public string collectEvt;
    [Tooltip("Use the id '__CurrentPlayer' to set the player even in multiplayer")]
    public string collectWhenNearSpecialObject;
    /// <summary>
    /// Compared against a squared distance by the behaviour, so 1 means 1 unit and 9 means 3 units.
    /// </summary>
    public float collectDistance = 1;
    public List<GameAction> otherActionsToDo = new List<GameAction>();
    public MagicAsset fxToSpawn = null;
    public bool goToPlayerWhenNear = false;
    public bool disableColliderWhenGoToPlayer = false;
    public bool disableGravityWhenGoToPlayer = true;
    public float moveToPlayerSpeedRatio = 1;
    public float timeBeforeActivatedGoToPlayer = 1.5f;
    public bool neverLosePlayer = false;
    public bool increaseDragIfNotCollected = false;
    public float timeBeforeIncreasingDrag = 0;
    public float newDragValue = 0;
}

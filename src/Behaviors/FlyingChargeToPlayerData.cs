using System;
using UnityEngine;
using static MagicAttack;

/// <summary>
/// Config read by FlyingChargeToPlayerBehaviour.
/// </summary>
public class FlyingChargeToPlayerData : AttackSubBehaviorData
{
    #region FlyingChargeToPlayerData

    /// <summary>
    /// Speed overriden
    /// </summary>
    public float overrideSpeedX = 1;
    /// <summary>
    /// Speed overriden
    /// </summary>
    public float overrideSpeedY = 1;

    /// <summary>
    /// Center of distance distribution possible X
    /// </summary>
    public Vector2 distXFromTarget = new Vector2(0.5f, 3f);
    /// <summary>
    /// Center of distance distribution possible Y
    /// </summary>
    public Vector2 distYFromTarget = new Vector2(0.5f, 3f);


    /// <summary>
    /// Delay before the charge starts
    /// </summary>
    public float attackStartDelay;
    /// <summary>
    /// Delay between each mov to player
    /// </summary>
    public float moveTimer;
   

    /// <summary>
    /// Distance biggest than we stop
    /// </summary>
    public float minDistToTarget = 0.25f;


    /// <summary>
    /// True stops after covering the start-to-target distance. False stops on ground, roof or wall
    /// instead.
    /// </summary>
    public bool stopAtTargetLastPos;

    /// <summary>
    /// Stops as soon as the fight collider enumerator reports any colliding object.
    /// </summary>
    public bool stopAtHitPlayer;

    /// <summary>
    /// Plays both charge animation states at start and sets endAnimTrigger when the charge stops.
    /// </summary>
    public bool playSpecificAnimDuringFly;

    /// <summary>
    /// Read only when playSpecificAnimDuringFly is true.
    /// </summary>
    public string chargeVisualAnimationStateName = "Missing Name";
    public string chargeColsAnimationStateName = "Missing Name";
    public string endAnimTrigger = "Missing Trigger";

    #endregion
    #region MagicBehaviorData Implementation

    public override int uniqueID => 15;

    public override Type neededBehavior => typeof(FlyingChargeToPlayerBehaviour);

    #endregion
}

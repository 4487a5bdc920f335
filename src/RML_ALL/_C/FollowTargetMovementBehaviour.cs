/*
 * Steers a body toward a chosen target on each physics step. SelectTarget picks the target
 * according to the flag data: the nearest registered controller in clear line of sight, the first
 * player, or a named special object. It stores that target as a transform, a fixed position or a
 * ControllerMovement, depending on the lock type, and SetTarget can override it from outside.
 * OnFixedUpdate retries selection while there is no target, turns through ChangeRotation with
 * added Perlin noise, pushes movement along lastDir, and drops a target whose health manager
 * reports death. After DeflectProjectile the body turns toward a fixed reversed heading and stops
 * choosing targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.RoomEditor;
using MagicUnity;
using UnityEngine;

public class FollowTargetMovementBehaviour : BaseControllerMovement, IFlagable, IOnLateUpdate
{
    /// <summary>
    /// Resets per-activation state so each enable starts unreflected and untargeted, with a fresh
    /// noise seed and its current facing as the travel direction.
    /// </summary>
    public void OnEnable()
    {
        this.timeSinceBegin = 0f;
        this.wasReflected = false;
        this.reflectedDirection = Vector2.zero;
        this.noTarget = true;
        this.perlinNoiseSeed = UnityEngine.Random.value;
        this.lastDir = base.transform.right;
    }

    /// <summary>
    /// Does nothing once the body has been reflected, so a deflected body keeps its reversed
    /// course. Otherwise it clears the previous controller links, resolves a target Transform and
    /// stores it in the field that matches the lock type. With no target it sets noTarget and, if
    /// repeatAfter is true, starts a coroutine that retries every 0.25 seconds.
    /// </summary>
    public void SelectTarget(bool repeatAfter = false)
    {
        bool reflected = this.wasReflected;
        if (!reflected)
        {
            this.targetController = null;
            this.targetControllerMovement = null;
            this.targetHealthManager = null;
            Transform target = null;
            // A special-object result survives the following if/else, because that mode is neither
            // Auto nor Player. Manual matches none of these branches, so target stays null and a
            // target can then come only from SetTarget.
            bool isSpecialObject = this.allFollowData.CurrentData.targetSelection == FollowTargetMovementData.TargetSelectionType.SpecialObject;
            if (isSpecialObject)
            {
                RegisterSpecialObject registerSpecialObject = RegisterSpecialObject.Find(this.allFollowData.CurrentData.specialObjectName);
                bool foundSpecialObject = registerSpecialObject != null;
                if (foundSpecialObject)
                {
                    target = registerSpecialObject.transform;
                }
            }
            bool isAuto = this.allFollowData.CurrentData.targetSelection == FollowTargetMovementData.TargetSelectionType.Auto;
            if (isAuto)
            {
                target = this.GetBestTarget();
            }
            else
            {
                bool isPlayer = this.allFollowData.CurrentData.targetSelection == FollowTargetMovementData.TargetSelectionType.Player;
                if (isPlayer)
                {
                    UserControllableSimple firstPlayer = PlayerSpawner.GetFirstPlayer();
                    bool hasPlayer = firstPlayer != null;
                    if (hasPlayer)
                    {
                        target = firstPlayer.controller.Transform;
                        this.targetController = firstPlayer.controller;
                    }
                    // Distance is compared squared and in 2D, ignoring z. With maxDistDetection
                    // 20, a player 25 units away gives 625 > 400 and is dropped.
                    bool tooFar = target && ((Vector2)(target.position - base.transform.position)).sqrMagnitude > this.allFollowData.CurrentData.maxDistDetection * this.allFollowData.CurrentData.maxDistDetection;
                    if (tooFar)
                    {
                        target = null;
                    }
                }
            }
            bool hasTarget = target != null;
            if (hasTarget)
            {
                // Object keeps the live Transform, and Position freezes the target's current
                // point. ControllerMovement stores the target's movement component so that
                // GetTargetPosition can aim at its top, bottom or center.
                FollowTargetMovementData.TargetLockType targetLockType = this.allFollowData.CurrentData.targetLockType;
                if (targetLockType != FollowTargetMovementData.TargetLockType.Object)
                {
                    if (targetLockType != FollowTargetMovementData.TargetLockType.Position)
                    {
                        if (targetLockType == FollowTargetMovementData.TargetLockType.ControllerMovement)
                        {
                            // Prefers the controller's registered behavior; without a controller,
                            // as on the SpecialObject path, it searches the target's root
                            // hierarchy.
                            bool hasController = this.targetController;
                            if (hasController)
                            {
                                this.targetController.TryGetSpecificBehavior<ControllerMovement>(ref this.targetControllerMovement);
                            }
                            else
                            {
                                this.targetControllerMovement = target.root.GetComponentInChildren<ControllerMovement>();
                            }
                        }
                    }
                    else
                    {
                        this.targetPosition = target.position;
                    }
                }
                else
                {
                    this.targetTransform = target;
                }
                // Death is watched only when a controller is known, which only the Auto and Player
                // paths provide here.
                bool watchDeath = this.allFollowData.CurrentData.checkIfControllerIsDead && this.targetController != null;
                if (watchDeath)
                {
                    this.targetController.TryGetSpecificBehavior<ClassicHealthManager>(ref this.targetHealthManager);
                }
                this.noTarget = false;
            }
            else
            {
                this.noTarget = true;
                bool shouldRepeat = repeatAfter;
                if (shouldRepeat)
                {
                    base.StartCoroutine(this.RefreshSelectTarget());
                }
            }
        }
    }

    /// <summary>
    /// Retries every 0.25 seconds while noTarget holds. It passes false, so it never starts a
    /// second coroutine, and it also ends once SetTarget clears noTarget.
    /// </summary>
    private IEnumerator RefreshSelectTarget()
    {
        while (this.noTarget)
        {
            yield return this.waitRefreshTarget;
            this.SelectTarget(false);
        }
        yield break;
    }

    /// <summary>
    /// GetTargetPosition reads the transform under Object lock and the fetched movement under
    /// ControllerMovement lock, while Position lock keeps its earlier point. The health manager is
    /// fetched directly, so death checking works without targetController.
    /// </summary>
    public void SetTarget(Transform newTarget, MagicCustomController newTargetController)
    {
        this.targetControllerMovement = null;
        this.targetHealthManager = null;
        newTargetController?.TryGetSpecificBehavior<ControllerMovement>(ref this.targetControllerMovement);
        newTargetController?.TryGetSpecificBehavior<ClassicHealthManager>(ref this.targetHealthManager);
        this.targetTransform = newTarget;
        this.noTarget = false;
    }

    /// <summary>
    /// Used only under Position lock.
    /// </summary>
    public void SetTarget(Vector3 newTarget)
    {
        this.targetPosition = newTarget;
        this.noTarget = false;
    }

    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();
        // Selection is retried on every physics step while there is no target, in addition to any
        // coroutine retries.
        bool needsTarget = this.noTarget;
        if (needsTarget)
        {
            this.SelectTarget(false);
        }
        // During the passive start the body is not steered; it only faces its velocity. For
        // example, velocity (0, 2) gives a z rotation of 90 degrees.
        bool isPassive = this.allFollowData.CurrentData.passiveDurationAtStart > this.timeSinceBegin;
        if (isPassive)
        {
            Vector2 velocity = this.rigidB2D.velocity;
            if (velocity != Vector2.zero)
            {
                base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
            }
        }
        else
        {
            this.ChangeRotation();
            // With moveWithNoTarget false, thrust stops while searching, but ChangeRotation has
            // already run.
            bool shouldMove = this.allFollowData.CurrentData.moveWithNoTarget || !this.noTarget;
            if (shouldMove)
            {
                // Speed is the base speed times speedOverTime sampled at timeSinceBegin /
                // maxDuration. With maxDuration 2, at one second the curve is read at 0.5; the
                // default flat curve keeps full speed.
                this.AddMovement(this.lastDir * (this.allData.CurrentData.speedXHandle.GetValue(this.controller) * this.allFollowData.CurrentData.speedOverTime.Evaluate(this.timeSinceBegin / this.allFollowData.CurrentData.maxDuration)));
            }
        }
        // A dead target is released, and the next step selects again.
        bool targetDead = this.allFollowData.CurrentData.checkIfControllerIsDead && this.targetHealthManager != null && this.targetHealthManager.IsDead;
        if (targetDead)
        {
            this.noTarget = true;
        }
        // Advanced in fixed steps, so passive time, homing activation and the curves all follow
        // physics time.
        this.timeSinceBegin += Time.fixedDeltaTime;
    }

    private void ChangeRotation()
    {
        // Steering starts after homingActivationTime, and only with a target unless
        // changeAngleWithoutTarget is set; a reflected body steers regardless. Otherwise lastDir
        // simply follows the current facing.
        bool shouldRotate= ((this.allFollowData.CurrentData.changeAngleWithoutTarget || !this.noTarget) 
                    && this.timeSinceBegin > this.allFollowData.CurrentData.homingActivationTime) || this.wasReflected;
        if (shouldRotate)
        {
            // After a deflection the goal is the stored reversed heading, not a target point.
            Vector3 direction = this.wasReflected
                ? ((Vector3)this.reflectedDirection)
                : (this.GetTargetPosition() - base.transform.position);
            float turnSign = 1f;
            float angle;
            // Without a target the body wanders: the turn uses angleBeginRandom as its angle, and
            // the side is redrawn on every call.
            if (this.noTarget && !this.wasReflected)
            {
                direction = Vector3.zero;
                turnSign = (UnityEngine.Random.value > 0.5f) ? 1f : -1f;
                angle = this.allFollowData.CurrentData.angleBeginRandom;
            }
            else
            {
                float clockWiseAngleBetween = MagicGeometry.GetClockWiseAngleBetween(base.transform.right, direction.normalized);
                float counterClockWiseAngleBetween = MagicGeometry.GetCounterClockWiseAngleBetween(base.transform.right, direction.normalized);
                // The smaller of the two turns is taken; turnSign is 1 for the clockwise result
                // and -1 for the counterclockwise one.
                bool clockWiseIsShorter = Mathf.Abs(clockWiseAngleBetween) < Mathf.Abs(counterClockWiseAngleBetween);
                if (clockWiseIsShorter)
                {
                    turnSign = 1f;
                    angle = clockWiseAngleBetween;
                }
                else
                {
                    angle = counterClockWiseAngleBetween;
                    turnSign = -1f;
                }
            }
            // randomRatio goes from 0, when the remaining angle is at or above angleBeginRandom,
            // to 1 when the angle is 0. Example: angleBeginRandom 125 and angle 25 give (125 - 25)
            // / 125 = 0.8. In the wandering branch the angle equals angleBeginRandom, so the ratio
            // is 0; an angleBeginRandom of zero yields 0 and avoids a division by zero.
            float randomRatio = (this.allFollowData.CurrentData.angleBeginRandom != 0f) ? (Mathf.Clamp(this.allFollowData.CurrentData.angleBeginRandom - angle, 0f, this.allFollowData.CurrentData.angleBeginRandom) / this.allFollowData.CurrentData.angleBeginRandom) : 0f;
            // Perlin noise of roughly 0 to 1, read along time at this body's seed and scaled by
            // randomAngleRange. With a range of 15 and a ratio of 0.8, the extra angle lies
            // between about 0 and 12 degrees.
            float randomAngle = Mathf.PerlinNoise(this.perlinNoiseSeed, Time.time / this.allFollowData.CurrentData.randomFrequencyRatio) * this.allFollowData.CurrentData.randomAngleRange * randomRatio;
            randomAngle *= this.allFollowData.CurrentData.ramdomRatioOverTime.Evaluate(this.timeSinceBegin / this.allFollowData.CurrentData.maxDuration);
            // minAngle sets a floor on the requested turn: by default a remaining 3 degrees counts
            // as 10, then the noise is added and the sign applied.
            float angleDelta = (Mathf.Max(this.allFollowData.CurrentData.minAngle, angle) + randomAngle) * turnSign;
            // The Slerp fraction is Time.deltaTime * slerpSpeed, clamped by Slerp to 1. With
            // slerpMagnitude 1 and a 0.02 s step, each call covers 2% of angleDelta.
            float slerpSpeed = this.allFollowData.CurrentData.slerpMagnitudeRatioOverTime.Evaluate(this.timeSinceBegin / this.allFollowData.CurrentData.maxDuration) * this.allFollowData.CurrentData.slerpMagnitude;
            Quaternion rotation = Quaternion.Slerp(this.GetRotation(), Quaternion.Euler(0.0f, 0.0f, this.GetRotation().eulerAngles.z + angleDelta), Time.deltaTime * slerpSpeed);
            this.SetRotation(rotation);
            // Travel direction follows the new facing, and OnFixedUpdate thrusts along it.
            this.lastDir = rotation * Vector2.right;
        }
        else
        {
            // Without steering, travel follows the facing the body already has, such as the one
            // set during the passive phase.
            this.lastDir = base.transform.right;
        }
    }

    /// <summary>
    /// Returns the aim point for the lock type. Under ControllerMovement it uses the chosen anchor,
    /// with Top passing true and Bottom false to the movement's helpers. When the needed reference
    /// is missing it falls back to Vector3.zero, so steering then aims at the world origin.
    /// </summary>
    private Vector3 GetTargetPosition()
    {
        FollowTargetMovementData.TargetLockType targetLockType = this.allFollowData.CurrentData.targetLockType;
        if (targetLockType != FollowTargetMovementData.TargetLockType.Object)
        {
            if (targetLockType != FollowTargetMovementData.TargetLockType.Position)
            {
                if (targetLockType == FollowTargetMovementData.TargetLockType.ControllerMovement)
                {
                    bool hasMovement = this.targetControllerMovement;
                    if (hasMovement)
                    {
                        FollowTargetMovementData.ControllerMovementType controllerMovementType = this.allFollowData.CurrentData.controllerMovementType;
                        if (controllerMovementType != FollowTargetMovementData.ControllerMovementType.Center)
                        {
                            if (controllerMovementType != FollowTargetMovementData.ControllerMovementType.Bottom)
                            {
                                if (controllerMovementType == FollowTargetMovementData.ControllerMovementType.Top)
                                {
                                    return this.targetControllerMovement.GetControllerTop(true);
                                }
                            }
                            else
                            {
                                return this.targetControllerMovement.GetControllerBottom(false);
                            }
                        }
                        else
                        {
                            return this.targetControllerMovement.GetControllerCenter();
                        }
                    }
                }
            }
            else
            {
                return this.targetPosition;
            }
        }
        else
        {
            bool hasTransform = this.targetTransform;
            if (hasTransform)
            {
                return this.targetTransform.position;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Walks targetType in priority order. For the first type that yields a valid candidate, it
    /// returns the closest one within maxDistDetection that has no solid tile between this body and
    /// its aim point and, when checkIfControllerIsDead is set, is not dead. As a side effect it
    /// sets targetController.
    /// </summary>
    private Transform GetBestTarget()
    {
        MagicCustomController magicCustomController = null;
        Transform bestTarget = null;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < this.allFollowData.CurrentData.targetType.Length; i++)
        {
            CheapList<MagicCustomController> allControllerByType = SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByType(this.allFollowData.CurrentData.targetType[i]);
            float distance = 0f;
            bool hasControllers = allControllerByType != null;
            if (hasControllers)
            {
                int listIndex = 0;
                int itemIndex = 0;
                while (allControllerByType.GetNext(ref listIndex, ref itemIndex, ref magicCustomController))
                {
                    // Distance is measured to the controller's transform in 3D, while the
                    // line-of-sight test below uses the anchor point.
                    distance = Vector3.Distance(magicCustomController.Transform.position, base.transform.position);
                    bool isCloser = distance < bestDistance && distance < this.allFollowData.CurrentData.maxDistDetection;
                    if (isCloser)
                    {
                        Vector3 targetPoint = magicCustomController.Transform.position;
                        bool lockOnMovement = this.allFollowData.CurrentData.targetLockType == FollowTargetMovementData.TargetLockType.ControllerMovement;
                        if (lockOnMovement)
                        {
                            BaseControllerMovement baseControllerMovement = null;
                            magicCustomController.TryGetSpecificBehavior<BaseControllerMovement>(ref baseControllerMovement);
                            bool hasMovement = baseControllerMovement;
                            if (hasMovement)
                            {
                                FollowTargetMovementData.ControllerMovementType controllerMovementType = this.allFollowData.CurrentData.controllerMovementType;
                                if (controllerMovementType != FollowTargetMovementData.ControllerMovementType.Center)
                                {
                                    if (controllerMovementType != FollowTargetMovementData.ControllerMovementType.Bottom)
                                    {
                                        if (controllerMovementType == FollowTargetMovementData.ControllerMovementType.Top)
                                        {
                                            targetPoint = baseControllerMovement.GetControllerTop(true);
                                        }
                                    }
                                    else
                                    {
                                        targetPoint = baseControllerMovement.GetControllerBottom(false);
                                    }
                                }
                                else
                                {
                                    targetPoint = baseControllerMovement.GetControllerCenter();
                                }
                            }
                        }
                        bool blocked = this.pattern.HasTileTypesBetweenTwoPoint(base.transform.position, targetPoint, TileType.Solid);
                        if (!blocked)
                        {
                            ClassicHealthManager classicHealthManager = null;
                            // A controller without a health manager counts as alive.
                            bool isAlive = !this.allFollowData.CurrentData.checkIfControllerIsDead || (!magicCustomController.TryGetSpecificBehavior<ClassicHealthManager>(ref classicHealthManager) || !classicHealthManager.IsDead);
                            if (isAlive)
                            {
                                DamageReceiver damageReceiver = null;
                                // Aims at the DamageReceiver's transform when one exists,
                                // otherwise at the controller's own transform.
                                bool hasReceiver = magicCustomController.TryGetSpecificBehavior<DamageReceiver>(ref damageReceiver);
                                if (hasReceiver)
                                {
                                    bestTarget = damageReceiver.transform;
                                }
                                else
                                {
                                    bestTarget = magicCustomController.transform;
                                }
                                // Recorded so SelectTarget can fetch the movement and health
                                // components from it.
                                this.targetController = magicCustomController;
                                bestDistance = distance;
                            }
                        }
                    }
                }
                // Lower-priority types are searched only when every higher type gave nothing.
                bool found = bestTarget;
                if (found)
                {
                    break;
                }
            }
        }
        return bestTarget;
    }

    public void OnLateUpdate()
    {
        // Steering also runs here, so the facing updates once per rendered frame and once per
        // physics step, each scaled by that loop's Time.deltaTime.
        this.ChangeRotation();
    }

    /// <summary>
    /// Only the first deflection counts: it reverses lastDir, clears the target and turns the
    /// controller to the reversed heading at once. Example: lastDir (1, 0) becomes (-1, 0). Later
    /// calls run only the base behavior.
    /// </summary>
    public override void DeflectProjectile()
    {
        base.DeflectProjectile();
        bool alreadyReflected = this.wasReflected;
        if (!alreadyReflected)
        {
            this.wasReflected = true;
            this.reflectedDirection = -1f * this.lastDir;
            this.noTarget = true;
            this.lastDir = this.reflectedDirection;
            this.controller.Transform.rotation = Quaternion.Euler(0f, 0f, MagicGeometry.AngleFromVector2(this.reflectedDirection.normalized, true));
        }
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        base.SetThisFlags(flags);
        this.allFollowData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Finds the PatternDetector, which GetBestTarget uses for line-of-sight checks, among the
    /// controller's children when it was not assigned.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        bool missingPattern = this.pattern == null;
        if (missingPattern)
        {
            this.pattern = base.controller.transform.GetComponentInChildren<PatternDetector>();
        }
    }

    public FollowTargetMovementBehaviour.FollowTargetMovementFlagToData allFollowData = new FollowTargetMovementBehaviour.FollowTargetMovementFlagToData();

    public PatternDetector pattern;

    /// <summary>
    /// Aim point under Object lock.
    /// </summary>
    private Transform targetTransform;

    /// <summary>
    /// Aim point under Position lock, frozen at selection or set directly.
    /// </summary>
    private Vector3 targetPosition;

    /// <summary>
    /// Set by the Auto and Player paths; SetTarget leaves it untouched.
    /// </summary>
    private MagicCustomController targetController;

    private ControllerMovement targetControllerMovement;

    private ClassicHealthManager targetHealthManager;

    /// <summary>
    /// Seconds since enable, counted in fixed steps.
    /// </summary>
    private float timeSinceBegin;

    /// <summary>
    /// A single wait instance shared by every retry.
    /// </summary>
    private WaitForSeconds waitRefreshTarget = new WaitForSeconds(0.25f);

    /// <summary>
    /// True while searching, and also set after a deflection or when the target dies.
    /// </summary>
    private bool noTarget;

    /// <summary>
    /// Offsets the Perlin sampling so each enable gets its own wobble.
    /// </summary>
    private float perlinNoiseSeed;

    /// <summary>
    /// Unit heading used for thrust.
    /// </summary>
    private Vector2 lastDir;

    private bool wasReflected;

    /// <summary>
    /// Fixed heading after the first deflection.
    /// </summary>
    private Vector2 reflectedDirection = Vector2.zero;

    [Serializable]
    public class FollowTargetMovementCouple : FlagDataCouple<FollowTargetMovementData>
    {
    }

    [Serializable]
    public class FollowTargetMovementFlagToData : FlagToDataList<FollowTargetMovementData, FollowTargetMovementBehaviour.FollowTargetMovementCouple>
    {
    }
}

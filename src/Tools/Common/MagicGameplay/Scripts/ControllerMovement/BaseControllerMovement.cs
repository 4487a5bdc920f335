using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseControllerMovement : ControllerMovement, IOnFixedUpdate, IOnEnable, IFixedDelayable
{
    /// <summary>
    /// GetRotation and SetRotationDirectTransform use this transform, while SetRotation goes
    /// through the rigidbody.
    /// </summary>
    public Transform         rotationHandler;
    /// <summary>
    /// LinkAllDependencies fills this from the controller's children when it is left unassigned.
    /// Without it, NormalMovement falls back to Vector2.right.
    /// </summary>
    public UturnHandler      uturn;
    /// <summary>
    /// Scales every vector passed to AddMovement and AddInstantMovement, and is reset to 1 on
    /// enable.
    /// </summary>
    public virtual float     GlobalMoveMultiplier { get; set; } = 1;
    /// <summary>
    /// Requires physicColComps to hold at least one collider.
    /// </summary>
    public override Collider2D MainPhysicColComp  => physicColComps[0];

    public override Vector2 Velocity
    {
        get => rigidB2D.velocity;
        set => rigidB2D.velocity = value;
    }

    public virtual float DesiredSpeedX { get; set; }

    public bool CanMoveOverride { get; protected set; } = true;

    public class SpeedModifier
    {
        public float newVal;
    }

    /// <summary>
    /// Flat modifiers cap speed at their lowest value, and multiplier modifiers are all multiplied
    /// together. Both lists draw instances from the single availableSpeedMod pool.
    /// </summary>
    private List<SpeedModifier> currentSpeedMod           = new List<SpeedModifier>();
    private List<SpeedModifier> currentSpeedMultiplierMod = new List<SpeedModifier>();
    private ClassPool<SpeedModifier> availableSpeedMod = new ClassPool<SpeedModifier>(2, false);

    private MoveType currentMoveType;
    public override MoveType CurrentMoveType
    {
        get
        {
            return currentMoveType;
        }
        set
        {
            // Switching mode drops the pending vector, because AddMovement scales input by
            // CONST_MOVE_INSTANT only in AddRealMove mode.
            if (value != currentMoveType)
            {
                nextMovementToAdd = Vector2.zero;
            }

            currentMoveType = value;
        }
    }

    /// <summary>
    /// Receives the pending vector by reference after overrides are resolved, so subscribers can
    /// rewrite what is about to be applied.
    /// </summary>
    public delegate void          BeforeApplyCurrentFrameMoveAction(ref Vector2 toApply);
    public BeforeApplyCurrentFrameMoveAction ToDoBeforeApplyCurrentFrameMove { get; set; }

    protected UnityEngine.Vector2 nextMovementToAdd  = Vector2.zero;
    /// <summary>
    /// A non-zero value replaces the whole pending vector for one step. Zero means no override, so
    /// SetMovement(Vector2.zero) has no effect.
    /// </summary>
    protected UnityEngine.Vector2 overrideNextMove   = Vector2.zero;
    /// <summary>
    /// Per-axis overrides are armed by the matching bool properties, so zero is a valid value here.
    /// </summary>
    protected float               overrideNextHorizontalMove = 0;
    protected float               overrideNextVerticalMove   = 0;
    public    Vector2             NextMovementToAdd => nextMovementToAdd;

    /// <summary>
    /// Captured by RefreshPosScale on each OnUpdate and on enable.
    /// </summary>
    protected UnityEngine.Vector2 lastPos;
    protected UnityEngine.Vector2 lastScale;

    public Bumper CurrentActiveBumper                 { get; set; }
    public bool   IsUnderBumperInfluence              { get; set; }
    public bool   IsBumperIsCancelingJump             { get; set; }

    public System.Action OnModifiersChange { get; set; }
    protected bool OverrideNextHorizontalMove { get; set; }
    protected bool OverrideNextVerticalMove { get; set; }



    /// <summary>
    /// Scales forces in AddRealMove mode and MoveTowardsTarget steps when instantMove is set. For
    /// example, a speed of 8 becomes a step of 0.1 units.
    /// </summary>
    protected const float CONST_MOVE_INSTANT = 0.0125f;

    public void SetCanMoveOverride(bool canMove)
    {
        CanMoveOverride = canMove;
    }

    /// <summary>
    /// Returns the pooled instance so the caller can later remove exactly this modifier. Every add
    /// and remove raises OnModifiersChange.
    /// </summary>
    public SpeedModifier AddSpeedMod(float val)
    {
        var newMod = availableSpeedMod.GetNextAvailable();
        newMod.newVal = val;
        currentSpeedMod.Add(newMod);
        OnModifiersChange?.Invoke();
        return newMod;
    }

    public void RemoveSpeedMod(SpeedModifier toRemove)
    {
        availableSpeedMod.PutBackAvailable(toRemove);
        currentSpeedMod.Remove(toRemove);
        
        OnModifiersChange?.Invoke();
    }

    SpeedModifier GetSpeedModWithVal(float toRemoveVal)
    {
        for(int i = 0; i < currentSpeedMod.Count; ++i)
        {
            if(currentSpeedMod[i].newVal == toRemoveVal)
            {
                return currentSpeedMod[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Does nothing when no flat modifier has exactly this value. With duplicates, only the first
    /// match is removed.
    /// </summary>
    public void RemoveSpeedMod(float toRemoveVal)
    {
        var tryGettingSpeedMod = GetSpeedModWithVal(toRemoveVal);
        if(tryGettingSpeedMod == null)
        { 
            return;
        }
        availableSpeedMod.PutBackAvailable(tryGettingSpeedMod);
        currentSpeedMod.Remove(tryGettingSpeedMod);
        
        OnModifiersChange?.Invoke();
    }

    public SpeedModifier AddSpeedMultiplierMod(float val)
    {
        var newMod = availableSpeedMod.GetNextAvailable();
        newMod.newVal = val;
        currentSpeedMultiplierMod.Add(newMod);
        OnModifiersChange?.Invoke();
        return newMod;
    }

    public void RemoveSpeedMultiplierMod(SpeedModifier toRemove)
    {
        availableSpeedMod.PutBackAvailable(toRemove);
        currentSpeedMultiplierMod.Remove(toRemove);
        OnModifiersChange?.Invoke();
    }

    /// <summary>
    /// Uses the same exact-value lookup as the flat variant, applied to the multiplier list.
    /// </summary>
    public void RemoveSpeedMultiplierMod(float toRemoveVal)
    {
        var tryGettingSpeedMod = GetSpeedModMultWithVal(toRemoveVal);
        if(tryGettingSpeedMod == null)
        { 
            return;
        }
        availableSpeedMod.PutBackAvailable(tryGettingSpeedMod);
        currentSpeedMultiplierMod.Remove(tryGettingSpeedMod);
        
        OnModifiersChange?.Invoke();
    }

    SpeedModifier GetSpeedModMultWithVal(float toRemoveVal)
    {
        for(int i = 0; i < currentSpeedMultiplierMod.Count; ++i)
        {
            if(currentSpeedMultiplierMod[i].newVal == toRemoveVal)
            {
                return currentSpeedMultiplierMod[i];
            }
        }
        return null;
    }
    
    /// <summary>
    /// Moves at most one speed-step toward target. overrideSpeedX is used only when positive;
    /// otherwise the data's horizontal speed is used, and moveRatio scales either.
    /// </summary>
    public void MoveTowardsTarget(Vector2 target, float overrideSpeedX = -1f, float overrideSpeedY = -1f, float moveRatio = 1, bool instantMove = true, bool skipUpdate = false, bool useLastMove = true)
    {
        if(!CanMoveOverride)
        {
            return;
        }
        var speedToUse = (overrideSpeedX > 0 ? overrideSpeedX  : allData.CurrentData.speedXHandle.GetValue(controller)) * moveRatio;
        
        // With useLastMove, the start point is the position recorded at the last OnUpdate rather
        // than the live transform.
        Vector2 pos    = useLastMove ? GetLastPos() : (Vector2)GetTransformPosition();
                
        // For example, speed 8 with instantMove and a target 5 units away gives a step of 0.1
        // units.
        var         nextPos    = Vector2.MoveTowards(pos, target, speedToUse * (instantMove ? CONST_MOVE_INSTANT : 1f));
        Vector2     addedForce = Vector2.zero;

        // Keeps the added force no longer than the remaining distance to target.
        if((nextPos - pos).sqrMagnitude > (target - pos).sqrMagnitude)
        {
            addedForce += target - pos;
        }
        else
        {
            addedForce += nextPos - pos;
        }

        // Teleporting bypasses the fixed-step pipeline, so overrides, inertia and speed clamping
        // do not apply.
        if(skipUpdate)
        {
            TeleportTo(pos + addedForce);
            return;
        }
        
        nextMovementToAdd += addedForce;
    }

    /// <summary>
    /// Starts from the live transform. Without specialChecks the step may overshoot: pos (0,0),
    /// target (3,0) and speed 5 add (5,0), while with the checks they add (3,0).
    /// </summary>
    public void MoveTowardsTargetVelocity(Vector2 target, float distanceStartSlowing, float overrideSpeedX = -1f, float overrideSpeedY = -1f, float moveRatio = 1, bool specialChecks = true)
    {
        if(!CanMoveOverride)
        {
            return;
        }
        var speedToUse = (overrideSpeedX > 0 ? overrideSpeedX  : allData.CurrentData.speedXHandle.GetValue(controller)) * moveRatio;
        
        Vector2 pos    = (Vector2)GetTransformPosition();
        var dir = target - pos;
        
        var nextPos    = pos + dir.normalized * speedToUse;

        if(specialChecks)
        {
            if((dir.normalized * speedToUse).sqrMagnitude > dir.sqrMagnitude)
            {
                nextPos = target; 
            }

            // Inside distanceStartSlowing, the step comes from Vector2.MoveTowards, which stops at
            // the target.
            if(dir.sqrMagnitude < distanceStartSlowing * distanceStartSlowing)
            {
                nextPos = Vector2.MoveTowards(pos, target, speedToUse);
            }
        }

        var addedForce = nextPos - pos;
        nextMovementToAdd += addedForce;
    }

    /// <summary>
    /// Always adds a full-speed step along the direction, with no overshoot guard. When pos equals
    /// target, the normalized direction is zero and nothing is added.
    /// </summary>
    public void MoveTowardsTargetConstant(Vector2 target, float distanceStartSlowing, float overrideSpeedX = -1f, float overrideSpeedY = -1f, float moveRatio = 1)
    {
        if(!CanMoveOverride)
        {
            return;
        }
        var speedToUse = (overrideSpeedX > 0 ? overrideSpeedX  : allData.CurrentData.speedXHandle.GetValue(controller)) * moveRatio;
        
        Vector2 pos    = (Vector2)GetTransformPosition();
        var dir = target - pos;
        
        nextMovementToAdd += dir.normalized * speedToUse;
    }
    
    /// <summary>
    /// Treats speedToUse as an unclamped interpolation fraction rather than a distance. A value of
    /// 0.25 with a target 4 units away adds 1 unit, and values above 1 overshoot.
    /// </summary>
    public void LerpTowardsTargetVelocity(Vector2 target, float distanceStartSlowing, float overrideSpeedX = -1f, float overrideSpeedY = -1f, float moveRatio = 1)
    {
        if(!CanMoveOverride)
        {
            return;
        }
        var speedToUse = (overrideSpeedX > 0 ? overrideSpeedX  : allData.CurrentData.speedXHandle.GetValue(controller)) * moveRatio;
        
        Vector2 pos    = (Vector2)GetTransformPosition();
        _ = target - pos;
        
        Vector2 lerp    = Vector2.LerpUnclamped(pos, target, speedToUse);

        var addedForce = lerp - pos;
        nextMovementToAdd += addedForce;
    }

    /// <summary>
    /// Returns 0 while movement is blocked. Otherwise it takes the lowest of speedX and every flat
    /// modifier, then multiplies by each multiplier. For example, speedX 10 with flat modifiers 6
    /// and 4 and multipliers 0.5 and 2 gives 4, while a flat modifier of 12 leaves 10 unchanged.
    /// </summary>
    public float GetOverridedSpeed(float speedX)
    {
        if(!CanMoveOverride)
        {
            return 0;
        }

        float mult = 1;

        for(int i = 0; i < currentSpeedMultiplierMod.Count; ++i)
        {
            mult *= currentSpeedMultiplierMod[i].newVal;
        }

        if(currentSpeedMod.Count > 0)
        {
            float lowestFound = speedX;
            for(int i = 0; i < currentSpeedMod.Count; ++i)
            {
                if(currentSpeedMod[i].newVal < lowestFound)
                {
                    lowestFound = currentSpeedMod[i].newVal;
                }
            }
            return lowestFound * mult;
        }

        return speedX * mult;
    }

    public override void AddMovement(Vector2 force)
    {
        if(!CanMoveOverride)
        {
            return;
        }
        // In AddRealMove mode SetVelocityTo adds the vector directly to the position, so the force
        // is scaled down by CONST_MOVE_INSTANT first.
        nextMovementToAdd += GlobalMoveMultiplier * (CurrentMoveType == MoveType.AddRealMove ? CONST_MOVE_INSTANT * force : force);
    } 

    class MoveAndCurve
    {
        public Vector2 move;
        public AnimationCurve curve;
    }

    ClassPool<MoveAndCurve> moveAndCurvePool = new ClassPool<MoveAndCurve>(1, false);
    /// <summary>
    /// Hands a pooled MoveAndCurve, together with this instance and duration, to DelayableManager.
    /// PerformActionEveryFixedFrame expects that object as its param.
    /// </summary>
    public void DelayedMovement(Vector2 force, AnimationCurve curve, float duration)
    {
        var callable = moveAndCurvePool.GetNextAvailable();
        callable.curve = curve;
        callable.move = force;
        DelayableManager.AddDelayable(this, duration, callable);
    }

    public virtual void DeflectProjectile()
    {

    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {

    }

    public void PerformActionEveryFixedFrame(object param, float remainingTime, float totalTime)
    {
        MoveAndCurve castedParam = (MoveAndCurve)param;
        if (castedParam.curve != null)
        {
            // Samples the curve at the elapsed fraction, so remaining 0.3 of total 1 evaluates it
            // at 0.7. Without a curve, the full move is added on each call.
            AddMovement(castedParam.move * castedParam.curve.Evaluate(1 - (remainingTime / totalTime)));
            return;
        }

        AddMovement(castedParam.move);
    }

    /// <summary>
    /// Skips the CONST_MOVE_INSTANT scaling that AddMovement applies in AddRealMove mode.
    /// </summary>
    public override void AddInstantMovement(Vector2 force)
    {
        if(CanMoveOverride)
        {
            nextMovementToAdd += GlobalMoveMultiplier * force;
        }
    } 

    public override Vector2          GetFootPosition()              => (Vector2)controller.Transform.position;
    public override bool             GetIsGrounded()                => false;
    public override Vector3          GetPosition()                  => rigidB2D.position;
    public override Vector3          GetTransformPosition()                  => controller.Transform.position;
    public override Quaternion       GetRotation()                  => rotationHandler.rotation;
    public          Quaternion       GetLocalRotation()             => rotationHandler.localRotation;
    /// <summary>
    /// Uses Rigidbody2D.MovePosition and is gated by WillNeverMove. TeleportTo writes the transform
    /// directly and has no such gate.
    /// </summary>
    public override void             InstantMoveTo(Vector3 newPos)
    {
        if(!WillNeverMove)
        {
            rigidB2D.MovePosition(newPos);
        }
    }
    public override void             TeleportTo(Vector3    newPos)  => controller.Transform.position = newPos;
    /// <summary>
    /// A negative CanPerformNormalMovement blocks the move. The speed passes through the modifiers,
    /// and the direction follows the UturnHandler's front, or world right when none is linked.
    /// </summary>
    public override void             NormalMovement(float horizontal, float vertical = 0, float overrideSpeedX = -1, float overrideSpeedY = -1)
    {
        if(CanPerformNormalMovement < 0)
        {
            return;
        }
        var speedToUse = overrideSpeedX > 0 ? overrideSpeedX  : allData.CurrentData.speedXHandle.GetValue(controller);
        
        speedToUse = GetOverridedSpeed(speedToUse);
        
        AddMovement(horizontal * ((bool)uturn ? uturn.GetFrontDir() : Vector2.right) * speedToUse);
    }

    /// <summary>
    /// Only the z Euler angle of newRot reaches the rigidbody.
    /// </summary>
    public override void             SetRotation(Quaternion               newRot)  => rigidB2D.MoveRotation(newRot.eulerAngles.z);
    public          void             SetRotationDirectTransform(Quaternion               newRot)  => rotationHandler.localRotation = newRot;
    public          void             SetRotationDirectTransform(float               newRot)  => rotationHandler.localRotation = Quaternion.Euler(0, 0, newRot);
    public override void             SetRotation(float               newRot)  => rigidB2D.MoveRotation(newRot);
    public override void             Translate(Vector3               move)
    {
        if(!WillNeverMove)
        {
            controller.Transform.Translate(move);
        }
    }
    public override void             Translate(float         x, float y, float z)             {
        if(!WillNeverMove)
        {
            controller.Transform.Translate(x, y, z);
        }
    }
    public override bool             WalkOnRoof()                                    => false;
    public virtual  GroundControllerMovementData.WalkOn      WalkOnWhat()                                    => GroundControllerMovementData.WalkOn.Ground;
    public          void             SetSimulated(bool @set) => rigidB2D.simulated = set;
    public          void             SetToInterpolate(RigidbodyInterpolation2D type) => rigidB2D.interpolation = type;
    
    public          void             SetBodyType(RigidbodyType2D type) => rigidB2D.bodyType = type;

    public override void OnUpdate()
    {
        base.OnUpdate();
        RefreshPosScale();
    }

    /// <summary>
    /// Called every FixedUpdate frames. Only if MonoBehaviour is enabled.
    /// </summary>
    public virtual void OnFixedUpdate()
    {
        ApplyCurrentFrameMove();
    }

    /// <summary>
    /// Returns early for static bodies. Overrides and the pre-apply delegate are consumed before
    /// the zero check, so they are cleared even on a frame where nothing is applied.
    /// </summary>
    protected virtual void ApplyCurrentFrameMove()
    {
        if(rigidB2D.bodyType == RigidbodyType2D.Static)
        {
            return;
        }
        
        CheckOverrideMove();
        
        if(nextMovementToAdd == Vector2.zero && Velocity == Vector2.zero)
        {
            return;
        }
        // With inertia, velocity moves only part of the way toward the pending vector: inertia
        // 0.8, velocity (10,0) and nothing pending give (8,0).
        if(IntertiaActive)
        {
            SetVelocityTo(Vector2.Lerp(Velocity, nextMovementToAdd, (1- allData.CurrentData.inertia)));
        }
        else
        {
            SetVelocityTo(nextMovementToAdd);
        }
        nextMovementToAdd = Vector2.zero;

        ClampMaxSpeeds();
    }

    /// <summary>
    /// Applies the vector according to CurrentMoveType: as the new velocity, as a position offset
    /// through the rigidbody, as a mass-scaled force, or as a transform offset. Unlisted types set
    /// velocity.
    /// </summary>
    protected virtual void SetVelocityTo(Vector2 toSet)
    {
        if(WillNeverMove)
        {
            return;
        }
        switch (CurrentMoveType)
        {
            case MoveType.SetVelocity:
            default:
                Velocity = toSet;
                break;
            case MoveType.AddRealMove:
                InstantMoveTo(GetPosition() + (Vector3)toSet);
                break;
            case MoveType.AddForces:
                rigidB2D.AddForce(nextMovementToAdd * rigidB2D.mass);
            break;
            case MoveType.TransformMove:
                TeleportTo((Vector2)GetTransformPosition() + toSet);
            break;

        }
    }

    /// <summary>
    /// A full override wins over per-axis overrides. Per-axis overrides are applied and cleared
    /// only when no full override is pending, so otherwise they wait for a later step.
    /// </summary>
    protected void CheckOverrideMove()
    {
        if(overrideNextMove != Vector2.zero)
        {
            nextMovementToAdd = overrideNextMove;
            overrideNextMove  = Vector2.zero;
        }
        else
        {
            if(OverrideNextHorizontalMove)
            {
                nextMovementToAdd = new Vector2(overrideNextHorizontalMove, nextMovementToAdd.y);
                overrideNextHorizontalMove = 0;
                OverrideNextHorizontalMove = false;
            }
            if(OverrideNextVerticalMove)
            {
                nextMovementToAdd = new Vector2(nextMovementToAdd.x, overrideNextVerticalMove);
                overrideNextVerticalMove = 0;
                OverrideNextVerticalMove = false;
            }
        }

        ToDoBeforeApplyCurrentFrameMove?.Invoke(ref nextMovementToAdd);
    }

    public override void AddTorque(float force) => rigidB2D.AddTorque(force);

    public override void SetMovement(Vector2 force)
    {
        overrideNextMove = force;
    }

    public virtual void SetHorizontalMovement(float force)
    {
        OverrideNextHorizontalMove = true;
        overrideNextHorizontalMove = force;
    }

    public virtual void SetVerticalMovement(float force)
    {
        OverrideNextVerticalMove = true;
        overrideNextVerticalMove = force;
    }

    public virtual void ResetMovementVector()
    {
        nextMovementToAdd = Vector2.zero;
    }

    public override Vector2 GetAvrLastMove() => (Vector2)rigidB2D.position - lastPos;
    public          Vector2 GetLastTransformMove() => (Vector2)GetTransformPosition() - lastPos;

    public          Vector2 GetLastPos()   => lastPos;
    public          Vector2 GetLastScale() => lastScale;
    
    public          void RefreshPosScale()
    {
        lastPos   = (Vector2)controller.Transform.position;
        lastScale = (Vector2)controller.Transform.localScale;
    }

    void ClampMaxSpeeds()
    {
        // Clamps each axis separately, so maxSpeedX 5 and maxSpeedY 6 turn (8,-7) into (5,-6).
        Velocity = new Vector2(Mathf.Clamp(Velocity.x, -allData.CurrentData.maxSpeedX, allData.CurrentData.maxSpeedX), Mathf.Clamp(Velocity.y, -allData.CurrentData.maxSpeedY, allData.CurrentData.maxSpeedY));
    }

    /// <summary>
    /// Clears pending and full-override movement and restores GlobalMoveMultiplier and
    /// DesiredSpeedX to 1. It then passes a zero vector to SetVelocityTo.
    /// </summary>
    public override void OnEnableBehavior()
    {
        base.OnEnableBehavior();
        
        lastPos                    = controller.transform.position;
        RefreshPosScale();
        nextMovementToAdd          = Vector2.zero;
        overrideNextMove           = Vector2.zero;
        GlobalMoveMultiplier       = 1;
        DesiredSpeedX              = 1;
        SetVelocityTo(Vector2.zero);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if(!uturn)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
    }
}

/*
 * Drives a ground-based controller each fixed step: after the base step it can keep the controller
 * registered on the platform under it, tilt it toward the ground angle and update how long it has
 * moved in one direction. Input enters through NormalMovement, which applies the dead zone and
 * minimum input, builds a horizontal force that follows the slope through CheckForceX and
 * HandleSlopes, optionally adds a vertical part and passes it to AddMovement.
 * ApplyCurrentFrameMove blends nextMovementToAdd into the velocity using ground or air inertia and
 * a time-based curve, then clears it. HandleSlopes also records LastAverageAngle and
 * LastAvrgDistanceToGround, which AlignToGround and GetLastGroundDistanceToController read back.
 */
using Magic.Helpers;
using System.Linq;
using Magic;
using UnityEngine;



public class GroundControllerMovementClassic : GroundControllerMovement, IOnFixedUpdate
{

    public WallCheckController wallCheckController;
    public ControllerAnimation anim;
    public Magic.StateMachine.StateMachine stateMachine;
    public ClassicJumpHandler jump;
    public UserControllableSimple userContr;

    Vector2 groundMovement;
    Vector2 groundVelocity;
    /// <summary>
    /// Reads as zero whenever the ground check reports no platform mover, while the stored value is
    /// kept, so a stale platform movement is hidden once the controller is off a mover;
    /// GroundVelocity below behaves the same way.
    /// </summary>
    public Vector2 GroundMovement
	{
        get
		{
            if (!groundCheck.IsOnPlatformMover)
                return Vector2.zero;
            else
                return groundMovement;
        }
        set => groundMovement = value;
    }

    public Vector2 GroundVelocity
    {
        get
        {
            if (!groundCheck.IsOnPlatformMover)
                return Vector2.zero;
            else
                return groundVelocity;
        }
        set => groundVelocity = value;
    }

    float desiredSpeedX;
    public override float DesiredSpeedX
	{
        get => desiredSpeedX;
        // Every assignment is mirrored into the animator's desiredSpeedX parameter, so the
        // animation always sees the last value set.
        set
		{
            desiredSpeedX = value;
            anim.SetFloat(AnimToHashCode.desiredSpeedX, value);
        }
	}

    /// <summary>
    /// One-shot flag: the next NormalMovement call applies vertical movement even when useYMove is
    /// off, then clears it.
    /// </summary>
    public bool ForceUseYMoveNextFrame
	{
		get; set;
	}
    /// <summary>
    /// Caps the vertical input of the next NormalMovement that uses vertical movement, after which
    /// it goes back to 1.
    /// </summary>
    public float MaxYNextFrame { get; set; } = 1;
    public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();
        if (SingletonScriptableObject<GameplayHandler>.InstanceNoGet.handleMovingPlatforms)
            StickOnMovingPlatform();
        if (ShouldAlignToGround && SingletonScriptableObject<GameplayHandler>.InstanceNoGet.handleSlopes)
            AlignToGround();
        CheckTimeSinceMoving();
    }

    /// <summary>
    /// While grounded, the timer resets unless there is horizontal input with the same sign as the
    /// velocity; in the air it keeps counting. Mathf.Sign(0) is 1, so input 0.5 with velocity x of
    /// 0 still counts as the same direction, while input 0.5 with velocity -2 resets it.
    /// </summary>
    void CheckTimeSinceMoving()
	{
        float xInput = GetAvrLastMove().x;
        if(GetIsGrounded())
		{
            if (Mathf.Abs(xInput) > 0 && Mathf.Sign(xInput) == Mathf.Sign(Velocity.x))
            {

            }
            else
			{
                timeSinceMovingInThisDir = 0;
                return;
            }
		}
        timeSinceMovingInThisDir += Time.fixedDeltaTime;
    }

    float timeSinceMovingInThisDir;

    protected override void ApplyCurrentFrameMove()
	{
        CheckOverrideMove();
        if (IntertiaActive)
        {
            Vector2 computedVelocity = Vector2.zero;
            // On the ground both axes move toward the target by 1 - groundInertia of the gap each
            // step; an inertia of 0.8 closes 20% of it.
            if (GetIsGrounded())
                computedVelocity = Vector2.Lerp(Velocity, nextMovementToAdd, 1 - allGroundData.CurrentData.groundInertia);
            else
            {
                float lerpXCalc = 0;
                // && binds tighter than ||, so this reads as: speeding up, or reversing toward a
                // nonzero target. With velocity x 3 and target -2 the signs differ, so the "in"
                // inertia is used; with velocity 3 and target 1 the "out" inertia is used.
                if (Mathf.Abs(Velocity.x) < Mathf.Abs(nextMovementToAdd.x) || Mathf.Sign(Velocity.x) != Mathf.Sign(nextMovementToAdd.x) && nextMovementToAdd.x != 0)//in
                    lerpXCalc = 1 - allGroundData.CurrentData.airInertiaXIn;
                else//out
                    lerpXCalc = 1 - allGroundData.CurrentData.airInertiaXOut;
                // -1 marks "no override"; a set value replaces the air inertia for one step only
                // and is reset here.
                if(overrideNextAirInertia != -1)
				{
                    lerpXCalc = 1 - overrideNextAirInertia;
                    overrideNextAirInertia = -1;
				}
                float lerp = Mathf.Lerp(Velocity.x, nextMovementToAdd.x, lerpXCalc);
                // In the air only x is blended; y is taken straight from the queued movement.
                computedVelocity = new Vector2(lerp, nextMovementToAdd.y);
            }
            // Scales x by the curve at timeSinceMovingInThisDir / timeToFullSpeedX; after 0.15 s
            // with 0.3 s to full speed the curve is read at 0.5.
            if (allGroundData.CurrentData.timeToFullSpeedX > 0 && allGroundData.CurrentData.moveDependingOnTime != null)
                computedVelocity.x *= allGroundData.CurrentData.moveDependingOnTime.Evaluate(timeSinceMovingInThisDir / allGroundData.CurrentData.timeToFullSpeedX);
            SetVelocityTo(computedVelocity);
        }
        else
            SetVelocityTo(nextMovementToAdd);
        // Cleared so each step starts from an empty queued movement.
        nextMovementToAdd = Vector2.zero;
    }

    private const float MAX_DIST_TO_GROUND = 10f;
    private GameObject lastGround;
    private GroundCheck.ColliderInfo lastColliderOnGround;

    public override float GetLastGroundDistanceToController() => LastAvrgDistanceToGround;
    /// <summary>
    /// Uses the circle's radius when the main collider is a circle, otherwise half the width of its
    /// bounds.
    /// </summary>
    public override float GetMainPhysicColRadius() => MainPhysicColComp is CircleCollider2D circle ? circle.GetRadius() : MainPhysicColComp.bounds.extents.x;

    public override void SetGroundMovementAndVelocity(Vector2 mov, Vector2 vel)
    {
        GroundMovement = mov;
        GroundVelocity = vel;
    }

    public override bool GetIsGrounded() => groundCheck.IsGrounded;

	/// <summary>
	/// Fills only unset references, searching from the root object, except userContr, which is
	/// searched under the controller's own transform.
	/// </summary>
	protected override void LinkAllDependencies()
	{
        base.LinkAllDependencies();
        if (wallCheckController == null) wallCheckController = controller.transform.root.GetComponentInChildren<WallCheckController>();
        if (stateMachine == null) stateMachine = controller.transform.root.GetComponentInChildren<Magic.StateMachine.StateMachine>();
        if (jump == null) jump = controller.transform.root.GetComponentInChildren<ClassicJumpHandler>();
        if (anim == null) anim = controller.transform.root.GetComponentInChildren<ControllerAnimation>();
        if (userContr == null) userContr = controller.transform.GetComponentInChildren<UserControllableSimple>();
    }

    /// <summary>
    /// When grounded on a best collider whose register lists this controller in none of its
    /// applySimilarForces groups, it sends the ground event if that ground object changed and calls
    /// AddOnPlatform. When not grounded it sends the event and forgets the last ground.
    /// </summary>
    public override void StickOnMovingPlatform()
    {
        GroundCheck.ColliderInfo col = null;
		bool grounded = false;
        if (GetIsGrounded() && groundCheck != null && groundCheck.ColCount() > 0)
        {
            col = groundCheck.GetBestCol(false);
			grounded = col != null;
        }
        if (grounded)
        {
            GameObject groundCollider = col.col.gameObject;
            RegisterControllers reg = col.register;
            bool registed = false;
            if (reg)
            {
                for (int i = 0; i < reg.applySimilarForces.Length; i++)
                {
                    if (reg.applySimilarForces[i].Contains(this))
                    {
                        registed = true;
                        break;
                    }
                }
            }
            if (reg == null || !registed)
            {
                if (groundCollider != lastGround)
                {
                    EventManager.SendMessage(this, GameEventList.ground, false);
                }
                if (reg != null)
                    reg.AddOnPlatform(this);
            }
            lastGround = groundCollider;
        }
        else
        {
            if (lastGround)
            {
                // While the GrabCorner state is active, lastGround stays set, so the event and
                // reset wait for a later step.
                if (!stateMachine || !stateMachine.IsStateActive("GrabCorner"))
                {
                    EventManager.SendMessage(this, GameEventList.ground, false);
                    lastGround = null;
                }
            }
        }
    }

    public virtual void AlignToGround(float alignToGroundRatio = 1)
    {
        float angleToAlignTo = LastAverageAngle;
        // Angles below 180 are tilts one way and are clamped to [-max/2, max]; others are mirrored
        // through 360. With a max of 45, 60 becomes 45, 350 stays 350 and 300 becomes 315.
        if (angleToAlignTo < 180)
            angleToAlignTo = Mathf.Clamp(LastAverageAngle, -groundCheck.allData.CurrentData.maxSlopeAngle * 0.5f, groundCheck.allData.CurrentData.maxSlopeAngle);
        else
            angleToAlignTo = 360 - Mathf.Clamp(360 - LastAverageAngle, -groundCheck.allData.CurrentData.maxSlopeAngle * 0.5f, groundCheck.allData.CurrentData.maxSlopeAngle);

        // Turns the ground angle into the frame of the surface being walked on.
        switch (WalkOnWhat())
        {
            case GroundControllerMovementData.WalkOn.Roof:
                angleToAlignTo += 180;
                    break;
            case GroundControllerMovementData.WalkOn.WallLeft:
                angleToAlignTo -= 90;
                break;
            case GroundControllerMovementData.WalkOn.WallRight:
                angleToAlignTo += 90;
                break;
            case GroundControllerMovementData.WalkOn.Ground:
                break;
            default:
                break;
        }

        if (GetIsGrounded())
        {
            // -1 is what HandleSlopes stores when there is no usable ground, so no alignment
            // happens then. The lerp factor is fixedDeltaTime times the speed, for example 0.02 *
            // 10 = 0.2 of the way per step.
            if (!float.IsNaN(LastAverageAngle) && LastAverageAngle != -1 && allGroundData.CurrentData.alignToGroundSpeed * alignToGroundRatio > 0)
            {
                SetRotation(Quaternion.Lerp(GetRotation(), Quaternion.Euler(0, 0, angleToAlignTo), Time.fixedDeltaTime * allGroundData.CurrentData.alignToGroundSpeed * alignToGroundRatio));
            }
        }
        else
        {
            if (allGroundData.CurrentData.alignToGroundSpeed * allGroundData.CurrentData.alignToIdentityRatio > 0)
            {
                // In the air the controller turns back to upright, or to upside down when custom
                // gravity is negative.
                Quaternion direction = gravity && gravity.CustomGravity < 0 ? Quaternion.Euler(0, 0, 180) : Quaternion.identity;
                SetRotation(Quaternion.Lerp(GetRotation(), direction, Time.fixedDeltaTime * allGroundData.CurrentData.alignToGroundSpeed * allGroundData.CurrentData.alignToIdentityRatio));
            }
        }
    }


    public override void FallFromOnWayPlatform()
    {
        if (groundCheck.IsOnOneWay)
        {
            GroundCheck.ColliderInfo worstCol = groundCheck.GetBestCol(true);
            if (worstCol != null && worstCol.col != null)
            {
                isFallingOneWay = true;
                // A collider tagged OneWay is ignored alone; any other collider ends with every
                // ground collider being ignored, each for fallDuration.
                if (worstCol.col.CompareTag("OneWay"))
                {
                    groundCheck.ExcludeList.Add(worstCol.col);
                    groundCheck.oneWayCol.ForceIgnore(worstCol.col, allGroundData.CurrentData.fallDuration);
                }
                else
                { //If is another type of col, it means that is above the circle so we ignore them all
                    foreach (GroundCheck.ColliderInfo col in groundCheck.GetAllColliders())
                    {
                        groundCheck.ExcludeList.Add(col.col);
                        groundCheck.oneWayCol.ForceIgnore(col.col, allGroundData.CurrentData.fallDuration);
                    }
                }
                anim.SetBool(AnimToHashCode.isGrounded, false);
                // Grounded state is sent again and isFallingOneWay cleared one fixed frame later.
                MagicUtility.RunAfterOneFixedFrame(() =>
                {
                    groundCheck.SendIsGrounded();
                    isFallingOneWay = false;
                });

                // The configured animation starts only if base layer 0 is not already in the
                // Falling state.
                if (!anim.Animator.GetCurrentAnimatorStateInfo(0).IsName("Falling"))
                    anim.PlayAnim(allGroundData.CurrentData.nameAnim, 0);
            }
        }
    }

    public override void AddMovement(Vector2 force) => base.AddMovement(force);
    public override void NormalMovement(float horizontal, float vertical, float overrideSpeedX = -1, float overrideSpeedY = -1)
    {
        // A negative CanPerformNormalMovement blocks all input movement.
        if (CanPerformNormalMovement < 0) return;
        // With no horizontal speed it only zeroes desiredSpeedX on the uturn animator and adds no
        // force, including vertical.
        if (allData.CurrentData.speedXHandle.GetValue(controller) <= 0)
        {
            uturn.animationContr.SetFloat(AnimToHashCode.desiredSpeedX, 0);
            return;
        }
        if (userContr)
        {
            float absValue = Mathf.Abs(horizontal);

            // With a dead zone of 0.2 and a minimum of 0.4, input 0.1 becomes 0, 0.3 becomes 0.4
            // and -0.3 becomes -0.4.
            if (absValue < userContr.allData.CurrentData.deadZoneHorizontal)
                horizontal = 0;
            absValue = Mathf.Abs(horizontal);
            if(absValue > 0.01f && absValue < userContr.allData.CurrentData.minimumHorizontal)
                horizontal = Mathf.Sign(horizontal) * userContr.allData.CurrentData.minimumHorizontal;
        }

        Vector2 force = CheckForceX(horizontal, overrideSpeedX);

        DesiredSpeedX = Mathf.Abs(horizontal);

        anim.SetFloat(AnimToHashCode.horizontal, DesiredSpeedX);
        anim.SetFloat(AnimToHashCode.vertical, Mathf.Abs(vertical));
        if (allGroundData.CurrentData.useYMove || ForceUseYMoveNextFrame)
        {
            // Min caps only upward input; negative vertical input passes unchanged.
            float verticalToUse = Mathf.Min(vertical, MaxYNextFrame);
            float speedYToUse = overrideSpeedY > 0 ? overrideSpeedY : allData.CurrentData.speedYHandle.GetValue(controller);
            speedYToUse = GetOverridedSpeed(speedYToUse);
            force.y = verticalToUse * speedYToUse;
            ForceUseYMoveNextFrame = false;
            MaxYNextFrame = 1;
        }
        AddMovement(force);
    }

    public Vector2 CheckForceX(float horizontal, float overrideSpeedX = -1)
    {
        Vector2 ret = Vector2.zero;
        Vector2 directionForce = Vector2.right;

        HandleSlopes(ref directionForce, horizontal);

        // Force is added only while the rigidbody's horizontal speed is below maxSpeedX, so the
        // cap stops acceleration without braking.
        if (horizontal != 0 && Mathf.Abs(rigidB2D.velocity.x) < Mathf.Abs(allData.CurrentData.maxSpeedX))
        {
            float force;
            force = overrideSpeedX > 0 ? overrideSpeedX : allData.CurrentData.speedXHandle.GetValue(controller);
            force = GetOverridedSpeed(force);

            ret = directionForce * Mathf.Abs(horizontal) * force;
            // The slope tangent can point against the input, so x is flipped to match the input's
            // sign.
            if (Mathf.Sign(ret.x) != Mathf.Sign(horizontal))
                ret.x *= -1;
            if (WalkOnRoof())
                ret.x *= -1;
            // In the air the slope's vertical part is dropped.
            if (!GetIsGrounded())
                ret.y = 0;
        }

        // Against a wall in the facing direction, outside Dash, the force is cut to 10% with no
        // vertical part.
        if (wallCheckController.HasWallFront && Mathf.Sign(horizontal) == uturn.GetSpriteDirection()
            && !stateMachine.IsStateActive("Dash"))
        {
            ret *= 0.1f;
            ret.y = 0;
        }

        return ret;
    }

    public void HandleSlopes(ref Vector2 directionForce, float horizontal)
    {
        // With slopes disabled the direction is plain left or right from the input sign.
        if (!SingletonScriptableObject<GameplayHandler>.InstanceNoGet.handleSlopes) {
            directionForce = Vector2.right * GetDirection(horizontal);
            return;
		}
        Vector2 ret = new Vector2();

        bool goToZero = true;
        float dir = 0;
        float angle = 0;
        Vector2 normal = Vector2.up;

        bool foundCollider = false;
        bool parentGrounded = GetIsGrounded();
        // On one-way ground the highest qualifying contact is used instead of the best collider.
        if (parentGrounded && groundCheck.ColCount() > 0)
        {
            if (!groundCheck.IsOnOneWay)
            {
                lastColliderOnGround = groundCheck.GetBestCol(false);
                foundCollider = lastColliderOnGround != null;
            }
            else
            {
                foundCollider = GetOneWayColliderHit(GetPosition(), MAX_DIST_TO_GROUND);
            }
            
        }

        if (foundCollider)
        {
            normal = lastColliderOnGround.normal;
            angle = -lastColliderOnGround.angle;
            if (Mathf.Abs(angle) < groundCheck.allData.CurrentData.maxSlopeAngle)
            {
                goToZero = false;
                // Cross(normal, forward) gives the surface tangent; a flat normal (0, 1) yields
                // (1, 0), pointing right.
                ret = Vector3.Cross(normal, Vector3.forward) * (1 + (angle / groundCheck.allData.CurrentData.maxSlopeAngle));
                ret *= GetDirection(horizontal);
            }
            else if(normal != Vector2.zero)
			{
                // Too steep: dir records the side the slope faces, the opposite of the normal's x
                // sign.
                dir = -Mathf.Sign(normal.x);
            }
        }
        float angleToAssign = 0;
        if (!goToZero && Mathf.Abs(angle) <= groundCheck.allData.CurrentData.maxSlopeAngle)
            angleToAssign = angle;

        // -1 and a distance of MAX_DIST_TO_GROUND signal that there is no usable ground to
        // AlignToGround and to GetLastGroundDistanceToController.
        LastAverageAngle = goToZero ? -1 : angleToAssign;
        float dist = goToZero == true || lastColliderOnGround == null ? MAX_DIST_TO_GROUND : lastColliderOnGround.distanceToController;
        LastAvrgDistanceToGround = dist;
        if (parentGrounded)
        {
            if(dir == 1)
			{
                if (ret.x > 0)
				{
                    ret = Vector2.zero;
                    directionForce = Vector2.zero;
				}
			}
            else if(dir == -1)
			{
                if (ret.x < 0)
                {
                    ret = Vector2.zero;
                    directionForce = Vector2.zero;
                }
            }
        }
        // A zero tangent leaves directionForce as passed in, which from CheckForceX is
        // Vector2.right, and CheckForceX then sets its sign from the input.
        if (ret != Vector2.zero)
            directionForce = ret.normalized;
    }

    /// <summary>
    /// Zero input counts as facing right.
    /// </summary>
    public float GetDirection(float horizontal)
	{
        float dir = 1;
        if (horizontal != 0)
        {
            dir = Mathf.Sign(horizontal);
        }
        return dir;
    }

    public override bool WalkOnRoof() => allGroundData.CurrentData.walkOn == GroundControllerMovementData.WalkOn.Roof;

	public bool WalkOnWall() => allGroundData.CurrentData.walkOn == GroundControllerMovementData.WalkOn.WallLeft || allGroundData.CurrentData.walkOn == GroundControllerMovementData.WalkOn.WallRight;
    public override GroundControllerMovementData.WalkOn WalkOnWhat() => allGroundData.CurrentData.walkOn;

    /// <summary>
    /// Picks the highest contact point among colliders that are under the controller or are not
    /// using one-way, storing it in lastColliderOnGround as a side effect.
    /// </summary>
    private bool GetOneWayColliderHit(Vector3 position, float raycastDistance)
    {
		bool ret = false;
        float higherPos = float.MinValue;
        foreach (GroundCheck.ColliderInfo colInfo in groundCheck.GetAllColliders())
        {
            if (OneWayColliderHandler.AllCollidersAboveIt(this, colInfo.col, colInfo.colDist.pointB, colInfo.effector != null ? colInfo.effector.rotationalOffset : 0)
                || colInfo.effector == null || (colInfo.effector != null && !colInfo.effector.useOneWay))//Special case for one way platforms where we should use there middle point
            {
                if (colInfo.colDist.pointB.y > higherPos)
                {
                    higherPos = colInfo.colDist.pointB.y;
                    lastColliderOnGround = colInfo;
                    ret = true;
                }
            }
        }
        return ret;
    }
}

/*
 * Knocks a character back along a direction for a set time and keeps pushing it each physics step
 * until that time runs out. Eject stores the push and a priority. DirectEjection first derives the
 * direction, force and randomness from attack data and a reference controller. OnFixedUpdate then
 * applies the force, scaled by an optional curve, through the movement component. Collisions
 * reported by the main collider's trigger listener reflect the push off surfaces and can zero
 * velocity on first contact, while per-flag settings in allData scale forces and decide whether
 * ejection happens at all.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Magic;
using Magic.Core;
using Sirenix.OdinInspector;
using CYVATRA;
using Magic.Helpers;
using I2.Loc;
using Magic.StateMachine;

public class EjectionManager : MagicBehavior, IOnFixedUpdate, IOnEnable, IOnDisable, IFlagable
{
    /// <summary>
    /// True from an accepted Eject until the duration elapses or the behaviour is disabled; while
    /// true, lower-priority ejections are refused.
    /// </summary>
    public bool IsEjected{ get; private set; }

    /// <summary>
    /// Invoked on each accepted Eject call, after the new values are stored.
    /// </summary>
    public System.Action OnEjection { get; set; }

    public ControllerMovement move;
    public GenericGravityHandler gravity;
    public StateMachine stateMachine;
    public PatternDetector patternDetector;
    public TriggerListener mainPhysColEvents;
    public ControllerAnimation anim;


   private Vector2 dir;
   /// <summary>
   /// Current push strength; it carries over between overlapping ejections and returns to zero only
   /// in StopEject.
   /// </summary>
   private float force;
   private float totalDuration;
   private float currentDuration;
   private AnimationCurve forceCurve;
   private float lastHitWall;
   private Collider2D lastHitObj;
   private Vector2 lastNormal;
   /// <summary>
   /// isGoingUp, needFreeze and the freeze timers implement an optional hold at the top of the arc:
   /// once the character has risen and then stops rising, it is held still for freezeAtEndDuration.
   /// </summary>
   private bool isGoingUp;
   private bool needFreeze;
   private float freezeAtEndDuration;
   private float currentFreezeDuration;
   /// <summary>
   /// Side of the caster the character started on, compared each step while CanCrossCaster is
   /// false.
   /// </summary>
   private bool StartAtRightOfCaster { get; set; } = true;
   private MagicCustomController Caster { get; set; } = null;
   /// <summary>
   /// Set by the first collision after an ejection, so the stop-on-ground reset runs once per
   /// ejection.
   /// </summary>
   private bool touchGroundSinceEjection = false;
   private bool CanCrossCaster { get; set; } = true;
   public EjectionManagerFlagToData allData = new EjectionManagerFlagToData();
   public bool playAnimWhenEjected = true;

    /// <summary>
    /// -1 when idle, so any priority of zero or more is accepted.
    /// </summary>
    private  int lastPriority = -1;

    [System.Serializable]
    public class EjectionManagerCouple : FlagDataCouple<EjectionManagerData> { }

    [System.Serializable]
    public class EjectionManagerFlagToData : FlagToDataList<EjectionManagerData, EjectionManagerCouple> { }

    /// <summary>
    /// Fills any reference left unset from the controller's children; the trigger listener is taken
    /// from the movement's main physics collider, and only when that movement has physics
    /// colliders.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (this.move == null)
        {
            this.move = base.controller.GetComponentInChildren<ControllerMovement>();
        }
        if (this.gravity == null)
        {
            this.gravity = base.controller.GetComponentInChildren<GenericGravityHandler>();
        }
        if (this.anim == null)
        {
            this.anim = base.controller.GetComponentInChildren<ControllerAnimation>();
        }
        if (this.stateMachine == null)
        {
            this.stateMachine = base.controller.GetComponentInChildren<StateMachine>();
        }
        if (this.patternDetector == null)
        {
            this.patternDetector = base.controller.GetComponentInChildren<PatternDetector>();
        }
        if (this.mainPhysColEvents == null && this.move && this.move.physicColComps.Length != 0 && this.move.MainPhysicColComp)
        {
            this.mainPhysColEvents = this.move.MainPhysicColComp.GetComponent<TriggerListener>();
        }
    }

    /// <summary>
    /// Nothing plays when the name is empty or no animation component is linked. Otherwise it sets
    /// the Ejected bool if configured, plays the given animation on layer 0 when
    /// playAnimWhenEjected is set, and plays a separate layer 1 animation when the data names one.
    /// </summary>
    public void SetEjectionAnimation(string animation)
    {
        if (!string.IsNullOrEmpty(animation) && this.anim != null)
        {
            if (this.allData.CurrentData.useBoolForTransition)
            {
                this.anim.SetBool(Animator.StringToHash("Ejected"), true);                
            }
            if (playAnimWhenEjected)
            {
                this.anim.PlayAnim(animation, 0);
            }
            if(allData.CurrentData.animToPlayOnEjectionLayer1 != "")
            {
                this.anim.PlayAnim(allData.CurrentData.animToPlayOnEjectionLayer1, 1);
            }
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        this.allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Equal or higher priority replaces a running ejection and lower priority is dropped; a fresh
    /// ejection after StopEject always passes because lastPriority is back to -1.
    /// </summary>
    public void Eject(Vector2 dir, float force, float duration, AnimationCurve forceCurve, float freezeDuration, int priority, bool canChangeState = false, bool takeForceRatio = true)
    {
        if (this.IsEjected && priority < this.lastPriority)
        {
            return;
        }
        if (!this.allData.CurrentData.canBeEjected)
        {
            return;
        }
        // Half of any force still active is added to the new one, so overlapping hits stack: with
        // 10 remaining and a new 20 at ratio 1 the result is 25, while after a stop force is 0 and
        // the new value is used alone.
        this.force = this.force * 0.5f + force * (takeForceRatio ? this.allData.CurrentData.ratioBaseForce : 1);
        // Direction components are scaled separately, e.g. dir (1,1) with ratios 0.5 and 2 gives
        // (0.5,2), so the direction's length also scales the push.
        this.dir = dir * new Vector2(takeForceRatio ? this.allData.CurrentData.ratioHorizontalDir : 1, takeForceRatio ? this.allData.CurrentData.ratioVerticalDir : 1);
        this.totalDuration = duration;
        this.currentDuration = 0f;
        this.forceCurve = forceCurve;
        this.lastPriority = priority;
        this.freezeAtEndDuration = freezeDuration;
        this.currentFreezeDuration = 0f;
        // Clearing the freeze and ground flags makes each ejection start its arc and ground checks
        // from scratch.
        this.isGoingUp = false;
        this.needFreeze = false;
        this.touchGroundSinceEjection = false;
        this.IsEjected = true;
        if (this.OnEjection != null)
        {
            this.OnEjection();
        }
        // The state switch happens only when requested and only when the state machine has an
        // Ejected state.
        if (canChangeState && this.stateMachine && this.stateMachine.GetState("Ejected") != null)
        {
            this.stateMachine.TransitionTo("Ejected", null, false);
        }
    }

    public void OnFixedUpdate()
    {
        if (IsEjected)
        {
            // Rising is sampled only after the first step and only when a freeze is wanted; once
            // rising, a non-positive vertical velocity marks the apex.
            if(this.freezeAtEndDuration != 0f && !this.isGoingUp && this.currentDuration != 0f)
            {
                this.isGoingUp = this.move.Velocity.y > 0f;
            }
            else if (this.isGoingUp && this.move.Velocity.y <= 0f)
            {
                this.needFreeze = true;
            }
            // While frozen, gravity is suspended and velocity zeroed each step, and the ejection
            // timer does not advance. StopFreeze sets freezeAtEndDuration to 0, so the apex check
            // no longer fires and the remaining push resumes.
            if (this.needFreeze)
            {
                this.currentFreezeDuration += Time.fixedDeltaTime;
                if (this.currentFreezeDuration >= this.freezeAtEndDuration)
                {
                    this.StopFreeze();
                    return;
                }
                if (this.gravity)
                {
                    this.gravity.DisableGravityNextFrame = true;
                }
                this.move.Velocity = Vector2.zero;
                return;
            }
            else
            {
                // The push for this step is direction times force times the curve sampled at
                // elapsed/total time, e.g. dir (1,0), force 10 and a curve value of 0.4 at half
                // time give (4,0).
                Vector2 movement = this.dir * this.force * ((this.forceCurve != null) ? this.forceCurve.Evaluate(this.currentDuration / this.totalDuration) : 1f);
                CorrectMovementToAdd(ref movement);
                this.move.AddMovement(movement);
                this.currentDuration += Time.fixedDeltaTime;
                if (this.currentDuration >= this.totalDuration)
                {
                    this.StopEject();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// When the caster may not be crossed, once the character ends up on the other side of the
    /// caster from where it started, both this step's push and the current velocity are zeroed.
    /// </summary>
    private void CorrectMovementToAdd(ref Vector2 movementToAdd)
    {
        if(!CanCrossCaster && Caster != null)
        {
            if(StartAtRightOfCaster && !IsAtRightOfCaster() || (!StartAtRightOfCaster && IsAtRightOfCaster()))
            {
                movementToAdd = Vector2.zero;
                ResetVelocity();
            }
        }
    }

    /// <summary>
    /// Resets force and priority so the next Eject starts clean; freeze flags are left for Eject to
    /// reset.
    /// </summary>
    private void StopEject()
    {
        this.IsEjected = false;
        this.force = 0f;
        lastPriority = -1;
        if (this.allData.CurrentData.useBoolForTransition)
        {
            this.anim.SetBool(Animator.StringToHash("Ejected"), false);
        }
    }

    private void StopFreeze()
    {
        this.needFreeze = false;
        this.isGoingUp = false;
        this.freezeAtEndDuration = 0f;
    }

    /// <summary>
    /// Handles every collision reported by the main collider's listener, not only the ground.
    /// </summary>
    private void OnCollisionWithGround(Collision2D obj)
    {
        Vector2 normal = obj.GetContact(0).normal;
        // Bounces happen only early in the ejection, while elapsed/total time is below
        // maxHitDurationRatioCanBounce (0.75 by default).
        if (IsEjected && this.currentDuration / this.totalDuration < this.allData.CurrentData.maxHitDurationRatioCanBounce)
        {
            // A bounce needs the surface to face against the push (dot below 0) and one of three
            // things: the cooldown has elapsed, the collider is a different one, or the normal
            // differs from the last one (dot below 0.85). This keeps a single contact from
            // reflecting the push repeatedly.
            if ((Time.time - this.lastHitWall > this.allData.CurrentData.hitWallCD || obj.collider != this.lastHitObj || Vector2.Dot(normal, this.lastNormal) < 0.85f) && Vector2.Dot(normal, this.dir) < 0f)
            {
                // For dir (1,0) against a wall with normal (-1,0), dir becomes (-1,0) and the
                // timer restarts; with default ratios, a 1 s ejection of force 10 continues for
                // 0.75 s at force 7.5.
                this.currentDuration = 0f;
                this.totalDuration *= this.allData.CurrentData.ratioDurationAfterHitWall;
                this.force *= this.allData.CurrentData.ratioForceAfterHitWall;
                this.dir = Vector2.Reflect(this.dir, normal);
                Debug.DrawRay(obj.contacts[0].point, this.dir * 10f, Color.red, 2f);
                this.mainPhysColEvents.enabled = false;
                this.mainPhysColEvents.enabled = true;
                this.lastHitWall = Time.time;
                this.lastHitObj = obj.collider;
                this.lastNormal = normal;
            }
        }
        // Only the first collision after each ejection can reset velocity, either at once or after
        // the configured delay.
        if (!touchGroundSinceEjection)
        {
            this.touchGroundSinceEjection = true;
            if (this.allData.CurrentData.stopWhenTouchGround)
            {
                if(this.allData.CurrentData.stopWhenTouchGroundDelay > 0)
                {
                    MagicUtility.RunAfter(ResetVelocity,this.allData.CurrentData.stopWhenTouchGroundDelay);
                }
                else
                {
                    ResetVelocity();
                }
            }
        }
    }

    private void ResetVelocity()
    {
        move.Velocity = Vector2.zero;
    }

    /// <summary>
    /// The reference is the attacking component's controller when takeCasterCenter is set,
    /// otherwise the original attacker; with no reference, the absolute direction is used
    /// unchanged.
    /// </summary>
    public void DirectEjection(EjectOnApplyDamage data, FightComponent atkCpt, MagicCustomController originalAttacker, bool cancelAttack = false)
    {
        if (!this.allData.CurrentData.canBeEjected)
        {
            return;
        }
        Vector2 ejectionDir = data.absoluteDir;
        MagicCustomController referenceController = data.takeCasterCenter ? ((atkCpt != null) ? atkCpt.controller : null) : originalAttacker;
        if (referenceController != null)
        {
            EjectOnApplyDamage.DirectionType dirType = data.dirType;
            ControllerMovement controllerMovement = null;
            UturnHandler uturnHandler = null;
            referenceController.TryGetSpecificBehavior<UturnHandler>(out uturnHandler);
            referenceController.TryGetSpecificBehavior<ControllerMovement>(out controllerMovement);
            // Center-to-center pushes away from a point offset from the reference's center towards
            // this character by distanceToPlayerCenter. Reference (0,0), self (3,4) and distance 1
            // give point (0.6,0.8) and direction (2.4,3.2); with onlyConsiderXForPlayerCenter the
            // offset is horizontal, giving point (1,0) and direction (2,4).
            if (dirType == EjectOnApplyDamage.DirectionType.CenterToCenter)
            {
                if (data.distanceToPlayerCenter > 0)
                {
                    if(data.onlyConsiderXForPlayerCenter)
                    {
                        Vector2 vectorConsider = (Vector2)move.GetControllerCenter();
                        vectorConsider.y = controllerMovement.GetControllerCenterNoBounds().y;
                        ejectionDir = (Vector2)move.GetControllerCenter() - ((Vector2)controllerMovement.GetControllerCenterNoBounds() + ((vectorConsider - (Vector2)controllerMovement.GetControllerCenterNoBounds()).normalized * data.distanceToPlayerCenter));
                    }
                    else
                    {
                        ejectionDir = move.GetControllerCenter() - (controllerMovement.GetControllerCenterNoBounds() + ((move.GetControllerCenter() - controllerMovement.GetControllerCenterNoBounds()).normalized * data.distanceToPlayerCenter));
                    }
                }
                else
                {
                    ejectionDir = move.GetControllerCenter() - controllerMovement.GetControllerCenterNoBounds();
                }
            }
            else
            {
                // Otherwise the absolute direction is mirrored by the reference's facing and then
                // rotated with it.
                if (uturnHandler != null)
                {
                    ejectionDir.x *= uturnHandler.GetSpriteDirection();
                }
                if (controllerMovement != null)
                {
                    ejectionDir = controllerMovement.GetRotation() * ejectionDir;
                }
            }
        }
        // Caster is stored only when crossing is forbidden; the starting side defaults to right
        // when there is no attacker.
        CanCrossCaster = data.canCrossCaster;
        Caster = data.canCrossCaster ? null : originalAttacker;
        StartAtRightOfCaster = originalAttacker != null ? controller.Transform.position.x > originalAttacker.Transform.position.x : true;
        // The angle is jittered by up to randomAngleOffset either way, and the force by a
        // multiplier of 1 plus or minus randomForceMultiplierOffset, e.g. force 10 with 0.2 lands
        // between 8 and 12.
        ejectionDir = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(ejectionDir, true) + UnityEngine.Random.Range(-data.randomAngleOffset, data.randomAngleOffset));
        FightComponent fightComponent = null;
        // The character's own attack is cancelled only when asked and only when its base force
        // ratio is 0.
        if (cancelAttack && this.allData.CurrentData.ratioBaseForce == 0f && this.controller.TryGetSpecificBehavior<FightComponent>(out fightComponent))
        {
            fightComponent.OnAtkExit();
        }
        this.Eject(ejectionDir.normalized, data.force * (1f + UnityEngine.Random.Range(-data.randomForceMultiplierOffset, data.randomForceMultiplierOffset)), data.duration, data.forceCurve, data.freezeOnBackDownDuration, data.priority, data.interuptCurrentAction, data.takeRatioFromEjectionManager);
        this.SetEjectionAnimation(data.animToPlayOnEject);
    }

    /// <summary>
    /// Normalizes the direction and ejects with force ratios applied and no state change.
    /// </summary>
    public void basicEjection(Vector2 dir, float impulseForce, float impulseTime, AnimationCurve curve, float freeze, int priority)
    {
        if (!this.allData.CurrentData.canBeEjected)
        {
            return;
        }
        this.Eject(dir.normalized, impulseForce, impulseTime, curve, freeze, priority);
    }

    public void OnEnableBehavior()
    {
        if (this.mainPhysColEvents)
        {
            this.mainPhysColEvents.OnCollisionEnter += this.OnCollisionWithGround;
        }
    }

    /// <summary>
    /// Disabling also ends any running ejection, so the animation bool and priority are cleared.
    /// </summary>
    public void OnDisableBehavior()
    {
        if (this.mainPhysColEvents)
        {
            this.mainPhysColEvents.OnCollisionEnter -= this.OnCollisionWithGround;
        }
        if (this.IsEjected)
        {
            this.StopEject();
        }
    }

    private bool IsAtRightOfCaster()
    {
        return controller.Transform.position.x > Caster.Transform.position.x;
    }
}

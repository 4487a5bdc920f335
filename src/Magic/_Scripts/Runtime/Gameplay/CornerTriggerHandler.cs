/*
 * Moves a character onto a ledge, or up through a one-way platform, by pulling it toward a target
 * point. CanStartCornerTriggerHandling and CanStartPassOneWay are read-only gates that check
 * state-machine states, input, jump timing and nearby room tiles. StartCornerTriggerHandling
 * stores the target, forces gravity to zero through a modifier, disables the main collider for the
 * GoTo behaviours, plays an animation and moves the state machine to GrabCorner. Each tick,
 * FixedUpdateCornerHandling pushes the character by BehaviorType and calls
 * StopCornerTriggerHandling on arrival, on a jump or on a roof hit. CurrentTarget, gravMod and the
 * CanStartCorner lockout are shared by these methods and by coroutines run on the CoroutineHandler
 * singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic.StateMachine;
using Magic.RoomEditor;
using Magic.SaveSystem;
    /// <summary>
    /// Helper field: To get fluid movement by turning the player to target or something like that.
    /// </summary>
    public class CornerTriggerHandler : MagicBehavior, IFlagable
    {
        /// <summary>
        /// Any reference left empty in the inspector is filled by LinkAllDependencies, which
        /// searches under the controller's root.
        /// </summary>
        [SerializeField, BoxGroup("Reference")]
        public BaseControllerMovement mov;

        [SerializeField, BoxGroup("Reference")]
        public GenericGravityHandler grav;

        [SerializeField, BoxGroup("Reference")]
        public ControllerAnimation anim;

        [SerializeField, BoxGroup("Reference")]
        public UturnHandler uturnHandler;

        [SerializeField, BoxGroup("Reference")]
        public PatternDetector patternDetector;

        [SerializeField, BoxGroup("Reference")]
        public ClassicJumpHandler jump;

        [SerializeField, BoxGroup("Reference")]
        public Magic.StateMachine.StateMachine statemachine;

        [SerializeField, BoxGroup("Reference")]
        public GenericInputHandler inputHandler;

        [SerializeField, BoxGroup("Reference")]
        public WallCheckController wallCheckController;

        [SerializeField, BoxGroup("Reference")]
        public FastMoveBehavior fastMoveBehavior;

        [SerializeField, BoxGroup("Reference")]
        public EjectionManager ejectionManager;

        [SerializeField, BoxGroup("Reference")]
        public RoomChangeDetector room;

        /// <summary>
        /// Every threshold, speed and toggle below is read from allData.CurrentData, which
        /// SetThisFlags rebuilds from the active flags.
        /// </summary>
        public CustomFlagToData allData = new CustomFlagToData();

        /// <summary>
        /// Vector2.zero means no corner is being handled: FixedUpdateCornerHandling does nothing
        /// then, and a full stop resets the target to zero.
        /// </summary>
        public Vector2 CurrentTarget { get; protected set; }
        /// <summary>
        /// Direction of the target-character at the start of the coroutine. It help me to testing horizontality
        /// </summary>
        protected float baseDir;
        /// <summary>
        /// Zero-gravity modifier owned by the active corner. It is removed before every re-add so
        /// only one stays attached, and it is set to null on a full stop.
        /// </summary>
        protected GenericGravityHandler.GravityModifier gravMod;
        /// <summary>
        /// Set by StartCornerTriggerHandling. It picks the steering branch each tick and decides
        /// whether a stop re-enables the main collider.
        /// </summary>
        protected BehaviorType behaviorT;
        protected float initialToTargetDistSqr;
        /// <summary>
        /// Last push applied in GoToTarget. It is added once more on arrival so the character keeps
        /// its speed.
        /// </summary>
        protected Vector2 lastMove;
        /// <summary>
        /// Set when a stop is redirected into another GrabCorner. The next start then skips the
        /// grab animation unless playAnimMultipleTimeInARow is on. A full stop clears it.
        /// </summary>
        protected bool fromCornerState;
        /// <summary>
        /// Time of the last full stop. It is compared with timeBetweenTwoAnim to space out grab
        /// animations.
        /// </summary>
        protected float lastCornerTime;
        /// <summary>
        /// Handle of the ResetCollider routine started by a jump exit. It is stopped before a new
        /// one starts, so only one is pending.
        /// </summary>
        protected Coroutine resetColliderCoroutine;
        /// <summary>
        /// Handle of the routine started by OnNotGroundedAnymore. StartCornerTriggerHandling stops
        /// it and lifts its lockout.
        /// </summary>
        protected Coroutine notAlwaysTakeCornerTriggerCoroutine;

        /// <summary>
        /// To prevent cornering, at the exitState, the player must be grounded. If it not grounded, the player must wait for the next contanct with the ground.
        /// </summary>
        public bool CanPerformCornerTrigger { get; set; } = true;
        /// <summary>
        /// While true, CanStartCornerTriggerHandling always refuses.
        /// </summary>
        public bool PlayerIsAttacking { get; set; }
        /// <summary>
        /// Short lockout flag. It is false for 0.15 s after a jump exit and during the timeDisabled
        /// window of NotAlwaysTakeCornerTriggerRoutine.
        /// </summary>
        protected bool CanStartCorner = true;

        /// <summary>
        /// Subclasses return false to drive the animation themselves; the base lets
        /// StartCornerTriggerHandling play the grab animation.
        /// </summary>
        protected virtual bool ManageBaseAnimation()
        {
            return true;
        }

        /// <summary>
        /// Returns false without changing anything when the target equals CurrentTarget, or when
        /// the character is too fast and not under a bumper. Otherwise it commits to the corner and
        /// returns true.
        /// </summary>
        public virtual bool StartCornerTriggerHandling(Vector2 target, BehaviorType behavior = BehaviorType.GoToTarget, CornerTriggerType type = CornerTriggerType.Nothing)
        {
            if (target == CurrentTarget)
                return false;
            // Stopping this routine sets CanStartCorner back to true whichever window the routine
            // was in, so a new corner is never blocked by it.
            if (notAlwaysTakeCornerTriggerCoroutine != null) //Get back the normal corner trigger from grounded
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(notAlwaysTakeCornerTriggerCoroutine);
                notAlwaysTakeCornerTriggerCoroutine = null;
                CanStartCorner = true;
            }

            // Example: with a limit of 10, a velocity of (8, 7) has magnitude about 10.63, so the
            // start is refused unless a bumper is acting.
            if (mov.Velocity.magnitude > allData.CurrentData.maxVelocityToTriggerCornerTrigger && !mov.IsUnderBumperInfluence)
                return false;

            CurrentTarget = target + allData.CurrentData.targetOffet;
            if (jump)
                jump.ResetAvailableJumps();
            behaviorT = behavior;
            if (behaviorT == BehaviorType.GoToTarget)
            {
                // Drops any downward speed so the character does not keep falling while it is
                // pulled up. Example: (3, -5) becomes (3, 0).
                mov.Velocity = new Vector2(mov.Velocity.x, Mathf.Max(0, mov.Velocity.y));
            }
            if (behavior == BehaviorType.GoToTarget || behavior == BehaviorType.GoToTargetAndMove)
            {
                // With the collider off, the character can move through the corner's tiles.
                // GoToYAndMove keeps collisions on, and StopCornerTriggerHandling re-enables the
                // collider only for these two behaviours.
                mov.MainPhysicColComp.enabled = false;
            }
            mov.IntertiaActive = false;
            // Clears earlier gravity overrides before adding a fresh zero-gravity modifier, so
            // nothing stacks over repeated starts.
            grav.RemoveGravityModifier(gravMod);
            grav.RemoveAllNoGrav();
            gravMod = grav.AddGravityModifier(0);

            // Taken from the raw target, without the offset. Unity's Mathf.Sign returns 1 for 0,
            // so a target straight above counts as rightward.
            baseDir = Mathf.Sign(target.x - mov.GetPosition().x);
            // && binds tighter than ||. The animation plays if repeats are allowed, or if this
            // start does not follow a GrabCorner handoff and enough time has passed. Example: with
            // timeBetweenTwoAnim 0.5 and the last stop 0.3 s ago, no animation plays.
            if (ManageBaseAnimation() && (allData.CurrentData.playAnimMultipleTimeInARow || !fromCornerState && Time.time - lastCornerTime > allData.CurrentData.timeBetweenTwoAnim))
            {
                if (behaviorT == BehaviorType.GoToTarget && statemachine.IsStateActive("StickOnWall"))
                {
                    anim.PlayAnim(AnimToHashCode.grabCornerFromClimb);
                }
                else if (patternDetector.IsHeadHittingOneWay(-0.3f))
                {
                    // Chosen when the head is under a one-way tile; a grab from StickOnWall takes
                    // precedence.
                    anim.PlayAnim(AnimToHashCode.oneWayUp);
                }
                else
                {
                    anim.PlayAnim(AnimToHashCode.grabCorner);
                }
            }
            if (statemachine)
            {
                statemachine.TransitionTo("GrabCorner", null, true);
            }
            // Squared distance to the offset target at the moment of starting.
            initialToTargetDistSqr = (CurrentTarget - (Vector2)mov.GetPosition()).sqrMagnitude;

            // Blocks CanStartCornerTriggerHandling until a full stop sets this back to true.
            CanPerformCornerTrigger = false;
            return true;
        }
        /// <summary>
        /// Started only by the jump exit. After 0.15 s it restores the collider that the jump exit
        /// disabled and ends the CanStartCorner lockout.
        /// </summary>
        IEnumerator ResetCollider()
        {
            yield return new WaitForSeconds(0.15f);
            mov.MainPhysicColComp.enabled = true;
            CanStartCorner = true;
        }

        /// <summary>
        /// Delegates to the fixed-update path, so both entry points run the same steering and each
        /// call adds movement once.
        /// </summary>
        public virtual void UpdateCornerHandling()
        {
            FixedUpdateCornerHandling();
        }

        public virtual void FixedUpdateCornerHandling()
        {
            if (CurrentTarget != Vector2.zero)
            {
                Vector2 diff = CurrentTarget - (Vector2)mov.GetPosition();
                // This exit check may end the corner, for example on a jump. The switch below
                // still runs this tick, using the diff taken before it.
                FixedUpdateCornerTriggerParameter();

                //We only put allData.CurrentData.minDistTarget² here so that we wouldn't have to calculate square root of diff.sqrMagnitude
                switch (behaviorT)
                {
                    case BehaviorType.GoToTarget:
                        // Squared distances avoid a square root. Example: with minDistTarget 0.2,
                        // any diff with sqrMagnitude under 0.04 stops. Once the target is no
                        // longer above (diff.y <= 0) the corner also ends, as it does when a
                        // bumper acts while the last push had no rightward part.
                        if (diff.sqrMagnitude < allData.CurrentData.minDistTarget * allData.CurrentData.minDistTarget 
                            || diff.y <= 0 || lastMove.x <= 0 && mov.IsUnderBumperInfluence) //If the player has almost reach the target position
                        {
                            StopCornerTriggerHandling();
                            //Send the last movement as a force so that the player won't stop suddendly
                            mov.AddMovement(lastMove);
                        }
                        else
                        {
                            //The part which garant that the character will be close to the diffsired ending position. 
                            lastMove = diff.normalized * allData.CurrentData.toCornerSpeed;
                            //Because we have to stop it when the player reach the side that we want not the top side. 
                            lastMove.x = Mathf.Sign(diff.x) != baseDir ? 0 : lastMove.x;
                            // Never pulls down. Example: baseDir 1 and diff (-0.1, 0.5) give a
                            // sign of -1, so x becomes 0 and the push is straight up.
                            lastMove.y = Mathf.Max(lastMove.y, 0);
                            mov.AddMovement(lastMove);
                        }
                        break;
                    case BehaviorType.GoToTargetAndMove:
                        // Ends near the target, or once the character has crossed to the far side
                        // of baseDir while not below the target.
                        if (diff.sqrMagnitude < allData.CurrentData.minDistTarget * allData.CurrentData.minDistTarget
                            || Mathf.Sign(diff.x) != baseDir && diff.y <= 0) //If the player has almost reach the target position
                        {
                            StopCornerTriggerHandling();
                            return;
                        }
                        mov.AddMovement(diff.normalized * allData.CurrentData.toCornerSpeed);

                        float horizontal = inputHandler.GenericData.Horizontal;
                        // Horizontal input is passed on only toward the corner's side.
                        // Mathf.Sign(0) is 1, so no input still passes when baseDir is 1.
                        if (Mathf.Sign(baseDir) == Mathf.Sign(horizontal))
                        {
                            mov.NormalMovement(horizontal, 0, -1, -1);
                        }
                        mov.AddMovement(Vector2.up * diff.normalized.y * allData.CurrentData.toCornerSpeed);
                        break;
                    case BehaviorType.GoToYAndMove:
                        // Ends when the remaining height drops under minDistTarget. With
                        // stayInCornerStateIfInsideOneWay set, it keeps rising while inside a
                        // one-way tile.
                        if (diff.y < allData.CurrentData.minDistTarget || diff.y <= 0)
                        {
                            if (!allData.CurrentData.stayInCornerStateIfInsideOneWay || !patternDetector.IsInsideOneWay())
                            {
                                StopCornerTriggerHandling();
                                return;
                            }
                        }
                        float horizontal2 = inputHandler.GenericData.Horizontal;
                        // Horizontal control stays free, and a constant upward push is added;
                        // there is no horizontal pull toward the target.
                        mov.NormalMovement(horizontal2, 0, -1, -1);
                        mov.AddMovement(Vector2.up * allData.CurrentData.toCornerSpeed);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Per-tick exit checks, plus a guard that keeps gravity at zero.
        /// </summary>
        protected void FixedUpdateCornerTriggerParameter()
        {
            // Editor-only debug line, 3 units up from the target.
            Debug.DrawRay(CurrentTarget, Vector2.up * 3, Color.red);
            // Needs the option enabled, jump input this tick and at least one jump left;
            // StartCornerTriggerHandling resets the jump count.
            if (allData.CurrentData.allowJumpToExitCornerTrigger && inputHandler.GetInputValue(jump.JumpInputID) && jump.AvailableJumps > 0)
            {
                StopCornerTriggerHandling();
                // Must come after the stop call, which re-enables the collider for the GoTo
                // behaviours. ResetCollider turns it back on 0.15 s later.
                mov.MainPhysicColComp.enabled = false;
                if (resetColliderCoroutine != null)
                {
                    SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(resetColliderCoroutine);
                    resetColliderCoroutine = null;
                }
                resetColliderCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(ResetCollider());
                CanStartCorner = false;

                // Pushes away from the ledge side. Example: baseDir 1 and forceAddedAtStartJump
                // (5, 8) give (-5, 8).
                mov.AddMovement(new Vector2(-baseDir * allData.CurrentData.forceAddedAtStartJump.x, allData.CurrentData.forceAddedAtStartJump.y));
                jump.HandleShouldSimpleJump(false, false);
                return;
            }
            // Optional exit when the head hits a roof; patternDetector may be absent.
            if (allData.CurrentData.getOutIfHeadHitRoof && patternDetector && patternDetector.IsHeadHittingRoof())
            {
                StopCornerTriggerHandling();
                return;
            }
            // If something has restored positive gravity during the corner, the zero modifier is
            // put back so the character does not fall.
            if (grav.GetGravityFactor() > 0) //Security to prevent player falling down when the corner state is become invalid when the gravity is back
            {
                grav.RemoveGravityModifier(gravMod);
                gravMod = grav.AddGravityModifier(0);
            }
        }

        /// <summary>
        /// With nextStateIsGrabCorner, only fromCornerState is set: target, gravity and collider
        /// stay as they are for the next corner. Otherwise everything set at start is undone.
        /// </summary>
        public virtual void StopCornerTriggerHandling(bool fromExitState = false, bool nextStateIsGrabCorner = false)
        {
            if (nextStateIsGrabCorner)
            {
                fromCornerState = true;
                return;
            }
            CurrentTarget = Vector2.zero;
            if (behaviorT == BehaviorType.GoToTarget || behaviorT == BehaviorType.GoToTargetAndMove)
            {
                mov.MainPhysicColComp.enabled = true;
            }
            // Clears gravity overrides in three ways before inertia is restored.
            grav.RemoveGravityModifier(0);
            grav.RemoveAllNoGrav();
            grav.RemoveGravityModifier(gravMod);
            gravMod = null;
            mov.IntertiaActive = true;
            fromCornerState = false;
            CanPerformCornerTrigger = true;
            lastCornerTime = Time.time;
            // A pending collider restore is cancelled here, and its CanStartCorner lockout is
            // lifted at once.
            if (resetColliderCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(resetColliderCoroutine);
                resetColliderCoroutine = null;
                CanStartCorner = true;
            }
            // Skipped when the caller is the state's own exit. Otherwise the character leaves
            // GrabCorner for NormalMovement.
            if (!fromExitState && statemachine && statemachine.IsStateActive("GrabCorner"))
            {
                statemachine.TransitionTo("NormalMovement", null, false);
            }
        }

        /// <summary>
        /// Fills only null references. Each search covers the controller root's whole hierarchy and
        /// takes the first component found.
        /// </summary>
        protected override void LinkAllDependencies()
        {
            if (mov == null)
            {
                mov = controller.transform.root.GetComponentInChildren<BaseControllerMovement>();
            }
            if (grav == null)
            {
                grav = controller.transform.root.GetComponentInChildren<GenericGravityHandler>();
            }
            if (anim == null)
            {
                anim = controller.transform.root.GetComponentInChildren<ControllerAnimation>();
            }
            if (uturnHandler == null)
            {
                uturnHandler = controller.transform.root.GetComponentInChildren<UturnHandler>();
            }
            if (jump == null)
            {
                jump = controller.transform.root.GetComponentInChildren<ClassicJumpHandler>();
            }
            if (statemachine == null)
            {
                statemachine = controller.transform.root.GetComponentInChildren<Magic.StateMachine.StateMachine>();
            }
            if (inputHandler == null)
            {
                inputHandler = controller.transform.root.GetComponentInChildren<GenericInputHandler>();
            }
            if (wallCheckController == null)
            {
                wallCheckController = controller.transform.root.GetComponentInChildren<WallCheckController>();
            }
            if (patternDetector == null)
            {
                patternDetector = controller.transform.root.GetComponentInChildren<PatternDetector>();
            }
            if (fastMoveBehavior == null)
            {
                fastMoveBehavior = controller.transform.root.GetComponentInChildren<FastMoveBehavior>();
            }
            if (ejectionManager == null)
            {
                ejectionManager = controller.transform.root.GetComponentInChildren<EjectionManager>();
            }
            if (room == null)
            {
                room = controller.transform.root.GetComponentInChildren<RoomChangeDetector>();
            }
        }
        /// <summary>
        /// Picks the tuning set that every other method reads.
        /// </summary>
        public void SetThisFlags(List<Flag> flags)
        {
            allData.RefreshCurrentDataFromFlags(flags);
        }
        /// <summary>
        /// Checks run in order and return false at the first failure. Passing requires all the
        /// lockouts to be clear, enough input for the current situation, a good direction, no early
        /// jump and no held jump on the ground. Unless canCornerFalling is true, upward velocity is
        /// also required.
        /// </summary>
        public virtual bool CanStartCornerTriggerHandling(Vector2 targetPosition, float directionSign, bool checkDir = true, bool canCornerBack = true, bool canCornerFalling = false, float overrideMinPut = -1)
        {
            if (!CanPerformCornerTrigger)
                return false;
            if (PlayerIsAttacking)
                return false;
            if (statemachine && (statemachine.IsStateActive("GodMode") || statemachine.IsStateActive("Dash") || statemachine.IsStateActive("Zipline")))
            {
                return false;
            }
            // Holding down at or below -0.9 always refuses.
            if (inputHandler && inputHandler.GenericData.Vertical <= -0.9f)
            {
                return false;
            }
            if (!CanStartCorner)
            {
                return false;
            }
            // Refuses a target inside a stack of one-way tiles unless climbing.
            if (allData.CurrentData.deniedCornerTriggerOnMultipleOneway && patternDetector.IsBlocOneway(targetPosition) && !statemachine.IsStateActive("StickOnWall"))
            {
                return false;
            }
            if (fastMoveBehavior && fastMoveBehavior.isOnFastMove)
            {
                return false;
            }
            if (ejectionManager && ejectionManager.IsEjected)
            {
                return false;
            }

            if (allData.CurrentData.checkBelowOrAboveTile && !CheckAboveAndBelowCorner(targetPosition))
            {
                return false;
            }
            if (mov && mov.IsUnderBumperInfluence)
            {
                return false;
            }

            float horizontal = inputHandler.GenericData.Horizontal;
            float vertical = inputHandler.GenericData.Vertical;
            // Thresholds depend on climbing, grounded or airborne. An overrideMinPut of 0 or more
            // replaces both. A value of -1 turns the check off: for inputs in [-1, 1], vertical at
            // or below -1 was already refused above.
            if (checkDir)
            {
                float minXInputToCliff;
                float minYInputToCliff;
                if (statemachine.IsStateActive("StickOnWall")) //Climbing
                {
                    directionSign *= -1;
                    minXInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minXInputToCliffTrigger_FromClimb : overrideMinPut;
                    minYInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minYInputToCliffTrigger_FromClimb : overrideMinPut;
                    if (!allData.CurrentData.checkInputInClimb)
                    {
                        minXInputToCliff = -1;
                        minYInputToCliff = -1;
                    }
                }
                else if (mov.GetIsGrounded()) //Walking
                {
                    minXInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minXInputToCliffTriggerGrounded : overrideMinPut;
                    minYInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minYInputToCliffTriggerGrounded : overrideMinPut;
                    if (!allData.CurrentData.checkInputToCliffTrigger_Ground)
                    {
                        minXInputToCliff = -1;
                        minYInputToCliff = -1;
                    }
                }
                else //Falling
                {
                    minXInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minXInputToCliffTriggerAir : overrideMinPut;
                    minYInputToCliff = overrideMinPut < 0 ? allData.CurrentData.minYInputToCliffTriggerAir : overrideMinPut;
                    if (!allData.CurrentData.checkInputToCliffTriggerAir)
                    {
                        minXInputToCliff = -1;
                        minYInputToCliff = -1;
                    }
                }
                // Example: with minXInputToCliff 0.3, horizontal input 0.25 refuses.
                if (Mathf.Abs(horizontal) <= minXInputToCliff || //The player must be pushing toward the corner.
                    vertical <= minYInputToCliff) //And the player must be pushing up enough.
                {
                    return false;
                }
            }
            Vector2 diff = targetPosition - (Vector2)mov.GetPosition();
            //The player should not move in the opposite way. And the trigger direction should be toward the direction the player is pressing.
            bool goodPut = (statemachine && statemachine.IsStateActive("StickOnWall")) ||
                    Mathf.Sign(horizontal) == Mathf.Sign(diff.x) && Mathf.Sign(diff.x) == Mathf.Sign(directionSign);
            if (canCornerBack && !goodPut)
            {
                // Allows a target on the side opposite directionSign, as long as the input points
                // toward it.
                goodPut = Mathf.Sign(diff.x) != Mathf.Sign(directionSign) && Mathf.Sign(diff.x) == Mathf.Sign(horizontal);
            }
            // Refuses during the first minTimeInJumpForCornerNormal seconds of a jump.
            if (jump && jump.IsJumping && jump.jumpDurationTimer.GetElapsedTime() < allData.CurrentData.minTimeInJumpForCornerNormal)
            {
                return false;
            }
            if (mov.GetIsGrounded() && inputHandler.GetInputValue(jump.JumpHoldInputID))
            {
                return false;
            }
            bool falling = true;
            if (!canCornerFalling)
            {
                // A velocity.y of exactly 0, as when standing, refuses.
                falling = mov.Velocity.y > 0;
            }
            return falling && goodPut;
        }

        /// <summary>
        /// Scans cells above the target's cell, then cells below starting two down. Any block,
        /// bumper or simpleBlock fails the check, and counts of 0 pass.
        /// </summary>
        protected bool CheckAboveAndBelowOneWay(Vector2 targetPosition)
        {
            Vector2Int roomTileTargetPosition = room.myRoom.WorldToCell(targetPosition);
            for (int i = 1; i <= allData.CurrentData.nbTileToCheckAboveForOneWay; i++)
            {
                TileData otherTile = room.myRoom.GetGroundTileAtCoords(roomTileTargetPosition + Vector2Int.up * i);
                if ((otherTile.type & TileType.block) > 0 || (otherTile.type & TileType.bumper) > 0 || (otherTile.type & TileType.simpleBlock) > 0)
                {
                    return false;
                }
            }
            for (int i = 1; i <= allData.CurrentData.nbTileToCheckBellowForOneWay; i++)
            {
                // i + 1 skips the cell directly below. Example: a count of 2 checks the cells at
                // -2 and -3.
                TileData otherTile = room.myRoom.GetGroundTileAtCoords(roomTileTargetPosition - Vector2Int.up * (i + 1));
                if ((otherTile.type & TileType.block) > 0 || (otherTile.type & TileType.bumper) > 0 || (otherTile.type & TileType.simpleBlock) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same scan as the one-way version, with the corner tile counts.
        /// </summary>
        protected bool CheckAboveAndBelowCorner(Vector2 targetPosition)
        {
            Vector2Int roomTileTargetPosition = room.myRoom.WorldToCell(targetPosition);
            for (int i = 1; i <= allData.CurrentData.nbTileToCheckAboveForCorner; i++)
            {
                TileData otherTile = room.myRoom.GetGroundTileAtCoords(roomTileTargetPosition + Vector2Int.up * i);
                if ((otherTile.type & TileType.block) > 0 || (otherTile.type & TileType.bumper) > 0 || (otherTile.type & TileType.simpleBlock) > 0)
                {
                    return false;
                }
            }
            for (int i = 1; i <= allData.CurrentData.nbTileToCheckBellowForCorner; i++)
            {
                TileData otherTile = room.myRoom.GetGroundTileAtCoords(roomTileTargetPosition - Vector2Int.up * (i + 1));
                if ((otherTile.type & TileType.block) > 0 || (otherTile.type & TileType.bumper) > 0 || (otherTile.type & TileType.simpleBlock) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gate for passing through a one-way tile. It refuses while the climb can go on, during
        /// GrabCorner or GodMode, with low vertical input, early in a jump, under a bumper or
        /// ejection, or when the tile checks fail.
        /// </summary>
        public virtual bool CanStartPassOneWay(Vector2 targetPosition, bool checkPlayerDir = true)
        {
            if (statemachine && statemachine.IsStateActive("StickOnWall") && patternDetector.HasWallToKeepClimbing(targetPosition))
            {
                return false;
            }
            if (statemachine && (statemachine.IsStateActive("GrabCorner") || statemachine.IsStateActive("GodMode")))
            {
                return false;
            }
            // Vertical input at or below oneWayY_Limit refuses.
            if (inputHandler && inputHandler.GenericData.Vertical <= allData.CurrentData.oneWayY_Limit)
            {
                return false;
            }
            if (jump && jump.IsJumping && jump.jumpDurationTimer.GetElapsedTime() < allData.CurrentData.minTimeInJumpForCornerOneWay)
            {
                return false;
            }
            if (mov.IsUnderBumperInfluence)
            {
                return false;
            }
            if (ejectionManager && ejectionManager.IsEjected)
            {
                return false;
            }
            // Optionally refuses for the whole jump, not just its first part.
            if (allData.CurrentData.checkIfInJumpForCornerOneWay && jump.IsJumping)
            {
                return false;
            }
            if (allData.CurrentData.checkBelowOrAboveTile && !CheckAboveAndBelowOneWay(targetPosition))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the steering branch in FixedUpdateCornerHandling.
        /// </summary>
        public enum BehaviorType
        {
            GoToTarget = 0,
            GoToYAndMove = 1,
            GoToTargetAndMove = 2,
        }

        public enum CornerTriggerType
        {
            Nothing = 0,
            NormalFromBelowCorner = 1,
            UpTwoBlock = 2,
            OneBlocCorner = 3,
            OneWayCorner = 4,
            FallingCorner = 5,
            StairWayCorner = 6,
        };

        /// <summary>
        /// Call when the player is not grounded anymore.
        /// </summary>
        public virtual void OnNotGroundedAnymore()
        {
            // Can lock out corners right after leaving the ground, except while jumping.
            if (!allData.CurrentData.allowCornerTriggerToBeDisabledWhenLeavingGround)
            {
                return;
            }
            if (jump.IsJumping)
            {
                return;
            }
            Vector3 botPos = mov.GetControllerBottom(false);
            botPos.x -= uturnHandler.GetSpriteDirection();
            botPos.y -= 1f;
            // Example: bottom (10, 5) and sprite direction 1 give a probe segment from (9, 4) down
            // to (9, 0).
            Vector3 final = botPos; final.y -= 4;
            if (patternDetector.HasTileTypesBetweenTwoPoint(botPos, final, TileType.block | TileType.OneWay)) //If the cornertrigger point is at a place where there are block / one way, it disable the cornertrigger
            {
                // Found block or one-way tiles start a short enable-then-disable window.
                notAlwaysTakeCornerTriggerCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(NotAlwaysTakeCornerTriggerRoutine());
            }
        }
        /// <summary>
        /// Example: with timeStillEnableAfterLeavingGround 0.1 and timeDisabled 0.3, corners stay
        /// allowed for 0.1 s, then are blocked for 0.3 s, then are allowed again.
        /// </summary>
        public IEnumerator NotAlwaysTakeCornerTriggerRoutine()
        {
            CanStartCorner = true;
            yield return new WaitForSeconds(allData.CurrentData.timeStillEnableAfterLeavingGround);
            CanStartCorner = false;
            yield return new WaitForSeconds(allData.CurrentData.timeDisabled);
            CanStartCorner = true;
        }

        /// <summary>
        /// Closed, non-generic subclasses give Unity's serializer concrete types to store.
        /// </summary>
        [Serializable]
        public class Couple : FlagDataCouple<CornerTrigger_Data>
        {
        }
        [Serializable]
        public class CustomFlagToData : FlagToDataList<CornerTrigger_Data, Couple>
        {

        }
    }

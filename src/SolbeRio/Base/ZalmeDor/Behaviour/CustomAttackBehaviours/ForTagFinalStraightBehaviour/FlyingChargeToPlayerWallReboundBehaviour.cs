/*
 * Runs a flying charge attack in three phases. After a wind-up delay it locks onto the current
 * target and picks a point offset from it. It then flies in a straight line toward that point on
 * each fixed step. If it hits a wall, it bounces along a reflected direction for a set time before
 * the attack ends. OnAtkStart resets the per-attack state and subscribes to target loss, and
 * OnAtkFixedUpdate advances whichever phase is active. Every way out goes through OnAtkExit into
 * ExitBehaviour, where hasExit makes the cleanup run once per attack. OnHitWall turns a collision
 * into the rebound phase and runs the data's rebound actions.
 */
using UnityEngine;
using Magic.Helpers;
using System.Collections.Generic;
using MagicLoading;
using Magic.Enums;

public class FlyingChargeToPlayerWallReboundBehaviour : GenericAttackBehavior
{
    /// <summary>
    /// Dependencies that are null are looked up in LinkAllDependencies. physicCollider and
    /// fightColEnumerator have no lookup there, so they keep whatever is assigned to them.
    /// </summary>
    public BaseControllerMovement move = null;
    public UturnHandler uturn = null;
    public PlayerDetectorBehavior playerDetect = null;
    public FightComponent fightComp = null;
    public ControllerAnimation animContr = null;
    public PatternDetector patternDetector = null;
    public FightCollider fightCollider = null;
    public RoomChangeDetector room = null;
    public Collider2D physicCollider = null;
    public CollidingEnumerator fightColEnumerator = null;

    /// <summary>
    /// Target movement that is captured once per charge and cleared in ExitBehaviour. FlyAround
    /// does nothing while it is null.
    /// </summary>
    ControllerMovement lastTarget = null;
    Vector2 targetPosition;
    Vector2 chargeDirection;
    /// <summary>
    /// Controller centre when the target was chosen. FlyAround measures the distance travelled from
    /// this point to detect an overshoot.
    /// </summary>
    Vector2 startPosition;
    /// <summary>
    /// Squared start-to-target distance, compared with the squared distance travelled so no square
    /// roots are needed.
    /// </summary>
    float startToTargetSqrLength;
    /// <summary>
    /// Seconds of flight counted by FlyAround. The controller is only pushed once this exceeds
    /// chargeData.moveTimer.
    /// </summary>
    float moveTimer = 0;
    /// <summary>
    /// Wind-up time accumulated in fixed steps. The charge launches once it exceeds
    /// chargeData.attackStartDelay.
    /// </summary>
    float attackStartDelay = 0;
    /// <summary>
    /// True from OnAtkStart until ExitBehaviour. OnHitWall ignores collisions while it is false.
    /// </summary>
    bool charge = false;
    bool rebound = false;
    float reboundTimeAtk = 0;
    Vector2 reboundDirec;
    FlyingChargeToPlayerWallReboundData chargeData = null;

    bool hasExit = false;
    /// <summary>
    /// Set at the end of every fixed update, so FlyAround always sees the value from the previous
    /// step.
    /// </summary>
    bool hitPlayer = false;

    /// <summary>
    /// Handle of the pending delayed ResetTrigger call. ResetTrigger acts only while this is set,
    /// so a leftover delayed call that runs after it was cleared does nothing.
    /// </summary>
    DelayableManager.DelayableData ResetTriggerCoroutine = null;
    /// <summary>
    /// Stops the target point from being re-picked on every step once it has been chosen.
    /// </summary>
    bool fixTarget;

    /// <summary>
    /// Negated before each target choice, so consecutive charges alternate sides. It starts at 1,
    /// so the first charge aims left (-1), the next right (+1), and so on.
    /// </summary>
    float lastSignXPosition = 1f;

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (move == null)
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        if (uturn == null)
            uturn = controller.GetComponentInChildren<UturnHandler>();
        if (playerDetect == null)
            playerDetect = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        if (fightComp == null)
            fightComp = controller.GetComponentInChildren<FightComponent>();
        if (animContr == null)
            animContr = controller.GetComponentInChildren<ControllerAnimation>();
        if (patternDetector == null)
            patternDetector = controller.GetComponentInChildren<PatternDetector>();
        if (fightCollider == null)
            fightCollider = controller.GetComponentInChildren<FightCollider>();
        if (room == null)
            room = controller.GetComponentInChildren<RoomChangeDetector>();
        
    }

    /// <summary>
    /// Takes a direction, not a position, and moves along it at the override speeds while turning
    /// the mesh to face it.
    /// </summary>
    void GoToTarget(Vector2 toTarget)
    {
        move.NormalMovement(toTarget.x, toTarget.y, chargeData.overrideSpeedX, chargeData.overrideSpeedY);
        uturn.MeshDirectionChoose(toTarget.x, toTarget.y, 1, false);
    }

    /// <summary>
    /// Does nothing unless move, lastTarget and the data all exist. Otherwise it records the start
    /// point, the target point, the normalized charge direction and the squared start-to-target
    /// length.
    /// </summary>
    void ChooseTargetPosition(FlyingChargeToPlayerWallReboundData allData)
    {
        if (move && lastTarget && allData)
        {
            startPosition = move.GetControllerCenter();
            lastSignXPosition *= -1f;
            // Adds a random horizontal offset on the alternating side and a random vertical offset
            // to the target centre. For example, centre (10,0), sign -1, x offset 2 and y offset 1
            // give (8,1).
            targetPosition = lastTarget.GetControllerCenter() + Vector3.right * lastSignXPosition * Random.Range(allData.distXFromTarget.x, allData.distXFromTarget.y) + Vector3.up * Random.Range(allData.distYFromTarget.x, allData.distYFromTarget.y);
            chargeDirection = (targetPosition - (Vector2)move.GetControllerCenter()).normalized;

            startToTargetSqrLength = (targetPosition - startPosition).sqrMagnitude;
        }
    }

    public void FlyAround(ControllerMovement target, AttackSubBehaviorData data)
    {
        if (!lastTarget)
            return;
        

        var currentDirection = targetPosition - (Vector2)move.GetControllerCenter();
        var distanceToPlayer = lastTarget.GetControllerCenter() - move.GetControllerCenter();
        var distMove = ((Vector2)move.GetControllerCenter() - startPosition).sqrMagnitude;
        // An overshoot (travelled farther than the start-to-target distance) or being within
        // minDistToTarget of the player stops the charge. Squares are compared, so the default
        // 0.25 becomes 0.0625.
        var stopAtTargetLastPos = chargeData.stopAtTargetLastPos && (startToTargetSqrLength < distMove || chargeData.minDistToTarget * chargeData.minDistToTarget > distanceToPlayer.sqrMagnitude);
        var stopOnGround = chargeData.stopOnGround && CheckGround();
        // Despite its name, this flag ends the charge when the player is closer than
        // minDistToTarget.
        var stopDistToTarget = chargeData.stopWhenNotAtMinDist && chargeData.minDistToTarget * chargeData.minDistToTarget > distanceToPlayer.sqrMagnitude;

        if (stopAtTargetLastPos || stopOnGround || stopDistToTarget || (chargeData.stopAtHitPlayer && hitPlayer))
        {
            OnAtkExit(data);
            return;
        }

        // Strict comparison: with the default moveTimer of 0, the first call only adds time and
        // movement begins on the second call.
        if (moveTimer > chargeData.moveTimer)
        {
            GoToTarget(chargeDirection);
        }
        moveTimer += Time.fixedDeltaTime;
    }

    /// <summary>
    /// Ends the attack only while it is still flying, never during a rebound.
    /// </summary>
    public void ExitOnFlyAfterSomeTime()
    {
        if (!rebound)
        {
            OnAtkExit(chargeData);
        }
    }

    public void ExitBehaviour()
    {
        if (!hasExit)
        {
            lastTarget = null;
            charge = false;
            moveTimer = 0;
            attackStartDelay = 0;
            
            // Fires the end trigger and clears it 0.2 seconds later. ResetTrigger then also drops
            // chargeData.
            if (chargeData.playSpecificAnimDuringFly)
            {
                fightComp.fightAnimator.SetTrigger(chargeData.endAnimTrigger);
                ResetTriggerCoroutine = MagicUtility.RunAfter(ResetTrigger, 0.2f);
            }
            
            MagicUtility.RunAfterOneFixedFrame(() => move.Velocity = Vector2.zero);
            fixTarget = false;
            hasExit = true;
            startPosition = Vector2.zero;
            // Matches the subscription made in OnAtkStart so target loss no longer reaches this
            // instance between attacks.
            playerDetect.OnLooseAllTargetEvt -= OnLooseTarget;
            fightComp.OnAtkExit();
        }

    }

    public void ResetTrigger()
    {
        if (chargeData && ResetTriggerCoroutine != null)
        {
            fightComp.fightAnimator.ResetTrigger(chargeData.endAnimTrigger);
            chargeData = null;
            ResetTriggerCoroutine = null;
        }
    }

    /// <summary>
    /// A true result means the charge must stop. While inside ground it reports false, so the
    /// charge can pass through. A downward charge checks for ground below, any other charge checks
    /// for a roof, and every charge checks for a wall in front.
    /// </summary>
    bool CheckGround()
    {
        if (patternDetector.IsInsideGround())
            return false;

        if (chargeDirection.y < 0)
        {
            var direction = move.GetPosition();

            if (patternDetector.HasGroundUnderSimple(true))
                return true;
        }
        else if (patternDetector.IsHeadHittingRoof(0.3f, 0))
            return true;

        if (patternDetector.HasWallInFront(true, 2))
            return true;

        return false;
    }

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        // Runs first so a trigger reset still pending from the previous attack is applied before
        // chargeData is replaced.
        ResetTrigger();
        chargeData = data as FlyingChargeToPlayerWallReboundData;
        hasExit = false;
        charge = true;
        rebound = false;
        reboundTimeAtk = 0;

        if (chargeData.playSpecificAnimDuringFly)
        {
            fightComp.fightAnimator.Play(chargeData.chargeColsAnimationStateName);
            fightComp.animContr.PlayAnim(chargeData.chargeVisualAnimationStateName, 0);
        }

        playerDetect.OnLooseAllTargetEvt += OnLooseTarget;

    }

    /// <summary>
    /// Only acts during the wind-up. Once the charge has launched, losing all targets no longer
    /// ends it.
    /// </summary>
    public void OnLooseTarget()
    {
        if(charge && !rebound)
        {
            if(attackStartDelay < chargeData.attackStartDelay)
            {
                OnAtkExit(chargeData);
            }
        }
    }

    public override void OnAtkFixedUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkFixedUpdate(atkTime, duration, data);

        if (charge)
        {
            // Until the delay is exceeded, the else branch only accumulates time. For example, a
            // 0.5 s delay with 0.02 s fixed steps waits about 26 steps.
            if (chargeData != null && attackStartDelay > chargeData.attackStartDelay)
            {
                if (!rebound)
                {
                    if (!fixTarget && playerDetect && playerDetect.CurrentTarget)
                    {
                        if (playerDetect.CurrentTarget.TryGetSpecificBehavior(out lastTarget))
                        {
                            ChooseTargetPosition(chargeData);
                            fixTarget = true;
                        }
                        else
                        {
                            MagicDebug.DebugLogError("Trygetspecific bahvior went wrong wf");
                        }
                    }
                    
                    FlyAround(lastTarget, data);
                }
                else
                {
                    // Speed is scaled by the curve sampled at elapsed/reboundTime, which runs from
                    // 0 to just past 1 before the exit.
                    move.NormalMovement(reboundDirec.x, reboundDirec.y, chargeData.movementCurveRebound.Evaluate(reboundTimeAtk / chargeData.reboundTime) * chargeData.overrideSpeedX, chargeData.movementCurveRebound.Evaluate(reboundTimeAtk / chargeData.reboundTime) * chargeData.overrideSpeedX);
                    uturn.MeshDirectionChoose(reboundDirec.x, reboundDirec.y, 1, false);
                    reboundTimeAtk += Time.fixedDeltaTime;
                    if (reboundTimeAtk > chargeData.reboundTime)
                    {
                        OnAtkExit(data);
                    }
                }
            }
            else
            {
                attackStartDelay += Time.fixedDeltaTime;
            }
        }

        // Counts objects touching the fight collider during this step, for stopAtHitPlayer.
        hitPlayer = fightColEnumerator.ObjectsColliding.Count > 0;

    }

    /// <summary>
    /// Disables the fight collider on every call, while the rest of the cleanup runs once per
    /// attack.
    /// </summary>
    public override void OnAtkExit(AttackSubBehaviorData data, Flag f = null)
    {
        base.OnAtkExit(data, f);
        fightCollider.gameObject.SetActive(false);
        if (!hasExit)
        {
            ExitBehaviour();
        }
    }

    /// <summary>
    /// OnHitWall handles only Reflect. Any other value logs an error and keeps the previous rebound
    /// direction.
    /// </summary>
    public enum ChangeDirectionType
    {
        Reflect,
        Random,
        ReflectAndRandom,
        ConstantForce
    }

    public void OnHitWall(Collision2D collision2D)
    {
        if (!charge)
            return;

        if (collision2D.gameObject.CompareTag("OneWay"))
            return;
        
        // The first hit reflects the charge direction and later hits reflect the current rebound
        // direction. For example, a charge of (1,0) into a wall with normal (-1,0) becomes (-1,0).
        if (chargeData.directionType == ChangeDirectionType.Reflect)
        {
            if (rebound)
            {
                reboundDirec = Vector2.Reflect(reboundDirec, collision2D.contacts[0].normal);
            }
            else
            {
                reboundDirec = Vector2.Reflect(chargeDirection, collision2D.contacts[0].normal);
            }
        }
        else
        {
            MagicDebug.DebugLogError("Unknow direction type for rebound");
        }
        
            
        // Switches OnAtkFixedUpdate to rebound movement and turns off ExitOnFlyAfterSomeTime.
        rebound = true;

        reboundDirec.Normalize();
        // Each configured action receives this behaviour and the first contact point.
        for (int i = 0; i < chargeData.toDoOnRebound.Count; i++)
        {
            chargeData.toDoOnRebound[i].Action(this, collision2D.contacts[0]);
        }
    }

}

/// <summary>
/// Tuning data for the charge, registered under id 25. The two-component ranges are used as
/// Random.Range bounds (x is the minimum, y the maximum) for the target offset.
/// </summary>
public class FlyingChargeToPlayerWallReboundData: AttackSubBehaviorData
{
    public override int uniqueID { get => 25; }
    public override System.Type neededBehavior { get => typeof(FlyingChargeToPlayerWallReboundBehaviour); }
    public float overrideSpeedX = 1;
    public float overrideSpeedY = 1;
    public float attackStartDelay = 0;
    public float reboundTime = 1;
    public Vector2 distXFromTarget = new Vector2(0.5f, 3f);
    public Vector2 distYFromTarget = new Vector2(0.5f, 3f);
    public float minDistToTarget = 0.25f;
    public float moveTimer = 0;
    public AnimationCurve movementCurveRebound = null;
    public string chargeVisualAnimationStateName = "Missing Name";
    public string chargeColsAnimationStateName = "Missing Name";
    public string endAnimTrigger = "Missing Trigger";
    public List<OnHitAction> toDoOnRebound = new List<OnHitAction>();
    public bool stopWhenNotAtMinDist;
    public bool stopAtTargetLastPos;
    public bool stopAtHitPlayer;
    public bool stopOnGround;
    public bool playSpecificAnimDuringFly = false;
    public FlyingChargeToPlayerWallReboundBehaviour.ChangeDirectionType directionType = FlyingChargeToPlayerWallReboundBehaviour.ChangeDirectionType.Reflect;
}

/*
 * Drives a flying enemy's charge toward a player during an attack. OnAtkStart arms the charge and
 * can play charge animations; OnAtkUpdate keeps the sprite facing the detected player;
 * OnAtkFixedUpdate waits out attackStartDelay, fixes one point offset from the player, then steers
 * toward it through FlyAround on each fixed step. FlyAround stops the charge when the point is
 * passed, ground or a wall is met, the player is within minDistToTarget, or a player is hit.
 * ExitBehaviour resets the timers and flags that these calls share, once per attack.
 */
using Magic.Helpers;
using UnityEngine;

public class FlyingChargeToPlayerBehaviour : GenericAttackBehavior
{
    #region FlyingChargeToPlayerBehaviour

    public FlyControllerMovement move;
    public UturnHandler uturn;
    public PlayerDetectorBehavior playerDetect;
    public FightComponent fightComp;
    public ControllerAnimation animContr;
    public PatternDetector patternDetector;
    public FightCollider fightCollider;
    /// <summary>
    /// LinkAllDependencies here does not look this up; its count of colliding objects decides
    /// hitPlayer.
    /// </summary>
    public CollidingEnumerator fightColEnumerator;



    /// <summary>
    /// Set once per attack through TryGetSpecificBehavior and cleared in ExitBehaviour; FlyAround
    /// does nothing while it is null.
    /// </summary>
    private ControllerMovement lastTarget;


    /// <summary>
    /// Position the charge is heading to
    /// </summary>
    private Vector2 targetPosition;
    /// <summary>
    /// absolute position of the direction of the vector to target
    /// </summary>
    private Vector2 chargeDirection;
    /// <summary>
    /// Position of enemy before move
    /// </summary>
    private Vector2 startPosition;
    /// <summary>
    /// Sqr distance between start position and target position
    /// </summary>
    private float startToTargetSqrLength;


    /// <summary>
    /// Time FlyAround has run; movement is applied only once it exceeds chargeData.moveTimer.
    /// </summary>
    private float moveTimer = 0;
    private float attackStartDelay = 0;
    private bool charge = false;
    private FlyingChargeToPlayerData chargeData;
    /// <summary>
    /// Keeps ExitBehaviour to one run per attack; reset in OnAtkStart.
    /// </summary>
    private bool hasExit;
    private bool hitPlayer;
    /// <summary>
    /// Flipped before each pick, so successive charges aim at alternating sides of the player: the
    /// first pick uses -1, the next +1.
    /// </summary>
    private float lastSignXPosition = 1;
    /// <summary>
    /// Keeps the target point to one pick per attack.
    /// </summary>
    private bool fixTarget;

    #endregion

    #region MonoBehaviour

    #region AttackHandling

    #region DepretiatedAttackHandling

    #endregion

    #region difinitiveAttackHandling    

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);

        chargeData = data as FlyingChargeToPlayerData;

        hasExit = false;
        charge = true;

        if (chargeData.playSpecificAnimDuringFly)
        {
            fightComp.fightAnimator.Play(chargeData.chargeColsAnimationStateName);
            fightComp.animContr.PlayAnim(chargeData.chargeVisualAnimationStateName);
        }

    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        // A player with the same x as this object counts as on the left, so the sprite turns to
        // face negative x.
        if (playerDetect && playerDetect.CurrentTarget)
        {
            var flip = uturn.GetSpriteDirection();
            if (playerDetect.CurrentTarget.transform.position.x>transform.position.x)
            {
                if (flip<0)
                {
                    uturn.FlipCharacter(true);
                }
            }
            else
            {
                if (flip>=0)
                {
                    uturn.FlipCharacter(true);
                }
            }
        }
    }

    public override void OnAtkFixedUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkFixedUpdate(atkTime, duration, data);

        if (charge)
        {
            // Example: attackStartDelay 0.5 with fixedDeltaTime 0.02 means the counter, checked
            // before it grows, first exceeds 0.5 at 0.52, about the 27th fixed step.
            if (chargeData != null && attackStartDelay > chargeData.attackStartDelay)
            {
                if (!fixTarget)
                {
                    if (playerDetect && playerDetect.CurrentTarget)
                    {

                        // A player without a ControllerMovement behavior logs an error, and the
                        // pick is retried on the next fixed step.
                        if (playerDetect.CurrentTarget.TryGetSpecificBehavior(out lastTarget))
                        {
                            ChooseTargetPosition(chargeData);
                            fixTarget = true;
                        }
                        else
                        {
                            Magic.Helpers.MagicDebug.DebugLogError("Trygetspecific bahvior went wrong wf");
                        }
                    }
                }
                // Called even before a target is fixed; it returns at once while lastTarget is
                // null.
                FlyAround(lastTarget);
            }
            attackStartDelay += Time.fixedDeltaTime;
        }
        // Updated on every fixed step, charging or not; FlyAround reads the value from the step
        // before.
        hitPlayer = fightColEnumerator.ObjectsColliding.Count > 0;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        // The fight collider is turned off on every exit, even when ExitBehaviour already ran.
        fightCollider.gameObject.SetActive(false);

        if (!hasExit)
        {
            ExitBehaviour();
        }
    }
    #endregion

    #endregion

    #endregion
    #region Implementation
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (move == null)
        {
            move = controller.GetComponentInChildren<FlyControllerMovement>();
        }
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (playerDetect == null)
        {
            playerDetect = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
        if (fightComp == null)
        {
            fightComp = controller.GetComponentInChildren<FightComponent>();
        }
        if (animContr == null)
        {
            animContr = controller.GetComponentInChildren<ControllerAnimation>();
        }
        if (patternDetector == null)
        {
            patternDetector = controller.GetComponentInChildren<PatternDetector>();
        }
        if (fightCollider == null)
        {
            fightCollider = controller.GetComponentInChildren<FightCollider>();
        }
    }

    private void GoToTarget(Vector2 toTarget)
    {
        move.NormalMovement(toTarget.x, toTarget.y, chargeData.overrideSpeedX, chargeData.overrideSpeedY);
        uturn.MeshDirectionChoose(toTarget.x, toTarget.y, 1, false, false);
    }
    private void ChooseTargetPosition(FlyingChargeToPlayerData allData)
    {
        if (move && lastTarget && allData)
        {
            startPosition = move.GetControllerCenter();
            // Change de side forced because last pos is used
            lastSignXPosition *= -1;

            // Example: player center (10, 2), sign +1, X roll 2 and Y roll 1 give (12, 3); the
            // Vector3 sum loses its z when stored as a Vector2.
            targetPosition = lastTarget.GetControllerCenter() + Vector3.right * lastSignXPosition * Random.Range(allData.distXFromTarget.x, allData.distXFromTarget.y) + Vector3.up * Random.Range(allData.distYFromTarget.x, allData.distYFromTarget.y);
            // The direction is fixed once, so the charge flies a straight line to the point and
            // does not follow the player.
            chargeDirection = (targetPosition - (Vector2)move.GetControllerCenter())
           .normalized;
            // Stored squared so FlyAround can compare distances without square roots.
            startToTargetSqrLength = (targetPosition - startPosition).sqrMagnitude;

        }

    }


    public void FlyAround(ControllerMovement target)
    {
        if (!lastTarget)
        {
            return;
        }
        // Measured to the player's current center, not to the chosen point.
        Vector3 distToPlayer = lastTarget.GetControllerCenter() - move.GetControllerCenter();
        float sqrtMagEnemyStart = ((Vector2)move.GetControllerCenter() - startPosition).sqrMagnitude;

        // Only with stopAtTargetLastPos. Example: a start-to-target distance of 5 stores 25; after
        // 5.1 units of travel 26.01 > 25, so the charge stops.
        bool overpass = chargeData.stopAtTargetLastPos && (startToTargetSqrLength < sqrtMagEnemyStart || (chargeData.minDistToTarget * chargeData.minDistToTarget > distToPlayer.sqrMagnitude));
        // Ground and wall checks apply only when the charge is not set to stop at the chosen
        // point.
        bool knockedByGround = chargeData.stopAtTargetLastPos == false && CheckGround();
        bool stopDist = (chargeData.minDistToTarget * chargeData.minDistToTarget > distToPlayer.sqrMagnitude);

        // While a stop condition holds, this branch runs on every fixed step; ResetTrigger clears
        // chargeData, which keeps OnAtkFixedUpdate from calling FlyAround again.
        if (overpass || knockedByGround || stopDist || (chargeData.stopAtHitPlayer && hitPlayer))
        {
            if (chargeData.playSpecificAnimDuringFly)
            {
                fightComp.fightAnimator.SetTrigger(chargeData.endAnimTrigger);
                MagicUtility.RunAfter(ResetTrigger, 0.2f);
            }
            fightCollider.gameObject.SetActive(false);
            return;
        }
        else if (moveTimer > chargeData.moveTimer)
        {
            GoToTarget(chargeDirection);
        }

        moveTimer += Time.fixedDeltaTime;
    }

    public void ExitBehaviour()
    {
        if (hasExit == false)
        {
            lastTarget = null;
            charge = false;
            moveTimer = 0;
            attackStartDelay = 0;
            // Velocity is zeroed one fixed frame later, not at once.
            MagicUtility.RunAfterOneFixedFrame(() => { move.Velocity = Vector2.zero; });
            fightCollider.gameObject.SetActive(false);
            fixTarget = false;
            hasExit = true;
            startPosition = Vector2.zero;
            fightComp.OnAtkExit();
        }
    }

    public void ResetTrigger()
    {
        // The reset can be scheduled more than once during a stop; once chargeData is null, later
        // calls do nothing.
        if (chargeData)
        {
            fightComp.fightAnimator.ResetTrigger(chargeData.endAnimTrigger);
            chargeData = null;
        }
    }

    private bool CheckGround()
    {
        // Returns false while inside ground, so an enemy embedded in terrain is not stopped by it.
        if(patternDetector.IsInsideGround()) //Not perfomant
        {
            return false;
        }

        // A downward charge checks for ground below; a level or upward one checks the roof; the
        // wall check applies to both.
        if (chargeDirection.y < 0)
        {
            // Stop at ground
            if (patternDetector.HasGroundUnderSimple())
            {
                return true;
            }
        }
        else
        {
            if (patternDetector.IsHeadHittingRoof())//Fake roof otherwise
            {
                // Stop at ground
                return true;
            }
        }

        
        if (patternDetector.HasWallInFront())
        {
            return true;
        }


        return false;

    }

    #endregion
}

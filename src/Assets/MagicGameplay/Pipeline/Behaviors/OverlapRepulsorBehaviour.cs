/*
 * Pushes a user-controlled controller sideways every fixed step so it does not overlap other
 * controllers that carry an OverlapRepulsorCollider. CollidingEnumerator enter and exit events
 * fill controllerList with pooled ControllerInfo entries, one per other controller. OnFixedUpdate
 * refreshes each entry's small-repulsion state, picks the closest usable entry, and gets a
 * horizontal push from ApplyRepulsion. It then either adds that push to the user's movement or,
 * when blocked, replaces the horizontal movement with it. Virtual hooks let subclasses decide
 * which entries repulse, stay small or count as moving attacks. When the list is empty but the
 * enumerator still reports contacts, those contacts are entered again.
 */
using UnityEngine;
using Vexe.Runtime.Helpers.Pool;
using System.Collections.Generic;
using System;


public class OverlapRepulsorBehaviour : MagicBehavior, IOnEnable, IOnDisable, IOnFixedUpdate
{
    public UserControllableSimple userController;
    public CollidingEnumerator collidingEnumerator;
    public ClassicFightComponent fight;

    /// <summary>
    /// Multiplies the push of full-repulsion entries before it is clamped.
    /// </summary>
    public float hardRepulseRatio = 10f;
    /// <summary>
    /// Base cap on the push; the ratios below scale this cap by situation. With the defaults, the
    /// normal cap is 1 × 1 = 1 and the wrong-side cap is 10 × 1 = 10.
    /// </summary>
    public float maxRepulse = 1f;
    public float maxRepulseRatioIfWrongSide = 10f;
    public float maxRepulseRatioIfAttacking = 10f;
    public float maxRepulseRatioIfAttackingWithCollider = 10f;

    protected List<ControllerInfo> controllerList = new List<ControllerInfo>();
    /// <summary>
    /// Scratch list of the entries already tried during one OnFixedUpdate.
    /// </summary>
    protected List<ControllerInfo> excludeControllersBuffer = new List<ControllerInfo>();

    /// <summary>
    /// Static and shared by all instances; every entry removed from controllerList must be put back
    /// here.
    /// </summary>
    protected static ClassPool<ControllerInfo> controllerInfoPool = new ClassPool<ControllerInfo>(3);
    public class ControllerInfo
    {
        public MagicCustomController controller;
        public Collider2D collider;

        public OverlapRepulsorCollider repulser;
        /// <summary>
        /// When true, the push from ApplyRepulsion is used as is, with no hardRepulseRatio,
        /// clamping or blocking checks, and the entry is dropped once its bounds stop overlapping.
        /// </summary>
        public bool smallRepulsion { get; set; }
    }

    /// <summary>
    /// Set while one OnFixedUpdate evaluates a push and cleared right after the push is applied.
    /// </summary>
    protected bool isBlocked;
    public void Awake()
    {
        // Makes the enumerator report trigger contacts, since repulsor colliders may be triggers.
        collidingEnumerator.onTrigger = true;
    }

    public void OnEnableBehavior()
    {
        collidingEnumerator.StartCollidingEvent += OnColliderEnter;
        collidingEnumerator.ExitCollidingEvent += OnColliderExit;
    }

    public void OnDisableBehavior()
    {
        collidingEnumerator.StartCollidingEvent -= OnColliderEnter;
        collidingEnumerator.ExitCollidingEvent -= OnColliderExit;
    }

    /// <summary>
    /// Toggles the collider stored for each entry, which belongs to the other controller, not to
    /// this one.
    /// </summary>
    public void EnableRepulsorCollider(bool enable)
    {
        for (int i = 0; i < controllerList.Count; i++)
        {
            if (controllerList[i] != null && controllerList[i].collider != null)
            {
                controllerList[i].collider.enabled = enable;
            }
        }
    }

    private void OnColliderEnter(GameObject colObj, Collider2D colCollider)
    {
        if (!colObj || !colCollider) return;

        var otherController = colObj.GetComponentInParent<MagicCustomController>();
        if (otherController != null && !ContainsCollider(otherController))
        {
            var info = controllerInfoPool.GetNextAvailable();
            info.controller = otherController;
            info.collider = colCollider;
            info.smallRepulsion = false;
            info.repulser = null;

            // Controllers without an OverlapRepulsorCollider are put back into the pool and
            // ignored.
            otherController.TryGetSpecificBehavior(out info.repulser);

            if (info.repulser == null)
            {
                controllerInfoPool.PutBackAvailableSimple(info);
                return;
            }

            controllerList.Add(info);

            // The base NeedToSetSmallRepulse returns true, so every new entry starts small.
            if (info.repulser.AssociatedControllerIsDead() || NeedToSetSmallRepulse(info))
            {
                info.smallRepulsion = true;
            }

            // Applies a push in the same step as the contact instead of waiting for the next fixed
            // update.
            OnFixedUpdate();
        }
    }

    private void OnColliderExit(GameObject colObj)
    {
        if (!colObj) return;

        var otherController = colObj.GetComponentInParent<MagicCustomController>();
        if (otherController != null)
        {
            // Removes every entry for that controller, even if only one of its colliders left.
            RemoveCollider(otherController);
        }
    }

    private bool ContainsCollider(MagicCustomController colController)
    {
        for (int i = 0; i < controllerList.Count; i++)
        {
            if (controllerList[i].controller == colController)
            {
                return true;
            }
        }

        return false;
    }

    private void RemoveCollider(MagicCustomController colController)
    {
        for (int i = 0; i < controllerList.Count; i++)
        {
            if (controllerList[i].controller == colController)
            {
                controllerInfoPool.PutBackAvailableSimple(controllerList[i]);
                controllerList.RemoveAt(i);
                // Steps back so that the entry shifted into slot i is checked too.
                i--;
            }
        }
    }

    protected virtual bool NeedToSetSmallRepulse(ControllerInfo info)
    {
        return true;
    }

    protected virtual bool CanApplyRepulsion(ControllerInfo otherController)
    {
        return true;
    }

    protected virtual bool ShouldControllerInfoBlock(ControllerInfo otherController)
    {
        return true;
    }

    /// <summary>
    /// True when attacksBlockPlayer (evaluated for this controller) is on and the other fight
    /// component is attacking. If movingAttacksNeedActiveCollider is on for the other controller,
    /// at least one of its fight colliders must also be active. Any exception is logged and counts
    /// as false.
    /// </summary>
    protected bool IsAttacking(ControllerInfo info)
    {
        var returnValue = false;
        try
        {
            returnValue = info.repulser.allData.CurrentData.attacksBlockPlayer.GetValue(controller)
                && info.repulser.fight && info.repulser.fight.IsInAtk
                && (!info.repulser.allData.CurrentData.movingAttacksNeedActiveCollider.GetValue(info.repulser.controller)
                    || (info.repulser.fight.fightCol && info.repulser.fight.fightCol.AtLeastOneColActive()));
        }
        catch
        {
            Debug.LogError("IsAttacking issue OverlapRepulsorBehaviour");
        }

        return returnValue;
    }

    protected virtual bool IsInMovingAttack(ControllerInfo info)
    {
        return false;
    }

    public void OnFixedUpdate()
    {
        if (controllerList.Count > 0)
        {
            UpdateControllerList();

            excludeControllersBuffer.Clear();

            ControllerInfo info = null;

            int loopIteration = 0;

            // Tries up to 10 candidates from closest outward, excluding each one once tried and
            // skipping dead ones or ones refused by CanApplyRepulsion. It stops on the first
            // usable one, when none are left, or at the cap.
            while (info == null && controllerList.Count > excludeControllersBuffer.Count && loopIteration < 10) 
            {
                loopIteration++;
                info = GetClosestController(excludeControllersBuffer);
                if (info == null)
                    break;
                excludeControllersBuffer.Add(info);

                if (!CanApplyRepulsion(info) || info.repulser.AssociatedControllerIsDead()) 
                {
                    info = null; 
                }
            }

            if (info != null)
            {
                var repulseX = ApplyRepulsion(info);

                if (!info.smallRepulsion)
                {
                    var maxRepulseRatio = 1f;
                    // Positive when the other controller is to the right of this one.
                    var sign = info.repulser.move.GetControllerCenter().x - userController.movementHandler.GetControllerCenter().x;

                    if (info.repulser.allData.CurrentData.direction == OverlapRepulsorColliderData.RepulseDirectionType.OneDirection ||
                        ForceOnlyRepulseOneDir(info))
                    {
                        // -Sign(sign) points from the other controller toward this one. Example:
                        // other at x=5, self at x=3, so sign=2 and away is -1; if the repulser
                        // faces right, the push is positive, and this one is on the wrong side, so
                        // it is blocked with the larger cap.
                        if (-Mathf.Sign(sign) != Mathf.Sign(repulseX))
                        {
                            maxRepulseRatio = maxRepulseRatioIfWrongSide;
                            isBlocked = true;
                        }
                    }
                    else if (info.repulser.allData.CurrentData.direction == OverlapRepulsorColliderData.RepulseDirectionType.TwoDirection)
                    {
                        // Precedence is (attacking and facing this controller) or this controller
                        // attacking. Facing means the other's sprite direction equals the
                        // direction toward this one; no block is applied while dashing.
                        if (((IsInMovingAttack(info) || IsAttacking(info)) && -Mathf.Sign(sign) == info.repulser.uturn.GetSpriteDirection()
                            || fight.IsInAtk))
                        {
                            if (!userController.Statemachine.IsStateActive("Dash"))
                            {
                                if (HasColliderActive(info))
                                {
                                    maxRepulseRatio = maxRepulseRatioIfAttackingWithCollider;
                                }
                                else
                                {
                                    maxRepulseRatio = maxRepulseRatioIfAttacking;
                                }

                                isBlocked = true;
                            }
                        }
                    }

                    repulseX *= hardRepulseRatio;
                    // Example: a push of 0.3 × 10 = 3 against a cap of 1 × 1 becomes 1, keeping
                    // its sign.
                    repulseX = Mathf.Sign(repulseX) * Mathf.Min(Mathf.Abs(repulseX), maxRepulseRatio * maxRepulse);
                }

                // When blocked, the push replaces horizontal movement so input cannot walk
                // through; otherwise it is added to it.
                if (isBlocked)
                {
                    userController.movementHandler.SetHorizontalMovement(repulseX);
                    isBlocked = false;
                }
                else
                {
                    userController.movementHandler.AddMovement(new Vector2(repulseX, 0));
                }
            }
        } 
        else if (collidingEnumerator && collidingEnumerator.ObjectsColliding.Count > 0)
        {
            // Re-enters current contacts, for instance after entries were pruned or skipped while
            // still touching.
            for (int i = 0; i < collidingEnumerator.ObjectsColliding.Count && i < collidingEnumerator.ObjectsCollidingCol.Count; i++)
            {
                OnColliderEnter(collidingEnumerator.ObjectsColliding[i], collidingEnumerator.ObjectsCollidingCol[i]);
            }
        }
    }

    private bool HasColliderActive(ControllerInfo info)
    {
        // Same test as the collider part of IsAttacking, without the HandleBool switches.
        return info.repulser && info.repulser.fight && info.repulser.fight.IsInAtk
                && info.repulser.fight.fightCol && info.repulser.fight.fightCol.AtLeastOneColActive();
    }

    /// <summary>
    /// Small entries are dropped when dead or no longer overlapping; full ones leave only through
    /// an exit event. Each remaining entry is then set small to match NeedToSetSmallRepulse, and a
    /// dead controller is always set small.
    /// </summary>
    private void UpdateControllerList()
    {
        for (int i = 0; i < controllerList.Count; i++)
        {
            if (controllerList[i].smallRepulsion)
            {
                if (controllerList[i].repulser.AssociatedControllerIsDead() || !IsOverlapseStillActive(controllerList[i]))
                {
                    controllerInfoPool.PutBackAvailableSimple(controllerList[i]);
                    controllerList.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            if (controllerList[i].smallRepulsion && !NeedToSetSmallRepulse(controllerList[i]))
            {
                controllerList[i].smallRepulsion = false;
            }
            else if (NeedToSetSmallRepulse(controllerList[i]) && !controllerList[i].smallRepulsion
                    || controllerList[i].repulser.AssociatedControllerIsDead())
            {
                controllerList[i].smallRepulsion = true;
            }
        }
    }

    /// <summary>
    /// Picks the smallest horizontal center distance. A small-repulsion entry also replaces an
    /// already chosen full one even if it is farther, so the result can depend on list order.
    /// </summary>
    private ControllerInfo GetClosestController(List<ControllerInfo> exclude)
    {
        ControllerInfo closestController = null;
        var closestDist = float.MaxValue;

        for (int i = 0; i < controllerList.Count; i++)
        {
            if (exclude.Contains(controllerList[i]))
                continue;

            // Entries without a movement component have no center and are skipped.
            if (!controllerList[i].repulser.move)
                continue;

            var dist = Mathf.Abs(controllerList[i].repulser.move.GetControllerCenter().x - userController.movementHandler.GetControllerCenter().x);
            if (dist < closestDist || (closestController != null && controllerList[i].smallRepulsion && !closestController.smallRepulsion))
            {
                closestDist = dist;
                closestController = controllerList[i];
            }
        }

        return closestController;
    }

    Bounds tempUserBounds;
    Bounds tempContactBounds;
    /// <summary>
    /// checkBounds is false only when a caller opts out; the only caller here uses the default.
    /// </summary>
    private bool IsOverlapseStillActive(ControllerInfo info, bool checkBounds = true)
    {
        if(!info.controller.gameObject.activeInHierarchy || info.repulser == null)
        {
            return false;
        }

        if (checkBounds)
        {
            tempUserBounds = collidingEnumerator.MyCol.bounds;
            // Depth is padded by 10 so 2D colliders at different z still intersect, and the
            // contact is 0.1 taller so touching edges count.
            tempUserBounds.size += Vector3.forward * 10;

            tempContactBounds = info.collider.bounds;
            tempContactBounds.size += Vector3.forward * 10;
            tempContactBounds.size += Vector3.up * 0.1f;
            

            if (!tempContactBounds.Intersects(tempUserBounds))
            {
                return false;
            }
        }

        return true;
    }

    protected virtual float ApplyRepulsion(ControllerInfo otherController, float forceOneDirection = 0.0f)
    {
        // Half widths summed: the center distance at which the two colliders just touch.
        var totalLength = otherController.collider.bounds.size.x / 2f + collidingEnumerator.MyCol.bounds.size.x / 2f;

        var distX = otherController.repulser.move.GetControllerCenter().x - userController.movementHandler.GetControllerCenter().x;
        var repulseX = 0f;

        // Example: half widths 0.5 and 0.5 give a totalLength of 1; at distX 0.25 the curve is
        // read at 0.75, and at distX 1 or more it is read at 0.
        var force = otherController.repulser.allData.CurrentData.repulsionOverDistance.Evaluate(1f - Mathf.Min(Mathf.Abs(distX), totalLength) / totalLength);

        if (forceOneDirection != 0)
        {
            repulseX = forceOneDirection;
        }
        else
        {
            repulseX = GetRepulsorDirection(otherController);
        }

        // A zero direction falls back to pushing right.
        if (repulseX == 0)
        {
            repulseX = 1.0f;
        }

        // A push that is not directed away from the other center uses the curve at full overlap,
        // the strongest value at the curve's end.
        if (-Mathf.Sign(distX) != repulseX)
        {
            force = otherController.repulser.allData.CurrentData.repulsionOverDistance.Evaluate(1f);
        }

        return repulseX * force * otherController.repulser.allData.CurrentData.repulsionForce;
    }

    /// <summary>
    /// Returns the repulser's sprite direction for one-way repulsors (negated when
    /// repulseBackInsteadOfFront is on), or the direction away from its center for two-way ones.
    /// Mathf.Sign(0) is 1, so centers that line up push left.
    /// </summary>
    protected float GetRepulsorDirection(ControllerInfo otherController)
    {
        var direction = 0f;

        var sign = otherController.repulser.move.GetControllerCenter().x - userController.movementHandler.GetControllerCenter().x;
        if (otherController.repulser.allData.CurrentData.direction == OverlapRepulsorColliderData.RepulseDirectionType.OneDirection || ForceOnlyRepulseOneDir(otherController))
        {
            if (otherController.repulser.allData.CurrentData.repulseBackInsteadOfFront.GetValue(otherController.controller))
            {
                direction = -otherController.repulser.uturn.GetSpriteDirection();
            }
            else
            {
                direction = otherController.repulser.uturn.GetSpriteDirection();
            }
        }
        else if (otherController.repulser.allData.CurrentData.direction == OverlapRepulsorColliderData.RepulseDirectionType.TwoDirection)
        {
            direction = -Mathf.Sign(sign);
        }

        return direction;
    }

    /// <summary>
    /// Hook that treats two-way repulsors as one-way; the base never does.
    /// </summary>
    protected virtual bool ForceOnlyRepulseOneDir(ControllerInfo otherController)
    {
        return false;
    }

    protected override void LinkAllDependencies()
    {
        if (userController == null)
        {
            userController = controller.gameObject.GetComponentInChildren<UserControllableSimple>();
        }
        if(fight == null)
        {
            fight = controller.gameObject.GetComponentInChildren<ClassicFightComponent>();
        }
    }
}

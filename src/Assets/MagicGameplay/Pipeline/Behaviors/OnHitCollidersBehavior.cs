/*
 * Ends a controller's life when one of its trigger listeners touches something on the ground
 * layer, a collider on the receiver layer, or its own root, depending on the OnHitCollidersData
 * that the current flags select. OnEnableBehavior subscribes to the collision and trigger events
 * of each listener, and both events lead into ReactOnTrigger. ReactOnTrigger filters out forbidden
 * tags and effector colliders, works out what kind of hit it is, runs the matching GameAction
 * list, and then schedules DestroyObject one fixed frame later. pendingDestroy ignores any further
 * hits until the behavior is enabled again. DestroyObject either sends a lethal touch to the
 * DamageReceiver or releases the pooled object, optionally after a delay.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class OnHitCollidersBehavior : MagicBehavior, IFlagable, IOnEnable, IOnDisable
{
    [Serializable]
    public class Couple : FlagDataCouple<OnHitCollidersData>
    {
    }

    [Serializable]
    public class FlagToData : FlagToDataList<OnHitCollidersData, Couple>
    {
    }

    public FlagToData allData = new FlagToData();

    public ControllerAnimation anim;
    public BaseControllerMovement move;

    public FightComponent fightComp;
    public DamageReceiver receiver;

    public List<TriggerListener> triggerListeners = new List<TriggerListener>();

    /// <summary>
    /// Colliders whose collisions with each listener are turned back on with
    /// Physics2D.IgnoreCollision(..., false) when the behavior is disabled; the list is then
    /// cleared.
    /// </summary>
    private List<Collider2D> ignoredCollider = new List<Collider2D>();

    /// <summary>
    /// Reset in OnEnableBehavior, so a pooled object that is reused reacts to hits again.
    /// </summary>
    private bool pendingDestroy;

    /// <summary>
    /// Each dependency is searched for under the controller only when it was not already assigned.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }

        if (fightComp == null)
        {
            fightComp = controller.GetComponentInChildren<FightComponent>();
        }

        if (receiver == null)
        {
            receiver = controller.GetComponentInChildren<DamageReceiver>();
        }
    }

    public void OnEnableBehavior()
    {
        pendingDestroy = false;

        // OnDisableBehavior unsubscribes by walking this same list, so listeners added or removed
        // while enabled would stay subscribed or never be unsubscribed.
        for (var i = 0; i < triggerListeners.Count; i++)
        {
            triggerListeners[i].OnCollisionEnter += ReactOnCol;
            triggerListeners[i].OnTriggerEnter += ReactOnTrigger;
        }
    }

    public void OnDisableBehavior()
    {
        for (var i = 0; i < triggerListeners.Count; i++)
        {
            triggerListeners[i].OnCollisionEnter -= ReactOnCol;
            triggerListeners[i].OnTriggerEnter -= ReactOnTrigger;

            var c = triggerListeners[i].GetComponent<Collider2D>();
            for (var j = 0; j < ignoredCollider.Count; j++)
            {
                Physics2D.IgnoreCollision(c, ignoredCollider[j], false);
            }
        }

        ignoredCollider.Clear();
    }

    public void DestroyObject()
    {
        // The animation is started before the object is killed or released.
        if (anim && !string.IsNullOrEmpty(allData.CurrentData.animToPlayOnDestroy))
        {
            anim.PlayAnim(allData.CurrentData.animToPlayOnDestroy);
        }

        if (controller != null && controller.gameObject != null)
        {
            // With a receiver, destruction becomes a 999-damage touch from this fightComp, not a
            // pool release here; waitBeforeEffectiveDestroy is not used on this branch.
            if (receiver)
            {
                receiver.OnTouch(null, 999.0f, new ContactPoint2D(), fightComp, null);
            }
            else if (allData.CurrentData.waitBeforeEffectiveDestroy > 0.0f)
            {
                Magic.Helpers.MagicUtility.RunAfter(() => { PoolManager.Release(controller.pooled); },
                    allData.CurrentData.waitBeforeEffectiveDestroy);
            }
            else
            {
                PoolManager.Release(controller.pooled);
            }
        } 
        else
        {
            // Without a controller, the whole root hierarchy is destroyed at once.
            DestroyImmediate(transform.root.gameObject);
        }
    }

    private void PlayAction(GameAction[] actionList, Collision2D col = null)
    {
        if (actionList == null)
            return;

        // An OnHitAction gets the receiver, fightComp, its controller and the first contact point
        // (an empty ContactPoint2D for trigger hits). Every other action, and every action when
        // fightComp is missing, gets this behavior.
        for (var i = 0; i < actionList.Length; i++)
        {
            if (fightComp && actionList[i] is OnHitAction)
            {
                (actionList[i] as OnHitAction).Action(receiver, fightComp, fightComp?.controller, col != null ? col.GetContact(0) : new ContactPoint2D());
            }
            else
            {
                actionList[i].Action(this);
            }
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Matches the one-argument trigger event; trigger hits carry no Collision2D.
    /// </summary>
    public void ReactOnTrigger(Collider2D col)
    {
        ReactOnTrigger(col, null);
    }

    public void ReactOnTrigger(Collider2D col, Collision2D collision = null)
    {
        if (pendingDestroy) return;
        
        // && binds tighter than ||, so the hit is skipped when the tag mask is on and the tag is
        // listed, or when effector colliders are excluded and this one is used by an effector.
        if (allData.CurrentData.forbiddenTagMask && allData.CurrentData.forbiddenTags.ContainsCustom(col.tag) ||
            (allData.CurrentData.onlyNotUsedByEffectors && col.usedByEffector))
        {
            return;
        }

        var willNeedDestroy = false;

        switch (allData.CurrentData.destroyOnHit)
        {
            case OnHitCollidersData.DestroyOnHitBehavior.Ground:
                willNeedDestroy = IsGround(col);
                if (willNeedDestroy)
                    PlayAction(allData.CurrentData.actionOnDestroyOnGround, collision);
                break;
            case OnHitCollidersData.DestroyOnHitBehavior.Enemies:
                willNeedDestroy = IsEnemy(col);
                if (willNeedDestroy)
                    PlayAction(allData.CurrentData.actionOnDestroyOnEnemy, collision);
                break;
            case OnHitCollidersData.DestroyOnHitBehavior.Both:
            // Both variants check the ground first; only BothAndYourself lets a receiver under
            // this controller's own root count as an enemy.
            case OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself:
                if (IsGround(col))
                {
                    willNeedDestroy = true;
                    PlayAction(allData.CurrentData.actionOnDestroyOnGround, collision);
                }
                else
                {
                    if (IsEnemy(col, allData.CurrentData.destroyOnHit == OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself))
                    {
                        willNeedDestroy = true;
                        PlayAction(allData.CurrentData.actionOnDestroyOnEnemy, collision);
                    }
                }

                break;
            // A hit on this controller's own root runs the enemy action list.
            case OnHitCollidersData.DestroyOnHitBehavior.GroundAndYourself:
                if (IsGround(col))
                {
                    willNeedDestroy = true;
                    PlayAction(allData.CurrentData.actionOnDestroyOnGround, collision);
                }
                else if (IsSelf(col))
                {
                    willNeedDestroy = true;
                    PlayAction(allData.CurrentData.actionOnDestroyOnEnemy, collision);
                }

                break;
            case OnHitCollidersData.DestroyOnHitBehavior.None:
            default:
                break;
        }

        if (willNeedDestroy)
        {
            // Destruction is deferred by one fixed frame, while the flag is set at once, so any
            // other hits before then return early.
            MagicUtility.RunAfterOneFixedFrame(DestroyObject);
            pendingDestroy = true;
        }
    }

    public void ReactOnCol(Collision2D col)
    {
        // Reacts to the other collider in the collision and passes the collision on for its
        // contact point.
        ReactOnTrigger(col.collider, col);
    }

    /// <summary>
    /// A collider counts as an enemy when it is on the "Receiver" layer and its root is not the
    /// controller's transform, unless includeYourself is set.
    /// </summary>
    private bool IsEnemy(Collider2D col, bool includeYourself = false)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Receiver"))
        {
            if (includeYourself || col.transform.root != controller.transform)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No layer check: any collider under this controller's root counts.
    /// </summary>
    bool IsSelf(Collider2D col)
    {
        return col.transform.root == controller.transform;
    }

    static bool IsGround(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            return true;
        }

        return false;
    }
}

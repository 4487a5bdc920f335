/*
 * Makes a homing projectile fly out, hit once, then home back to its attacker. InitProjectile
 * subscribes to the fight collider's hit and block events and sets the LAUNCHING state. The first
 * hit on a damage receiver is recorded; the movement then targets the attacker, the collider
 * switches to the Player type with zero damage, and onFirstHitActions run. A later hit while
 * RETURNING runs onSecondHitActions and unsubscribes the hit handler. A block can destroy the
 * projectile, and OnDisable removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.Lib;
using UnityEngine;

public class HomingBoomerangProjectileBehaviour : HomingProjectileBehaviour
{
    private void OnDisable()
    {
        FightCollider fightCollider = this.fightCollider;
        // Delegate.Remove matches on method and target, so the newly built delegate removes the
        // one added in InitProjectile.
        fightCollider.OnHitSomething = (Action<Collider2D, DamageReceiver>)Delegate.Remove(fightCollider.OnHitSomething, new Action<Collider2D, DamageReceiver>(this.OnTargetHit));
        this.fightCollider.OnBlock -= this.OnBlock;
    }

    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        FightCollider fightCollider = this.fightCollider;
        fightCollider.OnHitSomething = (Action<Collider2D, DamageReceiver>)Delegate.Combine(fightCollider.OnHitSomething, new Action<Collider2D, DamageReceiver>(this.OnTargetHit));
        this.fightCollider.OnBlock += this.OnBlock;
        this.state = HomingBoomerangProjectileBehaviour.EState.LAUNCHING;
    }

    private void OnTargetHit(Collider2D collider, DamageReceiver damageReceiver)
    {
        // Hits that carry no damage receiver are ignored.
        bool hasReceiver = !(damageReceiver == null);
        if (hasReceiver)
        {
            HomingBoomerangProjectileBehaviour.EState currentState = this.state;
            if (currentState != HomingBoomerangProjectileBehaviour.EState.LAUNCHING)
            {
                if (currentState == HomingBoomerangProjectileBehaviour.EState.RETURNING)
                {
                    this.ExecuteActions(this.data.onSecondHitActions);
                    FightCollider fightCollider = this.fightCollider;
                    // Unsubscribing here makes the return hit the last one this behaviour handles.
                    fightCollider.OnHitSomething = (Action<Collider2D, DamageReceiver>)Delegate.Remove(fightCollider.OnHitSomething, new Action<Collider2D, DamageReceiver>(this.OnTargetHit));
                }
            }
            else
            {
                // The hit is recorded and the state set to RETURNING before the first-hit actions
                // run, so they see both.
                this.currentHittedTarget.Init(collider, damageReceiver);
                this.ReturnToLauncher();
                this.ExecuteActions(this.data.onFirstHitActions);
            }
        }
    }

    /// <summary>
    /// Runs the destroy behavior's enemy-destroy actions and then destroys the object; with
    /// destroyOnBlock false, a block does nothing here.
    /// </summary>
    private void OnBlock()
    {
        bool destroyOnBlock = this.data.destroyOnBlock;
        if (destroyOnBlock)
        {
            GameAction[] actionOnDestroyOnEnemy = this.destroyB.allData.CurrentData.actionOnDestroyOnEnemy;
            if (actionOnDestroyOnEnemy != null)
            {
                actionOnDestroyOnEnemy.Execute(this, null);
            }
            this.destroyB.DestroyObject();
        }
    }

    /// <summary>
    /// Faces from the projectile's bottom point toward the attacker's center; for example, bottom
    /// (0, 0) and center (3, 4) face along (0.6, 0.8). It then switches the collider type and
    /// zeroes its damage before marking RETURNING.
    /// </summary>
    private void ReturnToLauncher()
    {
        Vector2 bottom = this.move.GetControllerBottom(false);
        Vector2 toLauncher = (Vector2)this.AttackerFightComp.GetCenterOfController() - bottom;
        this.move.SetTarget(this.AttackerFightComp.transform, this.AttackerFightComp.controller);
        this.controller.Transform.rotation = Quaternion.Euler(0f, 0f, MagicGeometry.AngleFromVector2(toLauncher.normalized, true));
        this.fightCollider.ChangeCurrentColType(FightColliderIgnoreManager.ColType.Player);
        this.fightCollider.CurrentDamage = 0f;
        this.state = HomingBoomerangProjectileBehaviour.EState.RETURNING;
    }

    public void DeflectProjectile()
    {
        // A deflection sends the projectile home without recording a target or running hit
        // actions.
        this.ReturnToLauncher();
    }

    /// <summary>
    /// A null list is skipped, and each action receives this behaviour.
    /// </summary>
    private void ExecuteActions(List<GameAction> actions)
    {
        bool noActions = actions == null;
        if (!noActions)
        {
            foreach (GameAction gameAction in actions)
            {
                gameAction.Action(this);
            }
        }
    }

    public HomingBoomerangProjectileBehaviourData data;

    public HomingBoomerangProjectileBehaviour.HittedTarget currentHittedTarget = new HomingBoomerangProjectileBehaviour.HittedTarget();

    /// <summary>
    /// Starts as LAUNCHING, the first enum value, and InitProjectile also sets it.
    /// </summary>
    private HomingBoomerangProjectileBehaviour.EState state;

    /// <summary>
    /// Record of the first hit; damages holds the receiver's LastReceivedDamage at the moment of
    /// that hit.
    /// </summary>
    public class HittedTarget
    {
        public void Init(Collider2D col, DamageReceiver dmgR)
        {
            this.collider = col;
            this.damageReceiver = dmgR;
            this.damages = this.damageReceiver.LastReceivedDamage;
        }

        public float damages;

        public Collider2D collider;

        public DamageReceiver damageReceiver;
    }

    public enum EState
    {
        LAUNCHING,
        RETURNING
    }
}

/*
 * Base for pooled projectiles. InitProjectile passes the attacker, damage and weapon flag to the
 * fight collider and destroy behaviour, runs the directional action, raises OnInit and tells the
 * attacker a projectile was spawned. Each OnUpdate ticks the modifiers added through AddModifier.
 * OnPrePool records the collider handler's local rotation, and OnRelease restores it and detaches
 * the projectile. CheckScale turns or mirrors the projectile to face a direction.
 */
using Cinemachine;
using UnityEngine;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections;
using System;
using MagicEnums;

public abstract class ProjectileBehavior : MagicBehavior, IPooled, IOnUpdate
{
    public bool scaleIsImmutable = false;
    public bool useScaleXInsteadOfRotation = false;
    public FightCollider fightCollider;
    public ProjectileDestroyBehavior destroyB;
    public OnHitAction directionalAction;
    /// <summary>
    /// Cached null check, set in Start and refreshed in every InitProjectile.
    /// </summary>
    private bool isdirectionalActionNotNull;

    private Quaternion initialRotation;
    public bool checkYScale = true;
    public bool canBeDeflected = true;
    public bool takeCasterApplyDamageActions = true;
    public Attack UsedAtk { get; set; }
    public Vector2 Dir { get; set; }

    /// <summary>
    /// Cleared at the start of InitProjectile and in OnPrePool, so modifiers must be added after
    /// InitProjectile or they are dropped.
    /// </summary>
    private List<ProjectileModifier> modifiers = new List<ProjectileModifier>();
    public event Action OnInit;

    void Start()
    {
        isdirectionalActionNotNull = directionalAction != null;
    }

    protected override void LinkAllDependencies()
    {
        // Falls back to a child search only when nothing was assigned in the inspector.
        if (fightCollider == null)
        {
            fightCollider = controller.GetComponentInChildren<FightCollider>();
        }

        if (destroyB == null)
        {
            destroyB = controller.GetComponentInChildren<ProjectileDestroyBehavior>();
        }
    }

    public void AddModifier(ProjectileModifierData modifierData)
    {
        modifiers.Add(modifierData.AcquireInstance(this));
    }

    public virtual void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        modifiers.Clear();

        if (destroyB)
        {
            destroyB.SetSpawnerParent(attacker?.controller);
        }

        if (fightCollider)
        {
            fightCollider.ChangeFightComponent(attacker);
            fightCollider.CurrentDamage = dmg;
            fightCollider.WeaponUsedFlag = weaponUsed;
        }

        // Copies permanent damage only when the projectile has PermanentDamageOnProjectile and the
        // attacker has AddPermanentDamageBehaviour; a null attacker short-circuits before its
        // controller is read.
        if (controller.TryGetSpecificBehavior(out PermanentDamageOnProjectile damageOnHit) && attacker != null && attacker.controller.TryGetSpecificBehavior(out AddPermanentDamageBehaviour addPermanent))
        {
            damageOnHit.PermanentDamageAmount = addPermanent.PermanentDamageFromAtk;
        }

        UsedAtk = usedAtk;

        isdirectionalActionNotNull = directionalAction != null;
        if (isdirectionalActionNotNull)
        {
            directionalAction.Action(direction);
        }

        // OnInit handlers and the attacker callback run before Dir is assigned, so reading Dir
        // there gives the previous value.
        OnInit?.Invoke();
        attacker?.OnProjectileSpawned(this);
        Dir = direction;
    }

    public virtual void OnUpdate()
    {
        foreach (ProjectileModifier modifier in modifiers)
        {
            modifier.OnUpdate(Time.deltaTime);
        }
    }

    public virtual void SetSpecialAngle(float angle)
    {

    }

    /// <summary>
    /// The attacker must be non-null, since its controller is read directly.
    /// </summary>
    public virtual void SetParent(FightComponent attacker, bool worldPosStay = true)
    {
        controller.Transform.SetParent(attacker.controller.Transform, worldPosStay);
    }

    public virtual void SetNoParent()
    {
        controller.Transform.SetParent(null);
    }

    #region Pool
    public void OnInstantiate()
    {
        //nothing
    }
    #endregion Pool

    #region AuxFunctions
    public void CheckScale(Vector2 direction)
    {
        CheckXScaleAndRotation(direction);
        CheckYScale(direction);
    }
    #endregion

    #region Pool
    public IEnumerator OnPrePool()
    {
        modifiers.Clear();
        if (controller.allCollidersHandler)
        {
            initialRotation = controller.allCollidersHandler.transform.localRotation;
        }
        yield return MagicSlicer.ReturnInstant;
    }

    public void OnRelease()
    {
        if (controller.allCollidersHandler)
        {
            controller.allCollidersHandler.transform.localRotation = initialRotation;
        }
        SetNoParent();
    }
    #endregion

    protected void CheckYScale(Vector2 direction)
    {
        if (checkYScale)
        {
            float angle = Magic.Helpers.MagicGeometry.AngleFromVector2(direction.normalized, false);
            float restore = controller.transform.localScale.y;
            // Flips the Y scale when its sign disagrees with the facing side: a positive Y while
            // the angle is beyond ±90 (pointing left) or a negative Y while within. For example, Y
            // scale 2 with angle 135 becomes -2, and a later angle of 0 turns it back to 2.
            if (restore > 0 && (angle < -90 || 90 < angle) || restore < 0 && -90 < angle && angle < 90)
            {
                restore *= -1;
            }
            controller.transform.localScale = new Vector3(controller.transform.localScale.x, restore, controller.transform.localScale.z);
        }
    }

    protected void CheckXScaleAndRotation(Vector2 direction)
    {
        float angle = Magic.Helpers.MagicGeometry.AngleFromVector2(direction.normalized, true);
        if (useScaleXInsteadOfRotation)
        {
            Vector3 s = controller.Transform.localScale;
            // Replaces X scale with exactly -1 or 1, discarding its magnitude; angles beyond ±90
            // mirror it.
            s.x = Mathf.Abs(angle) > 90 ? -1 : 1;
            controller.Transform.localScale = s;
            return;
        }
        // Without mirroring, the world rotation is set around Z to the angle, replacing any
        // previous rotation.
        controller.Transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }
}

/*
 * Per-attack settings for a projectile shot, linked to ProjectileAttackBehavior through the unique
 * id and neededBehavior. EffectiveDoShoot reads its spawn delay, offset, spawn index, parenting
 * rules, modifier lists and facing options.
 */
using System;
using System.Collections.Generic;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class ProjectileAttackData : AttackSubBehaviorData, IShootAtkData
{
    public override int uniqueID => 2; //the unique id correspond to the behavior linked to it
    public override Type neededBehavior => typeof(ProjectileAttackBehavior);


    [Space]
    [Tooltip("Is this attack direction affect controller direction (uturn).")]
    public bool affectControllerDirection = true;
    /// <summary>
    /// Zero or less fires on attack start. Otherwise this is how much attack time passes before the
    /// shot.
    /// </summary>
    public float timeOffsetBeforeSpawn = 0;
    public Vector2 offest = new Vector2(0, 0f);
    public bool unsetParentAtUturn = false;
    public bool SetParentOnSpawn = false;
    public int projectileSpawnPosIndex = 0;
    [Space]
    public List<ProjectileSpawnModifier> modifiers = new List<ProjectileSpawnModifier>();
    
    [Space]
    public List<ProjectileModifierData> genericModifiers = new List<ProjectileModifierData>();
    public bool isFakeAttack = false;

    public bool considerUturnForPositionOffset;
    public bool doNotTakeRotationForDir;
}

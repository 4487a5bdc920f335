/*
 * Configures a multiple-projectile shot: flags for direction, facing, spawn position and
 * targeting, modifier lists applied to every projectile, and a per-projectile list of spawn groups
 * read by MultipleProjectileAttackBehavior. The initial and per-projectile offset fields feed
 * Populate, which writes cumulative time, position and angle offsets into the first
 * projectilesToPopulate entries of that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//AttackSubBehaviorData to configure the behavior of the projectile(s) to shoot and add in an attack
public class MultipleProjectileAttackData : AttackSubBehaviorData, IShootAtkData
{
    #region Variables
    /// <summary>
    /// When true, exiting the attack cancels pending projectiles, and FreezeAttack pauses them.
    /// </summary>
    public bool stopAtkOnExit = true;
    
    public bool unsetParentAtUturn;
    public bool changeSpawnPositionDependingOnDirFromMofifiers;
    [Tooltip("when true even if the player moved the projectile will spawn at the same position")]
    public bool saveSpawnPositionAtStart;
    public List<ProjectileSpawnModifier> modifiersAtStart;

    [TooltipAttribute("Is this attack direction affect controller direction (uturn)?")]
    public bool affectControllerDirection = true;

    [TooltipAttribute("Click on 'Populate' button to fill all the projectile list with time and angle offset datas below for each one.")]
    public int projectilesToPopulate = 5;

    public override int uniqueID => 16;
    /// <summary>
    /// Names the behavior type that runs this data.
    /// </summary>
    public override Type neededBehavior => typeof(MultipleProjectileAttackBehavior);

    [Space]
    public bool keepUturnAtStartAtk;
    public bool useFightColliderUTurn;
    public bool useSpawnerUTurn;
    public bool spawnDirectionFollowsRotation;
    [Tooltip("At 0 offset, the projectile will spawn with the LOCAL item's right direction")]
    public float startAngleOffset;
    public bool isFakeAttack;

    public bool needToOverrideWeaponFlag;
    public Flag overridedWeaponFlag;

    /// <summary>
    /// Spawn point index passed to the shoot target when the position is not saved at start.
    /// </summary>
    public int projectileSpawnPosIndex;
    public bool onlySpawnProjIfHasTarget;

    public bool processGlobalModifiersBefore;
    public List<ProjectileSpawnModifier> globalModifiers;
    public List<ProjectileModifierData> globalGenericModifiers;

    [Space]
    public float initialTimeOffsetBeforeSpawn;

    [Space]
    public Vector2 initialPositionOffset;
    public float initialAngleOffset;

    public float projectileTimeOffsetBeforeSpawn;

    [Space]
    public Vector2 projectilePositionOffset;
    public bool considerUturnForPositionOffset;
    public float projectileAngleOffset;

    [Tooltip("If true, apply this angle offset last")]
    public bool projectileApplyAngleOffsetLast;

    /// <summary>
    /// Order matters: only neighbouring entries with equal timeOffsetBeforeSpawn fire together.
    /// </summary>
    public List<ProjectileSpawnModifierGroup> projectileListWithModifiers = new List<ProjectileSpawnModifierGroup>();
    #endregion

    void CleanProjectileList()
    {
    }

    /// <summary>
    /// Gives values in the 'projectileList' based on the 'projectilesToPopulate' value.
    /// </summary>
    private void Populate()
    {
        Vector2 positionOffsetTotal = new Vector2();
        float angleOfsetTotal = 0;
        float timeOffsetTotal = 0;
        for (int i = 0; i < projectilesToPopulate; i++)
        {
            if (i > 0)
            {
                positionOffsetTotal += projectilePositionOffset;
                angleOfsetTotal += projectileAngleOffset;
                timeOffsetTotal += projectileTimeOffsetBeforeSpawn;
            }

            //if we have values in the list, we update them
            if (i < projectileListWithModifiers.Count)
            {
                projectileListWithModifiers[i].timeOffsetBeforeSpawn = initialTimeOffsetBeforeSpawn + timeOffsetTotal;
                projectileListWithModifiers[i].positionOffset = initialPositionOffset + positionOffsetTotal;
                projectileListWithModifiers[i].angleOffset = initialAngleOffset + angleOfsetTotal;
                projectileListWithModifiers[i].applyAngleOffsetLast = projectileApplyAngleOffsetLast;
                projectileListWithModifiers[i].considerUturnForPositionOffset = considerUturnForPositionOffset;
            }

            //else we add new ones
            else
            {
                var newProjData = new ProjectileSpawnModifierGroup();
                
                newProjData.timeOffsetBeforeSpawn = initialTimeOffsetBeforeSpawn + timeOffsetTotal;
                newProjData.positionOffset = initialPositionOffset + positionOffsetTotal;
                newProjData.angleOffset = initialAngleOffset + angleOfsetTotal;
                newProjData.applyAngleOffsetLast = projectileApplyAngleOffsetLast;
                newProjData.considerUturnForPositionOffset = considerUturnForPositionOffset;

                projectileListWithModifiers.Add(newProjData);
            }
        }        
    }    
}

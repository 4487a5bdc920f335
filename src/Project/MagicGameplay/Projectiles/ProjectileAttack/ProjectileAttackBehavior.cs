/*
 * Turns attack starts into projectile shots, fired either at once or after a per-attack delay
 * measured in attack time. Each shot request comes from a small pool and waits in classicData. It
 * goes back to the pool when fired, or on attack exit if it never fired. EffectiveDoShoot takes
 * the direction from ShootTargetManager, may turn the character, and lets spawn modifiers change
 * direction and position. It then spawns and initializes the projectile and applies generic
 * modifiers and parenting. The waitBetweenShoot animator bool stays on while a delayed shot waits
 * and is turned off when shooting or exiting.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Helpers;

public class ProjectileAttackBehavior : GenericAttackBehavior, IShootAttackBehavior
{
    /// <summary>
    /// One pending shot: what to spawn, its data, its attack and an extra angle in degrees.
    /// </summary>
    public class ProjectileToSpawn
    {
        public MagicAsset toSpawn;
        public ProjectileAttackData data;
        public Attack atk;
        public float angleOffset;
    }

    private List<ProjectileToSpawn> classicData = new List<ProjectileToSpawn>();
    /// <summary>
    /// Request objects are reused through this pool and returned after firing or on exit.
    /// </summary>
    private ClassPool<ProjectileToSpawn> pool = new ClassPool<ProjectileToSpawn>(5, false);

    public FightComponent fightComp;
    public ShootTargetManager shootTarget;
    public StickOnWallHandler stickWall;
    public UturnHandler uturn;

    /// <summary>
    /// One-shot angle offset set by DoAdditionnalShoot and cleared by the next OnAtkStart.
    /// </summary>
    float overrideNextAngleOffset = 0;

    /// <summary>
    /// Called with each spawned projectile's controller before the projectile is initialized.
    /// </summary>
    public System.Action<MagicCustomController> toDoOnProjectileShoot;
    
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (uturn == null)
        {
            uturn = controller.transform.GetComponentInChildren<UturnHandler>();
        }

        if (fightComp == null)
        {
            fightComp = controller.transform.GetComponentInChildren<FightComponent>();
        }

        if (shootTarget == null)
        {
            shootTarget = controller.transform.GetComponentInChildren<ShootTargetManager>();
        }

        if (stickWall == null)
        {
            stickWall = controller.transform.GetComponentInChildren<StickOnWallHandler>();
        }
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        fightComp.animContr.SetBool(AnimToHashCode.waitBetweenShoot, false);
        // Requests still waiting for their delay are dropped and returned to the pool.
        if (classicData.Count > 0)
        {
            for (int i = 0; i < classicData.Count; i++)
            {
                pool.PutBackAvailable(classicData[i]);
            }

            classicData.Clear();
        }
    }

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        // Any exception while queuing or shooting is logged and not rethrown.
        try
        {
            ProjectileToSpawn newProj = pool.GetNextAvailable();
            newProj.data = data as ProjectileAttackData;
            newProj.atk = atk;
            newProj.toSpawn = shootTarget.bulletToShoot;
            newProj.angleOffset = overrideNextAngleOffset;
            // Cleared right after it is read, so the offset applies to this shot only.
            overrideNextAngleOffset = 0;
            if (shootTarget.bulletToShoot == null)
                MagicDebug.DebugLogError("OnAtkStart Set a null bullet in newProj.toSpawn");
            classicData.Add(newProj);
            // A zero or negative delay fires now. Otherwise OnAtkUpdate fires the shot once attack
            // time reaches the delay.
            if (classicData[classicData.Count - 1].data.timeOffsetBeforeSpawn <= 0)
            {
                EffectiveDoShoot(classicData.Count - 1, atk);
            }
            else
            {
                fightComp.animContr.SetBool(AnimToHashCode.waitBetweenShoot, true);
            }
        }
        catch (System.Exception e)
        {
            MagicDebug.DebugLogError("Error ProjectileAttackBehavior : ");
            MagicDebug.DebugLogException(e);
        }
    }

    private Vector2 EffectiveDoShoot(int dataIndex, Attack atk)
    {
        bool hasUTurned = false;
        shootTarget.ResetOverrides();
        Vector2 dir = shootTarget.GetNextDirection(classicData[dataIndex].data);
        // A zero target direction falls back to the character's front, or to right when there is
        // no UturnHandler.
        if (dir == Vector2.zero)
        {
            dir = uturn ? uturn.GetFrontDir() : Vector2.right;
        }

        dir = shootTarget.ApplyAngleRestrictions(dir);
        fightComp.animContr.SetBool(AnimToHashCode.waitBetweenShoot, false);

        // The character flips only if four conditions hold: the shot points to the other side of
        // the sprite, the character is not handling a wall, the data allows it, and the horizontal
        // part exceeds the minimum. hasUTurned records the turn for unsetParentAtUturn.
        if (uturn && dir.x != 0 && Mathf.Sign(dir.x) != uturn.GetSpriteDirection())
        {
            if (!stickWall ||!stickWall.IsHandlingWall)
            {
                if (classicData[dataIndex].data.affectControllerDirection && Mathf.Abs(dir.x) > uturn.allData.CurrentData.minHorizontalChangeSide)
                {
                    uturn.ResetUturn();
                    if (uturn.CanFlipCharacter)
                    {
                        uturn.FlipCharacter(false);
                    }

                    hasUTurned = true;
                }
            }
        }

        Vector2 shootPos = shootTarget.GetShootSpawnPos(dir, GetPositionOffset(classicData[dataIndex].data), classicData[dataIndex].data.projectileSpawnPosIndex);
        // oldShootPos lets later steps tell whether a modifier moved the spawn point. If none did,
        // the point is recomputed from the possibly changed direction.
        Vector2 oldShootPos = shootPos;
        Transform parentOverrider = null;

        for (int i = 0; i < classicData[dataIndex].data.modifiers.Count; i++)
        {
            if (classicData[dataIndex].data.modifiers[i])
            {
                classicData[dataIndex].data.modifiers[i].ModifyTrajectory(controller, ref dir, ref shootPos, ref parentOverrider);
            }
        }
        
        GameObject newProj = ProjectileSpawner.Spawn(classicData[dataIndex].toSpawn, shootPos, new Quaternion());
        if (newProj)
        {
            MagicCustomController projController = newProj.GetComponent<MagicCustomController>();
            for (int i = 0; i < classicData[dataIndex].data.modifiers.Count; i++)
            {
                if (classicData[dataIndex].data.modifiers[i])
                {
                    classicData[dataIndex].data.modifiers[i].BeforeInitProj(projController, controller, ref dir, ref shootPos);
                }

                // Recomputed only while no modifier has changed the position, so a spawn point a
                // modifier set is kept.
                if (oldShootPos == shootPos)//may be changed by a modifier 
                {
                    shootPos = shootTarget.GetShootSpawnPos(dir, GetPositionOffset(classicData[dataIndex].data), classicData[dataIndex].data.projectileSpawnPosIndex);
                }
            }

            toDoOnProjectileShoot?.Invoke(projController);

            float inputAngleOffset = classicData[dataIndex].angleOffset;
            // When facing left the extra angle is mirrored, so 15 degrees becomes -15 and spreads
            // stay symmetric with the facing.
            if (inputAngleOffset != 0 ) {
                if (uturn) {
                    inputAngleOffset = uturn.GetSpriteDirection() < 0 ?  -inputAngleOffset : inputAngleOffset;
                }
                
                dir = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(dir) + inputAngleOffset);

            }

            // Ignores the aimed direction and shoots straight along the sprite's facing.
            if (classicData[dataIndex].data.doNotTakeRotationForDir) {
                dir = (uturn ? uturn.GetSpriteDirection() : 1) * Vector2.right; 
            }
            
            // A one-shot direction override replaces every direction chosen above and is cleared
            // after use.
            if (shootTarget.OverrideNextShootDir != Vector2.zero)
            {
              dir = shootTarget.OverrideNextShootDir;
              shootTarget.OverrideNextShootDir = Vector2.zero;
            }
            
            if (oldShootPos == shootPos)
            {
                shootPos = shootTarget.GetShootSpawnPos(dir, GetPositionOffset(classicData[dataIndex].data), classicData[dataIndex].data.projectileSpawnPosIndex);
            }
            
            newProj.transform.position = shootPos;
            Flag currentFlagWeapon = (fightComp as ClassicFightComponent)?.LastUsedWeapon;
              
            // The direction is normalized here, so the projectile gets a unit vector whatever
            // length the modifiers produced.
            ProjectileBehavior proj = ProjectileSpawner.InitProjectile(projController, fightComp, dir.normalized, fightComp.GetCurrentDamage(atk), classicData[dataIndex].atk, currentFlagWeapon);
            for (int i = 0; i < classicData[dataIndex].data.modifiers.Count; i++)
            {
                if (classicData[dataIndex].data.modifiers[i])
                {
                    classicData[dataIndex].data.modifiers[i].AfterInitProj(projController);
                }
            }

            foreach (ProjectileModifierData genericModifierData in classicData[dataIndex].data.genericModifiers) {
                proj.AddModifier(genericModifierData);    
            }

            // Parented projectiles get a kinematic body, so forces no longer move them.
            if (classicData[dataIndex].data.SetParentOnSpawn && proj)
            {
                proj.SetParent(fightComp, true);
                if (proj.destroyB)
                {
                    proj.destroyB.move.SetBodyType(RigidbodyType2D.Kinematic);
                }
            }

            // Only a shot that turned the character is detached from its parent.
            if (classicData[dataIndex].data.unsetParentAtUturn && proj)
            {
                if (hasUTurned)
                {
                    proj.SetNoParent();
                }
            }

            if (proj)
            {
                // Passes the extra angle, mirrored if the character faces left, to the projectile.
                proj.SetSpecialAngle(inputAngleOffset);                
            }
        }

        // Fake attacks spawn projectiles without triggering the shoot animation.
        if (!classicData[dataIndex].data.isFakeAttack)
        {
            fightComp.animContr.SetTriggerAndReset(AnimToHashCode.shoot, 0.25f);
        }

        // The request goes back to the pool and leaves the queue.
        pool.PutBackAvailable(classicData[dataIndex]);
        classicData.RemoveAt(dataIndex);

        return dir;
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        for (int i = 0; i < classicData.Count; i++)
        {
            // Fires each delayed request once attack time passes its delay. While a request is
            // still waiting, the animator's waitBetweenShoot stays on.
            if (classicData[i].data.timeOffsetBeforeSpawn > 0 && atkTime >= classicData[i].data.timeOffsetBeforeSpawn)
            {
                EffectiveDoShoot(i, classicData[i].atk);
            }
            else
            {
                fightComp.animContr.SetBool(AnimToHashCode.waitBetweenShoot, true);
            }
        }
    }

    private void SetCurrentData(Flag flag)
    {

    }

    public void DoAdditionnalShoot(AttackSubBehaviorData data, Attack atk, float angleOffset)
    {
        // Stores the offset for OnAtkStart to copy into the new request.
        overrideNextAngleOffset = angleOffset;
        OnAtkStart(data, atk);
    }

    private Vector2 GetPositionOffset(ProjectileAttackData data)
    {
        // With considerUturnForPositionOffset and a left-facing sprite, x is mirrored: (0.5, 1)
        // becomes (-0.5, 1).
        if (data.considerUturnForPositionOffset && uturn != null && uturn.GetSpriteDirection() < 0)
        {
            return new Vector2(-1 * data.offest.x, data.offest.y);
        }

        return data.offest;
    }
}

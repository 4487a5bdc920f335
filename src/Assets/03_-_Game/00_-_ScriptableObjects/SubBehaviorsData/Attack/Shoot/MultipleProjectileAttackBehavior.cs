/*
 * Schedules and fires volleys of projectiles described by a MultipleProjectileAttackData. A volley
 * starts from an attack (OnAtkStart, DoAdditionnalShoot) or from a game action with explicit
 * damage (OnGameAction). CreateShootInfoFromData splits the data's projectile list into groups of
 * adjacent entries that share a time offset, takes pooled holders for them, and stores the groups
 * under the data asset in multipleDataDict. Groups with no positive offset fire at the end of the
 * frame, and the rest fire from OnUpdate once their elapsed time reaches the offset.
 * EffectiveDoShoot picks a direction, may flip the character, and spawns and initializes each
 * projectile through the modifier hooks. It then returns the holders to the pools and drops the
 * group.
 */
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity;
using UnityEngine;

//For giving a projectiles data (scriptableObject) in parameters of the attack's additional behavior
//=> Attack: multiple projectiles + recall functions
//Must be added to the attack as a sub behavior
public class MultipleProjectileAttackBehavior : GenericAttackBehavior, IShootAttackBehavior, IOnUpdate, IPooled
{
    #region Pool

    /// <summary>
    /// Pooled per-projectile holders. Each one goes back to the pool in EffectiveDoShoot or
    /// ClearDataInDict once its group is fired or cancelled, so fields set for one volley must be
    /// reset before the holder is reused.
    /// </summary>
    protected ClassPool<ProjectileToSpawn> pool = new ClassPool<ProjectileToSpawn>(5);
    protected ClassPool<ProjectileToSpawnList> poolL = new ClassPool<ProjectileToSpawnList>(5);

    /// <summary>
    /// One projectile waiting to spawn: the asset, its spawn modifier group, the starting attack
    /// (null for game actions), and a position saved at start when the data asks for it.
    /// </summary>
    public class ProjectileToSpawn
    {
        public MagicAsset toSpawn;
        public ProjectileSpawnModifierGroup spawnModifiers;
        public Attack atk;
        public float specialAngleOffset;
        /// <summary>
        /// When a modifier has set a transform to follow, the saved position is ignored and the
        /// projectile spawns at that transform's current position.
        /// </summary>
        public Vector2 SpawnPosition => transformToFollow == null ? spawnPosition : (Vector2)transformToFollow.position;
        public Vector2 spawnPosition;
        public Transform transformToFollow;
    }
    /// <summary>
    /// Entry of multipleDataDict for one data asset: every pending group started from that asset,
    /// in creation order.
    /// </summary>
    public class ProjectileToSpawnListAndTimer
    {
        public List<ProjectileToSpawnList> listProjectiles = new List<ProjectileToSpawnList>();
        public bool isFromAttack = true;
    }

    /// <summary>
    /// Projectiles that share one time offset and are fired together in a single EffectiveDoShoot
    /// call. elapsedTime counts up from the group's creation, and damages is read only when no
    /// attack is attached.
    /// </summary>
    public class ProjectileToSpawnList
    {
        public List<ProjectileToSpawn> toSpawnList = new List<ProjectileToSpawn>();
        public HandleFloat damages;
        public Vector2 dirBase;
        public float elapsedTime;

        public void Add(ProjectileToSpawn toSpawn)
        {
            toSpawnList.Add(toSpawn);
        }

        /// <summary>
        /// Checks only the first item because every item of a group is built with the same
        /// timeOffsetBeforeSpawn.
        /// </summary>
        public bool ShouldSpawnAt0TimeOffset()
        {
            return toSpawnList.Count > 0 && toSpawnList[0].spawnModifiers.timeOffsetBeforeSpawn <= 0;
        }

        public bool IsFromAtk()
        {
            return toSpawnList.Count > 0 && toSpawnList[0].atk != null;
        }

        /// <summary>
        /// True if any item still waits past the given time; for example, an offset of 0.5 at time
        /// 0.3 returns true.
        /// </summary>
        public bool HasProjToSpawnAfterTime(float time)
        {
            foreach (var t in toSpawnList)
            {
                if(t.spawnModifiers.timeOffsetBeforeSpawn > time) 
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Keyed by the data asset, so starting the same data again before earlier groups fire appends
    /// new groups to the existing entry.
    /// </summary>
    private Dictionary<MultipleProjectileAttackData, ProjectileToSpawnListAndTimer> multipleDataDict = new Dictionary<MultipleProjectileAttackData, ProjectileToSpawnListAndTimer>();
    #endregion

    //Referenced Component
    public FightComponent fightComp;
    public ShootTargetManager shootTarget;
    public StickOnWallHandler stickWall;
    public UturnHandler uturn;
    /// <summary>
    /// Called with each spawned projectile's controller after the before-init modifiers and before
    /// InitProjectile.
    /// </summary>
    public Action<MagicCustomController> toDoOnProjectileShoot;
    /// <summary>
    /// Extra angle from DoAdditionnalShoot. Only the next CreateShootInfoFromData reads it, and
    /// that call sets it back to 0.
    /// </summary>
    protected float overrideNextAngleOffset = 0;

    /// <summary>
    /// Fills each reference that is still unset from the controller's children, so references
    /// assigned beforehand are kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (uturn == null)
            uturn = controller.transform.GetComponentInChildren<UturnHandler>();

        if (fightComp == null)
            fightComp = controller.transform.GetComponentInChildren<FightComponent>();

        if (shootTarget == null)
            shootTarget = controller.transform.GetComponentInChildren<ShootTargetManager>();

        if (stickWall == null)
            stickWall = controller.transform.GetComponentInChildren<StickOnWallHandler>();
    }

    /// <summary>
    /// Runs a normal start with an extra angle. The angle is stored on each projectile of this call
    /// and mirrored for a left-facing sprite when fired.
    /// </summary>
    public void DoAdditionnalShoot(AttackSubBehaviorData data, Attack atk, float angleOffset)
    {
        overrideNextAngleOffset = angleOffset;

        OnAtkStart(data, atk);
    }

    #region Start / UnregisterAtk////////////////////////////////////////////////

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);

        CreateShootInfoFromData(data as MultipleProjectileAttackData, atk);
    }
    /// <summary>
    /// Reused each frame to collect emptied entries, because removing keys from multipleDataDict
    /// while enumerating it would throw.
    /// </summary>
    private List<MultipleProjectileAttackData> toDeleteList = new List<MultipleProjectileAttackData>();

    public void OnUpdate()
    {
        DoShootIfTimeAllowIt(Time.deltaTime);
    }

    /// <summary>
    /// With stopAtkOnExit, pending groups of this data go back to the pools and are dropped, so
    /// they never fire after the attack ends. Otherwise they keep firing from OnUpdate.
    /// </summary>
    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);

        if((data as MultipleProjectileAttackData).stopAtkOnExit)
        {
            ClearDataInDict(data as MultipleProjectileAttackData);
        }
    }

    /// <summary>
    /// Advances every group by the frame time and fires groups whose positive offset has been
    /// reached. Groups at offset 0 or less are not fired here, because CreateShootInfoFromData
    /// queued them for the end of the frame. Example: offsets 0.2 and 0.4 fire on the first frames
    /// where elapsed time reaches 0.2 and 0.4.
    /// </summary>
    private void DoShootIfTimeAllowIt(float time)
    {
        toDeleteList.Clear();

        foreach(var kvp in multipleDataDict)
        {
            //to freeze projectiles when dialogue or pause
            if (kvp.Key.stopAtkOnExit)
            {
                // Skipping the entry also means its groups' elapsed time does not advance, so they
                // resume where they stopped once FreezeAttack is false.
                if ((fightComp as ClassicFightComponent) != null && (fightComp as ClassicFightComponent).FreezeAttack)
                {
                    continue;
                }
            }

            for (int i = 0; i < kvp.Value.listProjectiles.Count; i++)
            {
                kvp.Value.listProjectiles[i].elapsedTime += time;
                if (kvp.Value.listProjectiles[i].toSpawnList[0].spawnModifiers.timeOffsetBeforeSpawn > 0 && kvp.Value.listProjectiles[i].elapsedTime >= kvp.Value.listProjectiles[i].toSpawnList[0].spawnModifiers.timeOffsetBeforeSpawn)
                {
                    EffectiveDoShoot(kvp.Key, kvp.Value.listProjectiles[i]);
                }
                else
                {
                    // While a group is still waiting, the animator stays in its wait-between-shoot
                    // state; EffectiveDoShoot clears that state when a projectile spawns.
                    fightComp?.animContr.SetBool(AnimToHashCode.waitBetweenShoot, true);
                }
            }

            // An entry whose groups have all fired is removed after the loop.
            if(kvp.Value.listProjectiles.Count == 0)
            {
                toDeleteList.Add(kvp.Key);
            }
        }

        for (int i = 0; i < toDeleteList.Count; i++)
        {
            multipleDataDict.Remove(toDeleteList[i]);
        }
    }

    /// <summary>
    /// Game-action entry point: no attack is attached, so every projectile takes its damage from
    /// the given handle instead of the fight component.
    /// </summary>
    public void OnGameAction(MultipleProjectileAttackData data, HandleFloat damages)
    {
        CreateShootInfoFromData(data, null, damages);
    }

    /// <summary>
    /// Builds the groups for one start. The inner do-while always takes at least one entry and
    /// keeps taking entries while the next one has the same timeOffsetBeforeSpawn, so only adjacent
    /// equal offsets share a group. Example: offsets [0, 0, 0.2, 0.4, 0.4] give groups [0,0], [0.2]
    /// and [0.4,0.4]. The first fires at the end of the frame, and the others fire from OnUpdate at
    /// 0.2 and 0.4. Errors are logged, and the angle override is cleared in every case.
    /// </summary>
    private void CreateShootInfoFromData(MultipleProjectileAttackData multipleProjData, Attack atk, HandleFloat overrideDamages = null)
    {
        if(multipleProjData == null)
            MagicDebug.DebugLogError("You can start shooting MultipleProjectile without a MultipleProjectileData");

        try
        {
            if (shootTarget.bulletToShoot == null)
                MagicDebug.DebugLogError("OnAtkStart Set a null bullet in newProj.toSpawn");

            ProjectileToSpawnListAndTimer toSpawnListAndTimer = null;
            if(!multipleDataDict.TryGetValue(multipleProjData, out toSpawnListAndTimer))
            {
                toSpawnListAndTimer = new ProjectileToSpawnListAndTimer();
                multipleDataDict[multipleProjData] = toSpawnListAndTimer;
            }

            bool hasProjSpawningAt0 = false;
            for (int i = 0; i < multipleProjData.projectileListWithModifiers.Count;)
            {
                ProjectileToSpawnList newProjectileToSpawnList = poolL.GetNextAvailable();
                // Pooled lists may come back holding items from an earlier use, so they are
                // emptied first.
                newProjectileToSpawnList.toSpawnList.Clear();
                newProjectileToSpawnList.damages = overrideDamages;
                // The base direction is taken once per group. It is reused at fire time when
                // keepUturnAtStartAtk is set.
                newProjectileToSpawnList.dirBase = shootTarget.GetNextDirection();
                newProjectileToSpawnList.elapsedTime = 0;

                ProjectileToSpawn newProj = null;
                do
                {
                    newProj = pool.GetNextAvailable();
                    newProj.spawnModifiers = multipleProjData.projectileListWithModifiers[i];
                    newProj.atk = atk;
                    newProj.toSpawn = shootTarget.bulletToShoot;
                    // With saveSpawnPositionAtStart the spawn point is fixed now, after the start
                    // modifiers, so the projectile appears there even if the shooter moves before
                    // its time offset.
                    if(multipleProjData.saveSpawnPositionAtStart)
                    {
                        Vector2 dir = multipleProjData.keepUturnAtStartAtk ? newProjectileToSpawnList.dirBase : shootTarget.GetNextDirection(); 
                        dir = shootTarget.ApplyAngleRestrictions(dir);
                        Vector2 dirCopy = new Vector2(dir.x, dir.y);
                        newProj.spawnPosition = shootTarget.GetShootSpawnPos(dirCopy, atk != null, i, !multipleProjData.isFakeAttack);
                        CallModifyTrajectoryProjModifiers(multipleProjData.modifiersAtStart, controller, ref dir, ref newProj.spawnPosition, ref newProj.transformToFollow);
                    }
                    if(overrideNextAngleOffset != 0)
                    {
                        newProj.specialAngleOffset = overrideNextAngleOffset;
                    }
                    else
                    {
                        newProj.specialAngleOffset = 0;
                    }

                    newProjectileToSpawnList.Add(newProj);

                    // The index advances here rather than in the for header, so the outer loop
                    // resumes at the first entry of the next group.
                    i++;
                }
                while (i < multipleProjData.projectileListWithModifiers.Count && multipleProjData.projectileListWithModifiers[i].timeOffsetBeforeSpawn == newProj.spawnModifiers.timeOffsetBeforeSpawn);

                if (atk == null)
                {
                    toSpawnListAndTimer.isFromAttack = false;
                }

                toSpawnListAndTimer.listProjectiles.Add(newProjectileToSpawnList);

                //do shoot if condiiton met
                if (newProjectileToSpawnList.ShouldSpawnAt0TimeOffset())
                {
                    // Zero-offset groups fire at the end of this frame rather than immediately.
                    // The lambda captures this group's list.
                    MagicUtility.RunAtEndOfFrame(() => { EffectiveDoShoot(multipleProjData, newProjectileToSpawnList); });
                    hasProjSpawningAt0 = true;
                }

                // Once any group of this call has fired at 0, later groups leave the wait flag
                // alone.
                if (!hasProjSpawningAt0)
                {
                    fightComp?.animContr.SetBool(AnimToHashCode.waitBetweenShoot, true);
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Error ProjectileAttackBehavior : ");
            MagicDebug.DebugLogException(e);
        }

        overrideNextAngleOffset = 0;
    }

    private void ClearDataFromGameAction()
    {
        List<MultipleProjectileAttackData> toDelete = new List<MultipleProjectileAttackData>();
        foreach (var kvp in multipleDataDict)
        {
            bool allProjectilesSpawned = true;
            for (int a = 0; a < kvp.Value.listProjectiles.Count; a++)
            {
                if (!kvp.Value.listProjectiles[a].IsFromAtk() && kvp.Value.listProjectiles[a].HasProjToSpawnAfterTime(kvp.Value.listProjectiles[a].elapsedTime))
                {
                    allProjectilesSpawned = false;
                    break;
                }
            }
            if(allProjectilesSpawned)
                toDelete.Add(kvp.Key);
        }

        foreach(var del in toDelete)
        {
            multipleDataDict.Remove(del);
        }
    }

    /// <summary>
    /// Returns every pending holder of this data to the pools and clears the wait flag. The i--,
    /// i++ and a--, a++ steps leave the index at 0, so each pass removes the first element until
    /// the list is empty.
    /// </summary>
    private void ClearDataInDict(MultipleProjectileAttackData data)
    {
        ProjectileToSpawnListAndTimer toSpawnListAndTimer = null;
        if (multipleDataDict.TryGetValue(data, out toSpawnListAndTimer))
        {
            for (int i = 0; i < toSpawnListAndTimer.listProjectiles.Count; i--, i++)
            {
                for (int a = 0; a < toSpawnListAndTimer.listProjectiles[i].toSpawnList.Count; a--, a++)
                {
                    pool.PutBackAvailable(toSpawnListAndTimer.listProjectiles[i].toSpawnList[a]);
                    toSpawnListAndTimer.listProjectiles[i].toSpawnList.RemoveAt(a);
                }

                poolL.PutBackAvailable(toSpawnListAndTimer.listProjectiles[i]);
                toSpawnListAndTimer.listProjectiles.RemoveAt(i);
            }
        }

        // The wait flag is cleared even when the data had no entry.
        fightComp?.animContr.SetBool(AnimToHashCode.waitBetweenShoot, false);
    }

    #endregion ////////////////////////////////////////////////

    #region Shoot
    // return the shoot direction cause it can be used by other sub behaviors  
    protected Vector2 EffectiveDoShoot(MultipleProjectileAttackData multipleData, ProjectileToSpawnList projectileToSpawnList)
    {
        bool atkHasUTurn = false;
        bool projHasTarget = false;
        
        shootTarget.ResetOverrides();
        Vector2 dir;
        //ça sépare un peu ce qui s'occupe des dirs des projectiles et aussi : le check du uturn au shoot peut pas trop marcher avec des coroutines je pense
        if (multipleData.useFightColliderUTurn)
        {
            FightComponent ownerFight = GetOwnerFightComponent();
            // Only horizontal facing is used here, giving (1,0) or (-1,0) by sprite direction;
            // with no owner the direction is to the right.
            dir = Vector2.right * (ownerFight != null ? ownerFight.uturn.GetSpriteDirectionAfterCurrentUturn() : 1);
        }
        else if (multipleData.useSpawnerUTurn)
        {
            dir = GetSpawnerDirection();
        }
        else if(multipleData.spawnDirectionFollowsRotation)
        {
            dir = controller.transform.rotation * Vector2.right;
            dir = Magic.Helpers.MagicGeometry.Vector2FromAngle(Magic.Helpers.MagicGeometry.AngleFromVector2(dir) + multipleData.startAngleOffset);
        }
        else
        {
            dir = multipleData.keepUturnAtStartAtk ? projectileToSpawnList.dirBase : shootTarget.GetNextDirection();
        }
        dir = shootTarget.ApplyAngleRestrictions(dir);
        Vector2 dirCopy = new Vector2(dir.x, dir.y);

        // The character flips to face the shot only when all three hold: the shot points the other
        // way horizontally, the character is not handling a wall, and the data lets the attack
        // affect direction. A purely vertical shot never flips it.
        if (uturn && dir.x != 0 && Mathf.Sign(dir.x) != uturn.GetSpriteDirection())
        {
            if (!stickWall || !stickWall.IsHandlingWall)
            {
                if (multipleData.affectControllerDirection)
                {
                    uturn.ResetUturn();
                    uturn.FlipCharacter(true);
                    atkHasUTurn = true;
                }
            }
        }

        for (int i = 0; i < projectileToSpawnList.toSpawnList.Count; i++)
        {
            //in case multiple projectiles we shoot on the last find dir
            dir = dirCopy;

            // Without a saved position, every projectile of the group uses the shoot target's
            // point for the shared direction and the data's spawn index, then adds its own offset.
            Vector2 spawnPos = multipleData.saveSpawnPositionAtStart ?
            projectileToSpawnList.toSpawnList[i].SpawnPosition :
            shootTarget.GetShootSpawnPos(dirCopy, projectileToSpawnList.toSpawnList[0].atk != null, multipleData.projectileSpawnPosIndex, !multipleData.isFakeAttack);
            spawnPos = spawnPos + GetPositionOffset(projectileToSpawnList.toSpawnList[i].spawnModifiers, multipleData.keepUturnAtStartAtk, projectileToSpawnList.dirBase);

            // Kept so later steps can tell whether any modifier moved the spawn point.
            Vector2 spawnPosOrigine = spawnPos;

            // The angle offset is applied before or after the modifiers depending on
            // applyAngleOffsetLast, so a modifier either sees the spread or has it added
            // afterwards.
            if (!projectileToSpawnList.toSpawnList[i].spawnModifiers.applyAngleOffsetLast)
                dir = GetLocalAngleOffset(dir, projectileToSpawnList.toSpawnList[i].spawnModifiers);

            CallModifyTrajectoryProjModifiers(projectileToSpawnList.toSpawnList[i].spawnModifiers.modifiers, controller, ref dir, ref spawnPos, ref projectileToSpawnList.toSpawnList[i].transformToFollow, ref projHasTarget);
            CallModifyTrajectoryProjModifiers(multipleData.globalModifiers, controller, ref dir, ref spawnPos, ref projectileToSpawnList.toSpawnList[i].transformToFollow, ref projHasTarget);

            //be || for shouldn't skip fake projs
            GameObject proj = null;
            // With onlySpawnProjIfHasTarget, nothing spawns unless a trajectory modifier reported
            // a target. Skipping the spawn also skips the init and modifier steps below, but not
            // the shoot trigger.
            if (!multipleData.onlySpawnProjIfHasTarget || projHasTarget)
            {
                proj = ProjectileSpawner.Spawn(projectileToSpawnList.toSpawnList[i].toSpawn, spawnPos, default(Quaternion));
            }
            if (proj)
            {
                MagicCustomController projComp = proj.GetComponent<MagicCustomController>();

                CallBeforeInitProjModifiers(multipleData, projectileToSpawnList.toSpawnList[i].spawnModifiers.modifiers, projectileToSpawnList.toSpawnList[i].spawnModifiers, projComp, controller, spawnPosOrigine, projectileToSpawnList.toSpawnList[0].atk, ref dir, ref spawnPos);
                CallBeforeInitProjModifiers(multipleData, multipleData.globalModifiers, projectileToSpawnList.toSpawnList[i].spawnModifiers, projComp, controller, spawnPosOrigine, projectileToSpawnList.toSpawnList[0].atk, ref dir, ref spawnPos);

                toDoOnProjectileShoot?.Invoke(projComp);

                //unity bug with applied attribute in custom controller, we do like this to affect script execution order
                float specialAngleOffset = projectileToSpawnList.toSpawnList[i].specialAngleOffset;
                if(specialAngleOffset != 0)
                {
                    if (uturn)
                    {
                        // The extra angle is mirrored for a left-facing sprite: 15 becomes -15.
                        specialAngleOffset = uturn.GetSpriteDirectionAfterCurrentUturn() < 0 ? -specialAngleOffset : specialAngleOffset;
                    }
                    dir = Magic.Helpers.MagicGeometry.Vector2FromAngle(Magic.Helpers.MagicGeometry.AngleFromVector2(dir) + specialAngleOffset);
                }

                if (projectileToSpawnList.toSpawnList[i].spawnModifiers.applyAngleOffsetLast)
                    dir = GetLocalAngleOffset(dir, projectileToSpawnList.toSpawnList[i].spawnModifiers, multipleData.keepUturnAtStartAtk, projectileToSpawnList.dirBase);

                // If no modifier moved the spawn point, it is recomputed from the final direction
                // so the projectile leaves from the side it is aimed at.
                if (multipleData.changeSpawnPositionDependingOnDirFromMofifiers && spawnPosOrigine == spawnPos)
                {
                    spawnPos = shootTarget.GetShootSpawnPos(dir, projectileToSpawnList.toSpawnList[0].atk != null, multipleData.projectileSpawnPosIndex, !multipleData.isFakeAttack);
                    spawnPos = spawnPos + GetPositionOffset(projectileToSpawnList.toSpawnList[i].spawnModifiers, multipleData.keepUturnAtStartAtk, projectileToSpawnList.dirBase);
                }

                proj.transform.position = spawnPos;
                
                fightComp?.animContr.SetBool(AnimToHashCode.waitBetweenShoot, false);

                Flag currentFlag = multipleData.needToOverrideWeaponFlag ? multipleData.overridedWeaponFlag : (fightComp as ClassicFightComponent)?.LastUsedWeapon;

                // Attack projectiles get the fight component's current damage for the attack;
                // game-action projectiles read the stored handle.
                float projectileDamage = projectileToSpawnList.toSpawnList[i].atk != null ? fightComp.GetCurrentDamage(projectileToSpawnList.toSpawnList[i].atk) : projectileToSpawnList.damages.GetValue(controller);
                ProjectileSpawner.InitProjectile(projComp, GetOwnerFightComponent(), dir.normalized, projectileDamage, projectileToSpawnList.toSpawnList[i].atk, currentFlag);

                ProjectileBehavior projectile = null;
                projComp?.TryGetSpecificBehavior(ref projectile);
                if (projectile != null)
                {
                    ApplyGenericModifiers(multipleData.globalGenericModifiers, projectile);
                    ApplyGenericModifiers(projectileToSpawnList.toSpawnList[i].spawnModifiers.genericModifiers, projectile);
                }

                CallAfterInitProjModifiers(projectileToSpawnList.toSpawnList[i].spawnModifiers.modifiers, projComp);
                CallAfterInitProjModifiers(multipleData.globalModifiers, projComp);

                // With unsetParentAtUturn, the projectile is detached only when this shot flipped
                // the character.
                if (multipleData.unsetParentAtUturn)
                {
                    var projB = proj.GetComponentInChildren<ProjectileBehavior>();
                    if (atkHasUTurn)
                    {
                        projB.SetNoParent();
                    }
                }
            }

            if (!multipleData.isFakeAttack)
            {
                fightComp?.animContr.SetTriggerAndReset(AnimToHashCode.shoot, 0.25f);
            }
        }

        // Clearing the follow transform matters: a reused holder with a stale transform would
        // report that transform's position as its spawn point.
        for (int i = 0; i < projectileToSpawnList.toSpawnList.Count; i++)
        {
            projectileToSpawnList.toSpawnList[i].spawnPosition = Vector2.zero;
            projectileToSpawnList.toSpawnList[i].transformToFollow = null;
            pool.PutBackAvailable(projectileToSpawnList.toSpawnList[i]);
        }

        poolL.PutBackAvailable(projectileToSpawnList);
        // Removing the group lets OnUpdate drop the entry once its list is empty.
        multipleDataDict[multipleData].listProjectiles.Remove(projectileToSpawnList);

        return dirCopy;
    }

    /// <summary>
    /// Adds the group's angleOffset to dir, negated when facing left, so 10 degrees becomes -10.
    /// Facing comes from the owner's uturn, or from the x sign of the saved base direction when
    /// keepUturnAtStart is set.
    /// </summary>
    Vector2 GetLocalAngleOffset(Vector2 dir, ProjectileSpawnModifierGroup data, bool keepUturnAtStart = false, Vector2 uturnAtStart = default(Vector2))
    {
        UturnHandler ownerUturn = GetOwnerFightComponent()?.uturn;
        bool isUturnFrontFacing = (ownerUturn != null && ownerUturn.GetSpriteDirectionAfterCurrentUturn() < 0);
        if(keepUturnAtStart)
        {
            isUturnFrontFacing = uturnAtStart.x < 0;
        }
        return Magic.Helpers.MagicGeometry.Vector2FromAngle(Magic.Helpers.MagicGeometry.AngleFromVector2(dir) + (isUturnFrontFacing ? -data.angleOffset : data.angleOffset));
    }

    /// <summary>
    /// Returns the group's position offset, with x mirrored when considerUturnForPositionOffset is
    /// set and the facing is left: (2, 1) becomes (-2, 1). Facing comes from this controller's
    /// uturn unless keepUturnAtStart uses the saved base direction.
    /// </summary>
    Vector2 GetPositionOffset(ProjectileSpawnModifierGroup data, bool keepUturnAtStart = false, Vector2 uturnAtStart = default(Vector2))
    {
        bool isUturnFrontFacing = uturn != null && uturn.GetSpriteDirectionAfterCurrentUturn() < 0;
        if (keepUturnAtStart)
        {
            isUturnFrontFacing = uturnAtStart.x < 0;
        }
        if (data.considerUturnForPositionOffset && isUturnFrontFacing)
        {
            return new Vector2(-1 * data.positionOffset.x, data.positionOffset.y);
        }
        return data.positionOffset;
    }

    /// <summary>
    /// Adds the generic modifiers to the projectile
    /// </summary>
    private void ApplyGenericModifiers(List<ProjectileModifierData> modifiers, ProjectileBehavior projectile)
    {
        foreach (var modifier in modifiers)
        {
            if (modifier == null)
                continue;
            projectile.AddModifier(modifier);
        }
    }

    /// <summary>
    /// Can change stuffs before everything. During this, the projectile is not created (or loaded) and nothing should be done on it. The purpose os this function is only to change dir and spawn position
    /// </summary>
    private void CallModifyTrajectoryProjModifiers(List<ProjectileSpawnModifier> spawnProjModifiers, MagicCustomController spawner/* for modifiers on which we don't care about spawning target*/, ref Vector2 dir, ref Vector2 spawnPos, ref Transform transform)
    {
        foreach (var proj in spawnProjModifiers)
        {
            if (proj == null)
                continue;
            proj.ModifyTrajectory(spawner, ref dir, ref spawnPos, ref transform);
        }
    }

    /// <summary>
    /// Used at fire time. Modifiers may set hasTarget, which gates the spawn when
    /// onlySpawnProjIfHasTarget is set.
    /// </summary>
    private void CallModifyTrajectoryProjModifiers(List<ProjectileSpawnModifier> spawnProjModifiers, MagicCustomController spawner/* for modifiers on which we do care about spawning target*/, ref Vector2 dir, ref Vector2 spawnPos, ref Transform transform, ref bool hasTarget)
    {
        foreach (var proj in spawnProjModifiers)
        {
            if (proj == null)
                continue;
            proj.ModifyTrajectory(spawner, ref dir, ref spawnPos, ref transform, ref hasTarget);
        }
    }

    /// <summary>
    /// Can change some stuffs on the projectile before initialization
    /// </summary>
    private void CallBeforeInitProjModifiers(MultipleProjectileAttackData multipleData, List<ProjectileSpawnModifier> spawnModifiers, ProjectileSpawnModifierGroup spawnModifierGroup, MagicCustomController projectile, MagicCustomController spawner, Vector2 initialSpawnPos, Attack attack, ref Vector2 dir, ref Vector2 spawnPos)
    {
        foreach (var proj in spawnModifiers)
        {
            if (proj == null)
                continue;

            proj.BeforeInitProj(projectile, spawner, ref dir, ref spawnPos);
            if (multipleData.changeSpawnPositionDependingOnDirFromMofifiers && initialSpawnPos == spawnPos)
            {
                spawnPos = shootTarget.GetShootSpawnPos(dir, attack != null, multipleData.projectileSpawnPosIndex, !multipleData.isFakeAttack);
                spawnPos = spawnPos + GetPositionOffset(spawnModifierGroup);
            }
        }
    }

    /// <summary>
    /// Can change some stuffs on the projectile after initialization (projectile speed is not set yet) 
    /// </summary>
    private void CallAfterInitProjModifiers(List<ProjectileSpawnModifier> spawnProjModifiers, MagicCustomController projectile)
    {
        foreach (var proj in spawnProjModifiers)
        {
            if (proj == null)
                continue;
            proj.AfterInitProj(projectile);
        }
    }
    #endregion//////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Get the fightComp of the object owner of whatever we're spawning
    /// </summary>
    private FightComponent GetOwnerFightComponent()
    {
        // A controller without its own fight component, such as a projectile, falls back to the
        // fight component currently on its ProjectileBehavior's fight collider.
        return fightComp ?? controller.GetSpecificBehaviorOrNull<ProjectileBehavior>()?.fightCollider.CurrentFightComponent;
    }

    /// <summary>
    /// returns a vector2 corresponding to the 'direction' parameter of the spawner to use for new projectiles init
    /// </summary>
    private Vector2 GetSpawnerDirection()
    {
        if (fightComp != null)
        {
            var proj = fightComp.controller.GetSpecificBehaviorOrNull<ProjectileBehavior>();
            if (proj == null)
                return fightComp.uturn != null ? Vector2.right * fightComp.uturn.GetSpriteDirection() : Vector2.right;
            return proj.Dir;
        }
        else
        {
            var proj = controller.GetSpecificBehaviorOrNull<ProjectileBehavior>();
            if (proj != null)
                return proj.Dir;
        }

        return Vector2.right;
    }
    #region Interface Methods & Functions

    public IEnumerator OnPrePool()
    {
        yield return MagicSlicer.ReturnInstant;
    }
    public void OnInstantiate()
    {

    }

    /// <summary>
    /// Dropping all pending groups on release means a reused instance starts without volleys from
    /// its previous use.
    /// </summary>
    public void OnRelease()
    {
        multipleDataDict.Clear();
        toDeleteList.Clear();
    }
    #endregion
}

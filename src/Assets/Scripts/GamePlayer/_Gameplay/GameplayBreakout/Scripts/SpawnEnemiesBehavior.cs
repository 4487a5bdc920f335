using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.Interfaces;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicVisual.Runtime.Visual;
using Magic.RoomEditor;
using Magic.Serialization;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class SpawnEnemiesBehavior : MagicBehavior, IOnAwake
{
    public Transform    spawnPosition;
    /// <summary>
    /// A zero vector means no rotation (identity) instead of an Euler conversion.
    /// </summary>
    public Vector3 spawnRotation = Vector3.zero;
    public EnemyToSpawn[] enemiesToSpawn;
    public DamageReceiver damageR;

    /// <summary>
    /// Receives the spawned controller, or null when the pool returned nothing or the spawned
    /// object has no MagicCustomController; it is not called when the spawn throws.
    /// </summary>
    public System.Action<MagicCustomController> toDoOnEnnemiesSpawned;
    
    public List<MagicAsset> ToSpawn
    {
        get => toSpawn;
        set => toSpawn = value;
    }

    /// <summary>
    /// When true, each spawned enemy's SimpleDeathManager gets the caster's manager as its parent.
    /// </summary>
    public bool killSpawnedEnemiesOnDeath = true;

    
    List<MagicAsset> toSpawn = new List<MagicAsset>();
    
    public void OnAwake()
    {
        if(Application.isPlaying)
        {
            // Null slots are skipped, so indices here do not match enemiesToSpawn: [A, null, B]
            // gives [A, B].
            toSpawn = GetChosenOnes();

            ResourceLoader.singleton.LoadMany(ToSpawn, true);

            for (int i = 0; i < ToSpawn.Count; i++)
            {
                ResourceLoader.singleton.LoadMany(FlagMapper.Instance.GetResourceForAsset(ToSpawn[i]), true);    
            }
        }
    }

    public void OnDisable()
    {
        toDoOnEnnemiesSpawned = null;
    }

    protected List<MagicAsset> GetChosenOnes()
    {
        List<MagicAsset> enemies = new List<MagicAsset>();
        for (int i = 0; i < enemiesToSpawn.Length; i++)
        {
            if (enemiesToSpawn[i] != null)
            {
                if (enemiesToSpawn[i].asset != null)
                {
                    enemies.Add(enemiesToSpawn[i].asset);
                }
            }
        }
        return enemies;
    }

    public void DoSpawn(int index, Vector2 spawnOffset)
    {
        // Returns silently when the controller's GameObject is inactive in the hierarchy, the
        // index is past the end, or the slot or its asset is null.
        if (!controller.GameObject.activeInHierarchy || enemiesToSpawn.Length <= index || enemiesToSpawn[index] == null || enemiesToSpawn[index].asset == null)
        {
            return;
        }
        
        try
        {
            // The position is handled as a Vector2, so z is dropped before the offset is added.
            Vector2 pos = transform.position;

            if(spawnPosition)
                pos = spawnPosition.transform.position;

            // For example, a spawn point at (3, 2) with offset (1, -0.5) spawns at (4, 1.5).
            pos += spawnOffset;
                
            Quaternion rot = Quaternion.identity;

            if(spawnRotation != Vector3.zero)
                rot = Quaternion.Euler(spawnRotation);

            var res = PoolManager.InstantiateAtPos(enemiesToSpawn[index].asset, pos, rot, null);
            
            if (res.Item1 != null)
            {
                MagicCustomController magicCustomController = res.Item1.GetComponent<MagicCustomController>();

                // Spawner is set and actions run only when the entry has a toApply array;
                // otherwise the enemy spawns with neither.
                if (magicCustomController && enemiesToSpawn[index] != null && enemiesToSpawn[index].toApply != null)
                {
                    magicCustomController.Spawner = controller;
                    
                    for (int i = 0; i < enemiesToSpawn[index].toApply.Length; i++)
                    {
                        // Ejection actions first start the spawn's state machine and then act on
                        // its EjectionManager, passing the fight component from damageR's last
                        // fight collider, or null when there is none.
                        if (enemiesToSpawn[index].toApply[i] && enemiesToSpawn[index].toApply[i] is EjectOnApplyDamage)
                        {
                            Magic.StateMachine.StateMachine stateMachine = null;
                            if (magicCustomController.TryGetSpecificBehavior(ref stateMachine))
                            {
                                stateMachine.OnStart();
                            }
                            
                            EjectionManager ejectionManager = null;
                            if (magicCustomController.TryGetSpecificBehavior(ref ejectionManager))
                            {
                                enemiesToSpawn[index].toApply[i].Action(ejectionManager, damageR && damageR.lastFightCollider ? damageR.lastFightCollider.CurrentFightComponent : null);
                            }
                        }
                        else if (enemiesToSpawn[index].toApply[i])
                            enemiesToSpawn[index].toApply[i].Action(magicCustomController);
                    }
                }
                
                // Death linking is independent of toApply and only needs the spawn to have a
                // SimpleDeathManager.
                if (magicCustomController && killSpawnedEnemiesOnDeath)
                {
                    SimpleDeathManager simpleDeathManager = null;
                    if (magicCustomController.TryGetSpecificBehavior(ref simpleDeathManager))
                    {
                        simpleDeathManager.SetParent(GetCasterSimpleDeathManager());
                    }
                }
                toDoOnEnnemiesSpawned?.Invoke(magicCustomController);
            }
            else
            {
                MagicDebug.DebugLogError($"Couldn't spawn enemies from spawn ennemies behavior : trouble with poolManager on asset : {enemiesToSpawn[index].asset}");
                toDoOnEnnemiesSpawned?.Invoke(null);
            }
        }
        catch (System.Exception e)
        {
            // Exceptions are logged and swallowed, so the spawn callback is skipped on failure.
            MagicDebug.DebugLogException(e);
        }
    }
    
    /// <summary>
    /// Looks for the manager on the caster first, then through its FightCollider's current fight
    /// component's controller; it returns null if neither has one.
    /// </summary>
    private SimpleDeathManager GetCasterSimpleDeathManager()
    {
        SimpleDeathManager simpleDeathManager = null;
        controller.TryGetSpecificBehavior(ref simpleDeathManager);

        if (simpleDeathManager == null)
        {
            FightCollider casterFightCollider = null;
            controller.TryGetSpecificBehavior(ref casterFightCollider);
            casterFightCollider?.CurrentFightComponent?.controller.TryGetSpecificBehavior(ref simpleDeathManager);
        }

        return simpleDeathManager;
    }
    

    
    /// <summary>
    /// Fills damageR from the controller's children only when the inspector left it empty.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (damageR == null)
        {
            damageR = controller.GetComponentInChildren<DamageReceiver>();
        }
    }

    [System.Serializable]
    public class EnemyToSpawn
    {
        public MagicAsset asset;

        public GameAction[] toApply;
    }
}

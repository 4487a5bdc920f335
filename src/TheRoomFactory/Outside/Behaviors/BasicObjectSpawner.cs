/*
 * Spawns pooled assets from its ToSpawn list at its own position once loading, room and pool
 * checks pass, and records what it spawned for saving. OnAwake decides whether the spawner is
 * active from level manager lists, category and overrides, then starts loading its dynamic
 * references. The EffectiveSpawn coroutines poll IsReadyToSpawn each frame, refilling pools when
 * they run short, and then call Spawn. OnSpawned parents each instance, passes the ID down to
 * nested reference holders, and tracks the pooled object with an active flag. Those flags are
 * saved by index and replayed on load, and the ID combined with the level seed drives the random
 * picks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic.NanoSystem;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace


[ExecuteInEditMode]
public class BasicObjectSpawner : MagicBehavior, IStaticSpawner, IStaticReferenceHolder, IDynamicSpawner, IDynamicReferenceHolder, ICategoryAccessor, IPooled, IOnAwake, ILevelSaved, IDoorDisable
{
    /// <summary>
    /// A value of -1 means no category: the spawner can be active without its ID being in the level
    /// manager's spawner list (see OnAwake and EnableInDoor).
    /// </summary>
    [SpawnerCategories]
    public int category = -1;
    
    /// <summary>
    /// Seconds after the first readiness check at which IsReadyToSpawn reports ForcedReady and
    /// AnyNotReady stops blocking.
    /// </summary>
    public float maxTimeBeforeForceSpawnEvenNotReady = 10;
    
   
    
    /// <summary>
    /// An ID of 0 means there is no seed yet: IsReadyToSpawn answers NotGoodSeed, and
    /// GetDynamicReferences leaves its cache untouched.
    /// </summary>
    [SerializeField] private int randomUniqueID;
    public float timeBetweenSpawn;
    
    public bool setRootAsParent = true;
    public bool invertHorizontalDirection;
    public Transform  root;

    public RoomChangeDetector roomChangeDetector;
    public Vector3 spawnPosOffset;
    public float rotationOffset;
    /// <summary>
    /// Set by OnSpawned; ApplySavableData only re-checks existing objects when this is true.
    /// </summary>
    private bool hasSpawned;

    private bool canSpawn;
    /// <summary>
    /// Time.time of the first readiness check; any value at or below 0.1 counts as unset and is
    /// replaced on the next check.
    /// </summary>
    private float timeSinceAskToSpawn;
    
    public List<Flag> toApplyOnSpawned = new List<Flag>();
    public List<GameAction> actionsToApplyOnSpawned = new List<GameAction>();

    public bool saveSpawnerStatus = true;

    protected BasicObjectSpawnerSavedData loadedData;

    public List<PooledObject> References { get => null; }

    public Vector3 SpawnPosOffset { get; set; }

    /// <summary>
    /// SpawnPosOffset and spawnPosOffset are both added by the list spawn, but the single-index
    /// spawn adds only SpawnPosOffset.
    /// </summary>
    private List<MagicAsset> toSpawnLocal = new  List<MagicAsset>();
    /// <summary>
    /// Kept parallel to spawnedObjectState: entry i says whether spawnedObject[i] is still out of
    /// the pool, and saved data uses the same indices.
    /// </summary>
    protected List<PooledObject> spawnedObject = new List<PooledObject>();
    protected List<bool> spawnedObjectState = new List<bool>();
    public virtual List<MagicAsset> ToSpawn
    {
        get => toSpawnLocal;
        set => toSpawnLocal = value;
    }

    public Action<GameObject> ToDoOnSpawned { get; set; }
    public Action<BasicObjectSpawner, GameObject> ToDoOnSpawnedOnce { get; set; }

    public int ID
    {
        get => randomUniqueID;
        set => randomUniqueID = value;
    }
    
    public IReadOnlyList<PooledObject>  SpawnedObj => spawnedObject;

    private void SetPrefabIDZero()
    {
    }

    

    /// <summary>
    /// The spawner is active if the override forces it on. Otherwise it must pass all of these: its
    /// ID is not in the do-not-spawn list, CanBeActiveOnAwake is true, the override does not force
    /// it off, and it has category -1 or its ID is listed. An inactive spawner disables its whole
    /// controller GameObject.
    /// </summary>
    public virtual void OnAwake()
    {
        
        if (!Application.isPlaying)
        {
            return;
        }
        
        var overrideActiveSpawner = OverrideActiveSpawner();
        if (overrideActiveSpawner == OverrideCanBeActive.OverrideActive || ( 
                !SingletonMagic<LevelManager>.singleton.IsIdInDoNotSpawnList(ID) && CanBeActiveOnAwake() && overrideActiveSpawner != OverrideCanBeActive.OverrideNotActive
                                                 && (GetCategory() == -1 || SingletonMagic<LevelManager>.singleton.IsIdInSpawnersList(ID))))
        {
            canSpawn = true;
            if(roomChangeDetector)
                roomChangeDetector.DoCheck(controller.Transform.position);
            // Loading starts here so assets are already loading before EffectiveSpawn polls for
            // them.
            ResourceLoader.singleton.LoadMany(GetDynamicReferences());

        }
        else
        {
            controller.GameObject.SetActive(false);
        }
    }
    
    public void Awake()
    {
        if (Application.isPlaying)
        {
            // Without a level layout, a spawner still at ID 0 gets a random ID, so it can pass the
            // NotGoodSeed check.
            if (!SingletonMagic<LevelManager>.singleton.LevelLayoutExists() && ID == 0)
            {
                ID = Random.Range(Int32.MinValue, Int32.MaxValue);
                Debug.Log($"## Awake with new ID : {controller.name} - {ID}");
            }
        }
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// The seed is the level seed plus localID, using 0 when there is no LevelManager. For example,
    /// level seed 1000 and ID 5 give System.Random(1005), so the same level and ID repeat the same
    /// picks.
    /// </summary>
    protected virtual System.Random GetCurrentRandom(int localID)
    {
        return new System.Random((SingletonMagic<LevelManager>.singleton ? SingletonMagic<LevelManager>.singleton.GetCurrentLevelSeed() : 0)+localID);
    }

    public virtual bool CanBeActiveOnAwake()
    {
        return true;
    }

    public enum NotReady
    {
        FarRoom,
        ManagersNotReady,
        NotEnoughInPool,
        NotGoodSeed,
        Ready,
        DisabledObject,
        ForcedReady
    }

    public enum OverrideCanBeActive
    {
        NoOverride,
        OverrideActive,
        OverrideNotActive
    }

    public virtual OverrideCanBeActive OverrideActiveSpawner()
    {
        return OverrideCanBeActive.NoOverride;
    }

    protected virtual void GenerateUniqueID()
    {
        ID = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
    }

    

    /// <summary>
    /// Returns true while any ToSpawn asset is not ready. The first miss starts the timer, and once
    /// maxTimeBeforeForceSpawnEvenNotReady has passed it returns false so spawning goes ahead
    /// anyway.
    /// </summary>
    protected bool AnyNotReady(bool log = true)
    {
        bool r = false;
        for (int i = 0; i < ToSpawn.Count; i++)
        {
            
            bool b = ResourceManager.IsAssetReadyToSpawn(ToSpawn[i]);
            if (!b )
            {
             
                r = true;
            }
        }

        if (!r)
        {
            return false;
        }

        if (timeSinceAskToSpawn <= 0.1f)
        {
            timeSinceAskToSpawn = Time.time;
        }
        else if (Time.time > timeSinceAskToSpawn + maxTimeBeforeForceSpawnEvenNotReady)
        {
            
            return false;
        }
        
        
        return true;
    }

    protected void LogReadyObjects()
    {
        for (int i = 0; i < ToSpawn.Count; i++)
        {
            
        }
    }

    /// <summary>
    /// canSpawn is set only by OnAwake's active branch. The coroutine waits one frame, polls
    /// readiness while refilling every asset's pool on NotEnoughInPool, and then spawns each asset
    /// in list order. When timeBetweenSpawn is above 0, it waits that long between spawns, reusing
    /// one WaitForSeconds.
    /// </summary>
    protected IEnumerator EffectiveSpawn()
    {
        if (!canSpawn)
        {
            Debug.Log("### " + controller.name + " - " + GetType().Name + " can't spawn.");
            
            yield break;
        }
        yield return null;
        NotReady reason;
        while (!IsReadyToSpawn(out reason))
        {
            if (reason == NotReady.NotEnoughInPool)
            {
                for (int i = 0; i < ToSpawn.Count; i++)
                {
                    PoolManager.RefillPoolIfNeeded(ToSpawn[i]);
            
                }
            }
            yield return null;
        }

        WaitForSeconds wait = null;
        if (timeBetweenSpawn > 0)
        {
            wait = new WaitForSeconds(timeBetweenSpawn);
        }
        for (int i = 0; i < ToSpawn.Count; i++)
        {
            var (g, p) = this.Spawn(i, transform.position + SpawnPosOffset + spawnPosOffset);
            if (invertHorizontalDirection)
            {
                // Mirrors the instance by negating its x scale; for example, (2,1,1) becomes
                // (-2,1,1).
                g.gameObject.transform.localScale = new Vector3(-1 * g.gameObject.transform.localScale.x, g.gameObject.transform.localScale.y, g.gameObject.transform.localScale.z);
            }

            if (rotationOffset != 0)
            {
                // Replaces the local rotation with a pure z rotation.
                g.gameObject.transform.localRotation = Quaternion.Euler(0,0,rotationOffset);
            }
            
            if(timeBetweenSpawn>0)
               yield return wait;
            
        }
    }
    
    /// <summary>
    /// Unlike the list version, this does not check canSpawn. It gives up when the object is
    /// disabled unless canSpawnOnDisabledObject is set, and it ignores out-of-range indices. An
    /// overridePosition of exactly (0,0,0) equals default, so it falls back to the spawner
    /// position.
    /// </summary>
    protected IEnumerator EffectiveSpawn(int indexToSpawn, float delay = 0, bool canSpawnOnDisabledObject = false, Vector3 overridePosition = default)
    {
        yield return null;
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        NotReady reason;
        while (!IsReadyToSpawn(out reason, canSpawnOnDisabledObject))
        {
            if (reason == NotReady.NotEnoughInPool)
            {
                for (int i = 0; i < ToSpawn.Count; i++)
                {
                    PoolManager.RefillPoolIfNeeded(ToSpawn[i]);
            
                }
            }
            if (reason == NotReady.DisabledObject)
            {
                yield break;
            }
            yield return null;
        }

        
        if (indexToSpawn >= 0 && indexToSpawn < ToSpawn.Count && transform)
        {
            this.Spawn(indexToSpawn,overridePosition == default ? transform.position + SpawnPosOffset : overridePosition);
        }
        
        
        
    }

    /// <summary>
    /// Uses StartupDone rather than PrepoolingDone, and checks neither disabled objects nor the
    /// forced-ready timeout except through AnyNotReady.
    /// </summary>
    public bool IsReadyToSpawn()
    {
        return LoadSchedulerNotifier.StartupDone && SingletonNoEdit<ResourceLoader>.singleton != null &&  SingletonNoEdit<ResourceLoader>.singleton .IsReadyForPrepool()&& !AnyNotReady() && ID != 0 && IsInUpdatedRoom();
    }

    /// <summary>
    /// The order of the checks sets which reason wins, and the timeout comes first. For example,
    /// with a limit of 10 and a first call at t=3, every call after t=13 returns ForcedReady, even
    /// if the managers are not ready.
    /// </summary>
    public bool IsReadyToSpawn(out NotReady reason, bool canSpawnOnDisabledObject = false)
    {
        
        reason = NotReady.Ready;
        if (timeSinceAskToSpawn <= 0.1f)
        {
            timeSinceAskToSpawn = Time.time;
        }

        if (Time.time > timeSinceAskToSpawn + maxTimeBeforeForceSpawnEvenNotReady)
        {
            reason = NotReady.ForcedReady;
            return true;
        }
        
        if (!LoadSchedulerNotifier.PrepoolingDone ||SingletonNoEdit<ResourceLoader>.singleton == null || !SingletonNoEdit<ResourceLoader>.singleton.IsReadyForPrepool())
        {
            reason = NotReady.ManagersNotReady;
            return false;
        }
        // !this uses Unity's destroyed-object check, so a destroyed spawner reports
        // DisabledObject.
        if (!this || (!canSpawnOnDisabledObject && (!gameObject || !gameObject.activeInHierarchy)))
        {
            reason = NotReady.DisabledObject;
            return false;
        }
        if (ID == 0)
        {
            reason = NotReady.NotGoodSeed;
            return false;
        }
        if(!IsInUpdatedRoom())
        {
            reason = NotReady.FarRoom;
            return false;
        }
        if (AnyNotReady())
        {
            reason = NotReady.NotEnoughInPool;
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Refreshes the detector's room before asking GridManager; without a detector the room always
    /// counts as updated.
    /// </summary>
    private bool IsInUpdatedRoom()
    {
        
        if (roomChangeDetector)
        {
            roomChangeDetector.DoCheck(controller.Transform.position);
        }
        return roomChangeDetector == null || SingletonMagic<GridManager>.singleton.RoomIsUpdated(roomChangeDetector.myRoom);
    }

    /// <summary>
    /// Runs after each spawn; instance can be null only up to the callbacks.
    /// </summary>
    public virtual void OnSpawned(GameObject instance, PooledObject p, int index)
    {
        var childController = instance == null ? null : instance.GetComponentInChildren<MagicCustomController>();
        if (childController != null)
        {
            childController.Spawner = controller;
        }
        ToDoOnSpawned?.Invoke(instance);
        ToDoOnSpawnedOnce?.Invoke(this, instance);
        ToDoOnSpawnedOnce = null;
        hasSpawned = true;
        if (p)
        {
            spawnedObject.Add(p);
            spawnedObjectState.Add(true);
            p.onRelease +=  OnReleaseSpawnedObject;
        }
        
        // For a secret-door ID, every recorded object is hidden, including ones spawned earlier;
        // EnableInDoor shows them again.
        if(SingletonMagic<LevelManager>.singleton.IsIdInSecretDoorList(ID))
        {
            
            foreach (var VARIABLE in spawnedObject)
            {
                VARIABLE.gameObject.SetActive(false);
            }
        }
        
        // With setRootAsParent and a null root, SetParent(null) detaches the instance; without
        // setRootAsParent, it is only moved to root.
        if (setRootAsParent)
        {
            instance.transform.SetParent(root);
        }else if (root)
        {
            instance.transform.position = root.transform.position;
        }

        MagicCustomController spawnedController = instance.GetComponent<MagicCustomController>();
        if (spawnedController)
        {
            // Flags and actions are applied at the end of the frame instead of immediately.
            Magic.Helpers.MagicUtility.RunAtEndOfFrame(() =>
            {
                ApplyOnSpawned(spawnedController);
            });
        }

        // Passing this spawner's ID to nested dynamic holders gives them the same seed, so their
        // random picks follow this spawner's.
        if (p != null && p.AllDynamicRef != null)
        {
            for (int i = 0; i < p.AllDynamicRef.Count; i++)
            {
                if (p.AllDynamicRef[i] != null)
                {
                    (p.AllDynamicRef[i] as IDynamicReferenceHolder).SetIDAndRefresh(ID);
                }
                
                
            }
        }
        
             
        // Checks only the index just added, against any saved data that is already loaded.
        if (p)
            CheckSpawnedObjectStatusInSavableData(spawnedObject.Count - 1);
    }
    
    /// <summary>
    /// Null actions are skipped, and each action receives the first behavior of the spawned
    /// controller.
    /// </summary>
    protected void ApplyOnSpawned(MagicCustomController spawnedController)
    {
        spawnedController.AddFlags(toApplyOnSpawned);
        for (int i = 0; i < actionsToApplyOnSpawned.Count; i++)
        {
            if(actionsToApplyOnSpawned[i])
                actionsToApplyOnSpawned[i].Action(spawnedController.allBehaviors.First());
        }
    }

   

    protected List<MagicAsset> toLoadAssets = new List<MagicAsset>();
    /// <summary>
    /// Results are cached in toLoadAssets and recomputed only when ID is non-zero and the cache is
    /// empty. The list starts as a copy of ToSpawn. The first asset that maps to a RandomList
    /// appends its seeded picks, and the loop stops there, so later assets are never looked up.
    /// </summary>
    public virtual List<MagicAsset> GetDynamicReferences()
    {
        if (ID != 0)
        {
            if (toLoadAssets.Count == 0)
            {
                toLoadAssets.Clear();
                if (ToSpawn != null)
                {
                    toLoadAssets.AddRange(ToSpawn);
                    for (int i = 0; i < ToSpawn.Count; i++)
                    {
                        RandomList dynamicRandomList = RandomListMapper.GetRandomList(ToSpawn[i]);
                        if (dynamicRandomList)
                        {
                            System.Random rand = GetCurrentRandom(ID);
                          
                            dynamicRandomList.GetAssetToSpawn(rand, toLoadAssets);
                            return toLoadAssets;
                        }
                    }
                }
            }
        }
        return toLoadAssets;
    }

    /// <summary>
    /// Clearing the cache forces a recompute with the new ID. ToSpawn then refers to that same
    /// computed list, which is loaded straight away.
    /// </summary>
    public virtual void SetIDAndRefresh(int newID)
    {
        this.ID = newID;
        toLoadAssets.Clear();
        ToSpawn = GetDynamicReferences();
        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(toSpawnLocal);
    }

    /// <summary>
    /// Outside play mode the ID stays 0, so the serialized ID of an edited spawner is not kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (roomChangeDetector == null)
        {
            roomChangeDetector = controller.GetComponentInChildren<RoomChangeDetector>();
        }

        if (!Application.isPlaying)
        {
            ID = 0;
        }
    }

    public virtual IEnumerator OnPrePool()
    {
        yield break;
    }

    /// <summary>
    /// Restarts the readiness timer when the pooled instance is created.
    /// </summary>
    public virtual void OnInstantiate()
    {
        timeSinceAskToSpawn = Time.time;
    }

    /// <summary>
    /// A reused instance answers NotGoodSeed until it gets a new ID.
    /// </summary>
    public virtual void OnRelease()
    {
        ID = 0;
    }

    public int GetCategory()
    {
        return category;
    }

    public void DisableInDoor(RoomData roomData, bool isSecret = false)
    {
  

    }

    /// <summary>
    /// Uses the same list and category test as OnAwake, without the override, before showing
    /// recorded objects again.
    /// </summary>
    public void EnableInDoor(RoomData roomData)
    {
        if(!SingletonMagic<LevelManager>.singleton.IsIdInDoNotSpawnList(ID) &&
           (GetCategory() == -1 || SingletonMagic<LevelManager>.singleton.IsIdInSpawnersList(ID)))
        {
            foreach (var VARIABLE in spawnedObject)
            {
                VARIABLE.gameObject.SetActive(true);
            }
            if(roomChangeDetector)
                roomChangeDetector.DoCheck(controller.Transform.position);
        }
     
       
    }

    /// <summary>
    /// The entry stays in the list with its flag set to false, so indices still line up with saved
    /// data.
    /// </summary>
    private void OnReleaseSpawnedObject(PooledObject po)
    {
        for (int i = 0; i < spawnedObject.Count; i++)
        {
            if (po == spawnedObject[i])
            {
                spawnedObject[i].onRelease -= OnReleaseSpawnedObject;
                spawnedObjectState[i] = false;
            }
        }
    }

    /// <summary>
    /// Stores per-index object names and active flags; restore matches them by position in
    /// spawnedObject.
    /// </summary>
    [Serializable]
    public class BasicObjectSpawnerSavedData : SaveIdentifierHolder.GPESaveData
    {
        public bool hasSpawned;
        
        [Serializable]
        public class SpawnedObjectInfo
        {
            public string objectName;
            public bool isActive = true;
        }
        
        public List<SpawnedObjectInfo> spawnedObjects;
    }
    
    /// <summary>
    /// Returns null when saving is off. It reuses loadedData and rebuilds the object list from the
    /// current spawnedObject and spawnedObjectState.
    /// </summary>
    public virtual SaveIdentifierHolder.GPESaveData FillSavableData()
    {
        if (!saveSpawnerStatus)
        {
            return null;
        }
        
        if(loadedData == null)
            loadedData = new BasicObjectSpawnerSavedData();

        loadedData.hasSpawned = spawnedObject.Count != 0;
        loadedData.spawnedObjects = new List<BasicObjectSpawnerSavedData.SpawnedObjectInfo>();

        for (int i = 0; i < spawnedObject.Count; i++)
        {
            BasicObjectSpawnerSavedData.SpawnedObjectInfo loadedInfo = new BasicObjectSpawnerSavedData.SpawnedObjectInfo();
            loadedInfo.objectName = spawnedObject[i].name;
            loadedInfo.isActive = spawnedObjectState[i];

            loadedData.spawnedObjects.Add(loadedInfo);
        }
        
        return loadedData;
    }

    /// <summary>
    /// Objects already spawned are checked now; anything spawned later is checked from OnSpawned
    /// against this stored data.
    /// </summary>
    public virtual void ApplySavableData(SaveIdentifierHolder.GPESaveData data)
    {
        if (!saveSpawnerStatus)
        {
            return;
        }
        
        if (!(data is BasicObjectSpawnerSavedData))
        {
            return;
        }
        
        loadedData = data as BasicObjectSpawnerSavedData;
        
        if (hasSpawned)
        {
            for (int i = 0; i < spawnedObject.Count; i++)
            {
                CheckSpawnedObjectStatusInSavableData(i);
            }
        }
    }

    /// <summary>
    /// Releases the object again when the saved entry at the same index has the same name and was
    /// inactive; indices past the saved count are ignored. For example, saved [A active, B
    /// inactive] releases B when it is spawned at index 1.
    /// </summary>
    private void CheckSpawnedObjectStatusInSavableData(int instanceIndex)
    {
        if (loadedData == null)
        {
            return;
        }

        if (instanceIndex < loadedData.spawnedObjects.Count)
        {
            if (loadedData.spawnedObjects[instanceIndex].objectName == spawnedObject[instanceIndex].name
                && !loadedData.spawnedObjects[instanceIndex].isActive)
            {
                PoolManager.Release(spawnedObject[instanceIndex], false, true);
            }
        }
    }
}

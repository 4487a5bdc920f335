using System.Collections;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.NodeContent;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.Events;
using Magic.StateMachine;
using Magic.Singleton;
using UnityEngine.AddressableAssets;
using System.Linq;
using System;
using FMODUnity;
using FMOD.Studio;
using Sirenix.OdinInspector;
#if UNITY_EDITOR
using UnityEditor;
using Magic.Editor;
#endif
[System.Serializable]
public class FlagToWeaponData : FlagToPooledList, IScannableResourceMap
{


    [System.NonSerialized]
    protected List<ASG_Group> extractDataFrom = new List<ASG_Group>();
    [SerializeField, HideInInspector]
    private List<string> serializedSources;
    public Flag defaultWeapon;

    protected override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
    }
    protected override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        if (extractDataFrom == null) return;
    }
    public void OnInspect(MagicAsset asset)
    {

    }


    public override void GenerateData()
    {

    }



    public void OnScan(MagicAsset asset)
    {

    }

    public List<MagicAsset> GetResourceForAsset(MagicAsset asset)
    {
        return null;
    }
    private bool FixMissingReferenceKey(KeyValuePair<SerializableFlag, List<MagicAsset>> entry, List<string> issues)
    {
        if (entry.Key == SerializableFlag.Invalid)
        {
            allData.Remove(entry.Key);
            issues.Add($"Remove FlagToData MissingReference entry {entry.Key}.");
            return true;
        }
        return false;
    }

    private bool UpdateEntry(KeyValuePair<SerializableFlag, List<MagicAsset>> entry, List<string> issues)
    {



        return false;
    }
    public bool OnFixContent(EResourceMapFixType fixType, List<string> issues)
    {
        bool someAssetChanged = false;

        foreach (var entry in allData.ToList())
        {
            if ((fixType & EResourceMapFixType.MissingReferenceKeyAsset) > 0 && FixMissingReferenceKey(entry, issues))
            {
                someAssetChanged = true;
            }
            else if ((fixType & EResourceMapFixType.MissingResources) > 0 && UpdateEntry(entry, issues))
            {
                someAssetChanged = true;
            }
        }

        return someAssetChanged;
    }

    public void OnDelete(MagicAsset asset)
    {
        foreach (var entry in allData)
        {
            var index = entry.Value.IndexOf(asset);
            if (index >= 0)
            {
                entry.Value.RemoveAt(index);
                Debug.Log($"{nameof(FlagToWeaponData)} - {asset.Guid} removed.");
            }
        }
    }
}
public class ListenSpawnerThenLink : SerializedMonoBehaviour
{
    public BasicObjectSpawner spawner;
    public INeedLinkFromSpawner[] linkTo;

    public void Awake()
    {
        spawner.ToDoOnSpawned += OnSpawned;
    }

    private void OnSpawned(GameObject obj)
    {
        for (int i = 0; i < linkTo.Length; i++)
        {

            linkTo[i]?.Link(obj);
        }
    }
}
public class LoadingBag : MagicBehavior, IOnStart
{
    [System.Serializable]
    public class Couple : FlagDataCouple<LoadingBag_Data>
    {

    }
    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<LoadingBag_Data, Couple>
    {

    }
    public CustomFlagToData allData = new CustomFlagToData();
    public GameObject[] toEnableWhenAllLoaded;
    public UnityEngine.Object Holder => this;

    protected override void LinkAllDependencies()
    {

    }
    public void OnStart()
    {
        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(allData.CurrentData.assets);

        if (toEnableWhenAllLoaded.Length > 0)
        {
            SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(MagicUtility.RunWhenTrue(ActivateAll, AllReady));
        }

    }
    public bool AllReady()
    {
        for (int i = 0; i < allData.CurrentData.assets.Count; i++)
        {
            if (!ResourceManager.IsAssetReadyToSpawn(allData.CurrentData.assets[i])) return false;
        }
        return true;
    }
    public void ActivateAll()
    {
        for (int i = 0; i < toEnableWhenAllLoaded.Length; i++)
        {
            toEnableWhenAllLoaded[i].SetActive(true);
        }
    }




}
public class LoadingBag_Data : GameData
{
    public List<MagicAsset> assets;
}

public class LootBehavior : BasicObjectSpawner, ILootable, IPooled, IConditionnalPool, IDuplicable
{

    private List<MagicAsset> toSpawn = new();
    private List<ObjectAndWeight> lootToSpawn = new();

    public override List<MagicAsset> ToSpawn { get { return toSpawn; } set { toSpawn = value; } }
    public Transform spawnPosition;
    public RandomList loot;
    public bool onlyLootIfInCamera;
    public bool forceIDGenOnAwake = false;
    public DamageReceiver damageR;


    public bool CanBePooled => false;
    public override void OnAwake()
    {
        base.OnAwake();


        if (ID == 0) GenerateUniqueID();


        if (Application.isPlaying)
        {
            toSpawn = GetChosenOnes(ID);
            SingletonNoEdit<ResourceLoader>.singleton.LoadMany(ToSpawn);
            for (int i = 0; i < ToSpawn.Count; i++)
            {
                SingletonNoEdit<ResourceLoader>.singleton.LoadMany(SingletonScriptableObject<FlagMapper>.Instance.GetResourceForAsset(ToSpawn[i]));
            }
        }
        if (loot == null)
        {
            Debug.LogWarning($"{gameObject.name} - {name} has no randomList.");
            return;
        }
        loot.OnRandomListChanged += OnListChange;

    }
    public override void OnInstantiate()
    {
        base.OnInstantiate();
        if (ID == 0 || forceIDGenOnAwake) GenerateUniqueID();
    }
    public void OnDestroy()
    {
        if (loot != null && loot.OnRandomListChanged != null) loot.OnRandomListChanged -= OnListChange;
    }
    protected List<MagicAsset> GetChosenOnes(int localID)
    {
        var rand = GetCurrentRandom(localID);
        List<MagicAsset> toRet = null;
        if (loot) toRet = GetLoot(rand);
        if (toRet == null) toRet = new List<MagicAsset>();
        return toRet;
    }
    public RandomList GetList() => loot;
    public List<MagicAsset> GetLoot(System.Random rand)
    {
        loot.GetAssetToSpawn(rand, out lootToSpawn);
        toSpawn.Clear();
        for (int i = 0; i < lootToSpawn.Count; i++)
        {
            if (lootToSpawn[i] is AssetAndWeight) toSpawn.Add((lootToSpawn[i] as AssetAndWeight).asset);
        }
        return toSpawn;
    }
    public void DoLoot()
    {
        if (!controller.GameObject.activeInHierarchy) return;
        if (onlyLootIfInCamera && !SerializedSingletonMagic<ClassicPlayerCamera>.singleton.IsInCamera(transform.position)) return;

        if (spawnPosition) SpawnPosOffset = spawnPosition.transform.position - transform.position;
        int currentCpt = 0;
        for (int i = 0; i < lootToSpawn.Count; i++)
        {
            if (lootToSpawn[i] is BuyableItemAndWeight casted)
            {
                try
                {
                    for (int j = 0; j < lootToSpawn[i].CurrentCpt; j++)
                    {
                        var buyableItem = casted.item;
                        try
                        {
                            var item = PoolManager.Instantiate(SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance.pickablePrefab, SpawnPosOffset + transform.position);
                            if (item.Item1)
                            {
                                OnSpawnedPickable(item.Item1, i);
                                if (item.Item1.GetComponentInChildren<MagicCustomController>() is MagicCustomController o && o)
                                {
                                    ApplyOnSpawned(o);
                                    InGameShopItemTrigger shopItemTrigger = null;
                                    if (o.TryGetSpecificBehavior<InGameShopItemTrigger>(ref shopItemTrigger))
                                    {
                                        shopItemTrigger.AssociatedBuyableItem = buyableItem;
                                    }
                                }
                            }

                        }
                        catch (Exception)
                        {

                        }

                    }
                }
                catch { }
                continue;

            }
            lootToSpawn[i].ComputeCpt();
            for (int j = 0; j < lootToSpawn[i].CurrentCpt; j++)
            {
                SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(EffectiveSpawn(i, currentCpt * timeBetweenSpawn, true, SpawnPosOffset + transform.position));
                currentCpt++;
            }

        }
    }
    public void OnSpawnedPickable(GameObject instance, int index)
    {
        var c = instance.GetComponent<MagicCustomController>();
        if (c && lootToSpawn[index].toApply != null)
        {
            for (int i = 0; i < lootToSpawn[index].toApply.Length; i++)
            {
                if (lootToSpawn[index].toApply[i] && lootToSpawn[index].toApply[i] is EjectOnApplyDamage)
                {
                    Magic.StateMachine.StateMachine sm = null;
                    if (c.TryGetSpecificBehavior<Magic.StateMachine.StateMachine>(ref sm))
                    {
                        sm.OnStart();
                    }
                    EjectionManager ejectionManager = null;
                    if (c.TryGetSpecificBehavior<EjectionManager>(ref ejectionManager))
                    {
                        lootToSpawn[index].toApply[i].Action(ejectionManager, damageR && damageR.lastFightCollider ? damageR.lastFightCollider.CurrentFightComponent : null);
                    }

                }
                else if (lootToSpawn[index].toApply[i]) lootToSpawn[index].toApply[i].Action(c);
            }
        }
        if (c)
        {
            var shopItemTrigger = c.GetComponentInChildren<InGameShopItemTrigger>();
            if (shopItemTrigger)
                shopItemTrigger.JustLooted = true;
        }

    }
    public override void OnRelease()
    {

    }
    public override void OnSpawned(GameObject instance, PooledObject p, int index)
    {
        base.OnSpawned(instance, p, index);

        if (instance.GetComponent<MagicCustomController>() is MagicCustomController c && c && lootToSpawn[index] != null && lootToSpawn[index].toApply != null)
        {
            for (int i = 0; i < lootToSpawn[index].toApply.Length; i++)
            {
                if (lootToSpawn[index].toApply[i] && lootToSpawn[index].toApply[i] is EjectOnApplyDamage)
                {
                    Magic.StateMachine.StateMachine sm = null;
                    if (c.TryGetSpecificBehavior<Magic.StateMachine.StateMachine>(ref sm))
                    {
                        sm.OnStart();
                    }
                    EjectionManager ejectionManager = null;
                    if (c.TryGetSpecificBehavior<EjectionManager>(ref ejectionManager))
                    {
                        lootToSpawn[index].toApply[i].Action(ejectionManager, damageR && damageR.lastFightCollider ? damageR.lastFightCollider.CurrentFightComponent : null);
                    }

                }
                else if (lootToSpawn[index].toApply[i]) lootToSpawn[index].toApply[i].Action(c);
            }
        }

    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (damageR == null) damageR = controller.GetComponentInChildren<DamageReceiver>();
    }
    public override List<MagicAsset> GetDynamicReferences()
    {
        List<MagicAsset> toRet = GetChosenOnes(ID);
        var fFromBase = base.GetDynamicReferences();
        if (fFromBase != null)
        {
            for (int i = 0; i < fFromBase.Count; i++)
            {
                toRet.AddUniqueList(fFromBase[i]);
            }
        }
        return toRet;
    }
    public void OnListChange()
    {
        if (this == null)
        {
            var lList = GetList();
            lList.OnRandomListChanged -= OnListChange;
            return;
        }
        toSpawn = GetChosenOnes(ID);
        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(ToSpawn);
        for (int i = 0; i < ToSpawn.Count; i++)
        {
            SingletonNoEdit<ResourceLoader>.singleton.LoadMany(SingletonScriptableObject<FlagMapper>.Instance.GetResourceForAsset(ToSpawn[i]));
        }
    }
    private class LootToSpawn
    {
        public MagicAsset asset;
        public GameAction[] toApply;
        public int cpt = 1;
    }
}
[ExecuteInEditMode]

public class RandomFlagBehaviour : MagicBehavior, ILootable, IDynamicReferenceHolder, ICategoryAccessor, IFlagable
{

    [System.Serializable]
    public class RandomListDataCouple : FlagDataCouple<RandomList>
    {

    }
    [System.Serializable]
    public class RandomListFlagToData : FlagToDataList<RandomList, RandomListDataCouple>
    {

    }
    public RandomListFlagToData lootData = new RandomListFlagToData();
    public int randomUniqueID;
    private List<Flag> randomFlags = new List<Flag>();
    public int ID { get => randomUniqueID; set => randomUniqueID = value; }
    public List<Flag> RandomFlags { get => randomFlags; protected set => randomFlags = value; }
    public bool FreezeUpdate { get; set; } = false;

    List<ObjectAndWeight> randomListObjSelected = new List<ObjectAndWeight>();
    bool needToInit;

    #region Editor


    private void SetPrefabIDZero()
    {
    }

    #endregion
    public void Awake()
    {

        if (Application.isPlaying)
        {
            if (ID != 0) GetLoot(GetCurrentRandom(ID));
            needToInit = true;
        }
        var list = GetList();
        if (list)
            list.OnRandomListChanged += OnListChange;

    }
    public void OnDestroy()
    {
        var list = GetList();
        if (list)
            list.OnRandomListChanged -= OnListChange;
    }
    private void GenerateUniqueID()
    {
        randomUniqueID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
    }
    protected List<Flag> GetChosenOnes(int localID)
    {
        var rand = GetCurrentRandom(localID);
        List<Flag> toRet = null;
        if (lootData != null && lootData.CurrentData) toRet = GetLoot(rand);
        return toRet;
    }
    protected System.Random GetCurrentRandom(int localID)
    {
        int levelSeed = 0;
        try
        {
            levelSeed = SingletonMagic<DefaultNamespace.General.LevelManager>.singleton ? SingletonMagic<DefaultNamespace.General.LevelManager>.singleton.GetCurrentLevelSeed() : 0;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
        return new System.Random(levelSeed + localID);
    }
    public RandomList GetList() => lootData?.CurrentData;
    public List<Flag> GetLoot(System.Random rand)
    {
        try
        {
            if (lootData != null && lootData.CurrentData != null) lootData.CurrentData.GetAssetToSpawn(rand, out randomListObjSelected);
            randomFlags.Clear();
            for (int i = 0; i < randomListObjSelected.Count; i++)
            {
                if (randomListObjSelected[i] is FlagAndWeight && randomListObjSelected[i] != null)
                {
                    randomFlags.Add((randomListObjSelected[i] as FlagAndWeight).flag);
                }
            }

        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }



        return randomFlags;
    }
    protected override void LinkAllDependencies()
    {

    }
    public List<MagicAsset> GetDynamicReferences()
    {
        List<Flag> toLoad = GetChosenOnes(ID);
        List<MagicAsset> toRet = new();

        try
        {
            if (toLoad != null)
            {
                if (SingletonSerializedScriptableObject<FlagToPooledList>.Instance)
                {
                    for (int i = 0; i < toLoad.Count; i++)
                    {
                        toRet.AddRangeUniqueList(SingletonSerializedScriptableObject<FlagToPooledList>.Instance.GetData(toLoad[i]));
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
        return toRet;
    }
    public virtual IEnumerator OnPrePool()
    {
        yield break;
    }



    public virtual void OnInstantiate()
    {
    }
    public virtual void OnRelease()
    {
    }
    public void OnSpawned(GameObject instance, PooledObject pooledComponent, int index)
    {

    }

    public void SetIDAndRefresh(int newID)
    {
        ID = newID;
        var newMapper = GetDynamicReferences();
        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(newMapper, true);
    }
    public int GetCategory()
    {
        return -1;
    }

    public void DoLoot()
    {

    }
    public void SetThisFlags(List<Flag> flags)
    {
        var list = GetList();
        if (list)
            list.OnRandomListChanged -= OnListChange;

        if (lootData != null) lootData.RefreshCurrentDataFromFlags(flags);
        if (list)
            list.OnRandomListChanged += OnListChange;
        if (needToInit)
        {
            randomFlags = GetChosenOnes(ID);
            if (randomFlags != null && SingletonSerializedScriptableObject<FlagToPooledList>.Instance)
            {


                for (int i = 0; i < RandomFlags.Count; i++)
                {
                    if (RandomFlags[i])
                    {
                        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(SingletonSerializedScriptableObject<FlagToPooledList>.Instance.GetData(RandomFlags[i]));
                    }
                }
            }
            needToInit = false;
        }
    }
    public void OnListChange()
    {
        if (this == null)
        {
            var lList = GetList();
            if (lList)
                lList.OnRandomListChanged -= OnListChange;
            return;
        }

        if (FreezeUpdate) return;
        randomFlags = GetChosenOnes(ID);
        if (randomFlags == null) return;

        if (SingletonSerializedScriptableObject<FlagToPooledList>.Instance)
        {
            for (int i = 0; i < RandomFlags.Count; i++)
            {
                SingletonNoEdit<ResourceLoader>.singleton.LoadMany(SingletonSerializedScriptableObject<FlagToPooledList>.Instance.GetData(RandomFlags[i]));
            }
        }

    }
}

[System.Serializable]
public abstract class ObjectAndWeight : ObjectContainer
{
    public abstract string EditorDescription { get; }
    public int minCount = 1;
    public int maxCount = 1;
    [Range(0, 1)]
    public float chancesToBeZero = 0.0f;
    public GameAction[] toApply = new GameAction[0];

    /// <summary>
    /// Store the value once computed
    /// </summary>
    public float CurrentChancesToBeZero { get; protected set; }


    public int CurrentCpt { get => currentCpt; protected set => currentCpt = value; }
    private int currentCpt;
    public override float TotalWeight { get => weight; protected set => weight = value; }
    public override float CurrentTotalWeight { get => CurrentWeight; protected set => CurrentWeight = value; }

    /// <summary>
    /// Gettable and settable minimum count to know how many object will spawn
    /// </summary>
    public int CurrentMinCount { get; protected set; }
    /// <summary>
    /// Gettable and settable maximum count to know how many object will spawn
    /// </summary>
    public int CurrentMaxCount { get; protected set; }
    public void CountCheck()
    {
        if (minCount > maxCount) maxCount = minCount;
    }
    public void ComputeCpt()
    {
        if (UnityEngine.Random.value < CurrentChancesToBeZero)
        {
            CurrentCpt = 0;
            return;
        }

        CurrentCpt = UnityEngine.Random.Range(CurrentMinCount, CurrentMaxCount + 1);
    }
    protected override void ReinitCurrentValue()
    {
        base.ReinitCurrentValue();
        CurrentMinCount = minCount;
        CurrentMaxCount = maxCount;
        CurrentChancesToBeZero = chancesToBeZero;
        ComputeCpt();
    }
    protected override void RefreshContainerWithModifier(GlobalDataModifier.RandomListModifier modifier)
    {
        base.RefreshContainerWithModifier(modifier);
        if (modifier.changeMinCount)
        {
            CurrentMinCount = modifier.minCountChangeParameters.ApplyOperation(minCount, CurrentMinCount);
        }
        if (modifier.changeMaxCount)
        {
            CurrentMaxCount = modifier.maxCountChangeParameters.ApplyOperation(maxCount, CurrentMaxCount);

        }
        if (modifier.changeChancesToBeZero)
        {
            CurrentChancesToBeZero = modifier.chancesToBeZeroParameters.ApplyOperation(chancesToBeZero, CurrentChancesToBeZero);
        }
        ComputeCpt();

    }
    public override void RefreshTotalWeight()
    {

    }
    public override void RefreshCurrentTotalWeight()
    {

    }

    public override int GetTotalAssetCount()
    {
        return 1;
    }
    public override void FillAllAssets(ref List<MagicAsset> allAssetsList)
    {

    }
    public override void FillAllAssetsAsScriptable(ref List<ScriptableObject> allGameData)
    {

    }



    public ObjectAndWeight()
    {
        isInactive = false;
        toApply = new GameAction[0];
        tags = new List<string>();
    }
    public ObjectAndWeight(ObjectAndWeight toCopy)
    {
        minCount = toCopy.minCount;
        maxCount = toCopy.maxCount;
        toApply = toCopy.toApply;
        weight = toCopy.weight;
        currentCpt = toCopy.currentCpt;
        CurrentCpt = toCopy.CurrentCpt;
        chancesToBeZero = toCopy.chancesToBeZero;
        CurrentChancesToBeZero = toCopy.CurrentChancesToBeZero;
        CurrentMinCount = toCopy.CurrentMinCount;
        CurrentMaxCount = toCopy.CurrentMaxCount;
    }
}

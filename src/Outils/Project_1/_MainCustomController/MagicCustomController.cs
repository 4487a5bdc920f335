/*
 * Hub component that gathers MagicBehavior children and forwards Unity's lifecycle and update
 * calls to them. GetAllMagicBehaviours collects behaviors into allBehaviors, and UpdateAllOnEvt
 * sorts them into serialized Object arrays, one per callback interface. Awake casts those arrays
 * into typed lists. While enabled, the controller sits in the static allControllers list and, if
 * it has a controllerType, in RegisterControllerHandler. It also keeps its own flags merged with
 * global and type flags, pushes them to behaviors, offers type-based lookups, and uses
 * shouldDoNextEnableCallBacks so pooling can toggle it without running the enable and disable
 * work.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public partial class MagicCustomController : MonoBehaviour, IGroupFlagable, IDeepReferencer, IPooled
{

    [Space(10f)]
    public string customControllerName = "NoName";
    [RegisterControllerCategory]
    public string controllerType = "None";
    [ControllerTagsList]
    public List<string> controllerTags = new List<string>();
    [HideInInspector]
    public PooledObject pooled;
    public GameObject allCollidersHandler;

    /// <summary>
    /// Shared by every instance. OnEnable stores the index returned by Add, and Remove needs that
    /// index back.
    /// </summary>
    public static CheapList<MagicCustomController> allControllers = new CheapList<MagicCustomController>(30);
    public bool DoUpdates { get; set; } = true;
    /// <summary>
    /// While false, OnEnable and OnDisable return at once, so toggling enabled skips registration
    /// and all behavior callbacks.
    /// </summary>
    private bool shouldDoNextEnableCallBacks = true;
    /// <summary>
    /// -1 means not currently in allControllers; the type index below uses the same convention with
    /// RegisterControllerHandler.
    /// </summary>
    private int currentControllerListIndex = -1;
    private int currentControllerTypeListIndex = -1;
    public string Name
    {
        get
        {
            return customControllerName;
        }
    }

    public Transform Transform
    {
        get
        {
            return cachedTransform;
        }
        set
        {
            cachedTransform = value;
        }
    }
    public GameObject GameObject
    {
        get
        {
            return gameObject;
        }
    }

    [SerializeField]
    public List<MagicBehavior> allBehaviors = new List<MagicBehavior>();
    /// <summary>
    /// Unity cannot serialize interface-typed lists, so each callback set is stored as an Object
    /// array and cast back in DeserializeInterfaces.
    /// </summary>
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnAwakeSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnStartSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnEnableSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnDisableSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnDestroySerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnUpdateSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnLateUpdateSerialized = new UnityEngine.Object[0];
    [SerializeField][HideInInspector]
    private UnityEngine.Object[] allOnFixedUpdateSerialized = new UnityEngine.Object[0];

    /// <summary>
    /// Runtime lists filled in Awake by appending, so each one matches its serialized array only if
    /// Awake runs once.
    /// </summary>
    [HideInInspector]
    private List<IOnAwake> allOnAwake = new List<IOnAwake>();
    [HideInInspector]
    private List<IOnStart> allOnStart = new List<IOnStart>();
    [HideInInspector]
    private List<IOnEnable> allOnEnable = new List<IOnEnable>();
    [HideInInspector]
    private List<IOnDisable> allOnDisable = new List<IOnDisable>();
    [HideInInspector]
    private List<IOnDestroy> allOnDestroy = new List<IOnDestroy>();
    [HideInInspector]
    private List<IOnUpdate> allOnUpdate = new List<IOnUpdate>();
    [HideInInspector]
    private List<IOnLateUpdate> allOnLateUpdate = new List<IOnLateUpdate>();
    [HideInInspector]
    private List<IOnFixedUpdate> allOnFixedUpdate = new List<IOnFixedUpdate>();

    #region BONUS
    /// <summary>
    /// Merged flag view returned by CurrentActiveFlags, while currentActiveFlags holds only the
    /// flags added to this controller.
    /// </summary>
    private List<Flag> bufferActive = new List<Flag>();


    private List<Flag> currentActiveFlags = new List<Flag>();
    public List<Flag> CurrentActiveFlags
    {
        get
        {
            return bufferActive;
        }
        // Rebuilds the merged view each time it is set: the controller's own flags first, then
        // global flags, then flags for controllerType. Each source is added uniquely, so a flag
        // from two sources appears once, and nulls are dropped at the end.
        private set
        {
            currentActiveFlags = value;

           
            bufferActive.Clear();
            MagicGameObject.AddRangeUniqueList(bufferActive, currentActiveFlags);
            MagicGameObject.AddRangeUniqueList(bufferActive, SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);

            //Comme ça quand j'ajoute le flag [ID_PLAYER] à un personnage il aura aussi tout plein d'autres flag en plus comme ID_NPC_ENEMY_UNIT
            if (controllerType != "None" && controllerType != "")
            {
                SingletonMagic<GlobalFlagsHandler>.singleton.AddFlagsFromControllerType(controllerType, bufferActive);
            }

            bufferActive = MagicUtility.RemoveNull(bufferActive);
        }
    }
    public List<Flag> ForceCurrentActiveFlags
    {
        set
        {
            // Compares against the merged list, not the own list. A value already matching the
            // merged set changes nothing, and otherwise it becomes the new own list and behaviors
            // are refreshed.
            if (!MagicGameObject.ListAreTheSame(CurrentActiveFlags, value))
            {
                CurrentActiveFlags = value;
                RefreshAllBehaviorFlags();
            }
        }
    }

    public UnityEngine.Object Holder
    {
        get
        {
            return this;
        }
    }

    public MagicCustomController Spawner
    {
        get;
        set;
    }

    #endregion

    #region UNITY_FUNCTIONS
    /// <summary>
    /// Order matters here: the typed lists must exist before OnAwake runs, and the collider and
    /// state table is built before the initial collider parent is recorded.
    /// </summary>
    void Awake()
    {
        Transform = transform;
        DeserializeInterfaces();
        for (int i = 0; i < allOnAwake.Count; i++)
        {
            if (allOnAwake[i] != null)
                allOnAwake[i].OnAwake();
        }

        CreateColliderAndStatesIfNeeded();
        initDone = true;

        if (allCollidersHandler)
        {
            // Fallback parent for PutBackAllColliders when no parent was saved by
            // PutCollidersFarAway.
            initialColliderParent = allCollidersHandler.transform.parent;
        }
    }

    void Start()
    {
        for (int i = 0; i < allOnStart.Count; i++)
        {
            if (allOnStart[i] != null)
                allOnStart[i].OnStart();
        }
    }

    void OnEnable()
    {
        if (!shouldDoNextEnableCallBacks) return;

        Transform = transform;
        currentControllerListIndex = allControllers.Add(this);//Ajoute le controller à la liste des autres controllers

        if (controllerType != "None")
        {
            currentControllerTypeListIndex = SingletonMagic<RegisterControllerHandler>.singleton.RegisterController(controllerType, this);//Permet de register les controllers que l'on VEUT avec un type donner. J'utilise ça pour les BOSS Pour les ENEMY UNIT de tous type. Mais pas pour un ROCHER si je ne veux enregistrer que les controllers
        }

        // Behaviors get OnEnableBehavior before flags are refreshed, so they receive the merged
        // flags after their own enable logic.
        EffectiveOnEnableAllBehaviors();
    }
    public void TryPutBackAllColliders()
    {
        // Acts only after PutCollidersFarAway has run, and restores each saved enabled state along
        // with the parent.
        if (allCollidersHandler && haveBeenDisabled)
        {
            PutBackAllColliders();

            if (behaviorsAndState != null)
            {

                for (int i = 0; i < behaviorsAndState.Length; i++)
                {
                    behaviorsAndState[i].beh.enabled = behaviorsAndState[i].state;
                }
            }
        }
    }
    public void PutBackAllColliders()
    {
       
        // Prefers the parent saved when the colliders were moved away; localPosition zero puts
        // them back on that parent's origin.
        Transform par = lastCollidersParent != null ? lastCollidersParent : initialColliderParent;
        allCollidersHandler.transform.parent = par;
        allCollidersHandler.transform.localPosition = Vector2.zero;
    }
    public void EffectiveOnEnableAllBehaviors()
    {
        for (int i = 0; i < allOnEnable.Count; i++)
        {
            if (allOnEnable[i] != null)
            {
                // A throwing behavior is logged with its stack trace and does not stop the
                // remaining behaviors or the flag refresh.
                try
                {
                    allOnEnable[i].OnEnableBehavior();
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogError(e.Message + e.StackTrace, this);
                }
            }
        }

        RefreshAllBehaviorFlags();

    }
    public void OnDisable()
    {
        if (!shouldDoNextEnableCallBacks) return;
        //Retire le controlleur a la liste de tous les controllers
        allControllers.Remove(currentControllerListIndex, this);
        currentControllerListIndex = -1;

        for (int i = 0; i < allOnDisable.Count; i++)
        {
            if (allOnDisable[i] != null)
                allOnDisable[i].OnDisableBehavior();
        }

        DoUnregisterController();
    }
    public void DoUnregisterController()
    {
        // Unregisters only if the handler is reachable through singletonNoGet and an index was
        // stored. Resetting the index to -1 makes a repeat call do nothing.
        if (controllerType != "None" && SingletonMagic<RegisterControllerHandler>.singletonNoGet && currentControllerTypeListIndex != -1)
        {
            SingletonMagic<RegisterControllerHandler>.singleton.UnRegisterController(controllerType, this, currentControllerTypeListIndex);//Retire le controller de son type
            currentControllerTypeListIndex = -1;
        }
    }

    /// <summary>
    /// If OnDisable already ran, currentControllerListIndex is -1 and the global list is left
    /// alone.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < allOnDestroy.Count; i++)
        {
            if (allOnDestroy[i] != null)
                allOnDestroy[i].OnDestroyBehavior();
        }

        //Retire le controlleur a la liste de tous les controllers
        if (currentControllerListIndex != -1)
            allControllers.Remove(currentControllerListIndex, this);
        if (allCollidersHandler)
        {
            // The collider root is destroyed explicitly because PutCollidersFarAway may have
            // detached it to the scene root, where it would outlive this object.
            MagicGameObject.DestroySelf(allCollidersHandler);
        }
    }
    #endregion

    #region UPDATES
    public void UpdateAllBehaviors()
    {
        for (int i = 0; i < allOnUpdate.Count; i++)
        {
            if (allOnUpdate[i] != null)
                allOnUpdate[i].OnUpdate();
        }
    }
    public void LateUpdateAllBehaviors()
    {
        for (int i = 0; i < allOnLateUpdate.Count; i++)
        {
            if (allOnLateUpdate[i] != null)
                allOnLateUpdate[i].OnLateUpdate();
        }
    }
    public void FixedUpdateAllBehaviors()
    {
        for (int i = 0; i < allOnFixedUpdate.Count; i++)
        {
            if (allOnFixedUpdate[i] != null)
                allOnFixedUpdate[i].OnFixedUpdate();
        }
    }

    /// <summary>
    /// DoUpdates gates only Unity's own calls; the public *AllBehaviors methods still run when
    /// called directly.
    /// </summary>
    private void Update()
    {
        if (DoUpdates)
            UpdateAllBehaviors();
    }
    private void FixedUpdate()
    {
        if (DoUpdates)
            FixedUpdateAllBehaviors();
    }
    private void LateUpdate()
    {
        if (DoUpdates)
            LateUpdateAllBehaviors();
    }
    #endregion

    public void DisableControllerOnly()
    {
        // The flag is cleared before disabling so the OnDisable triggered by enabled = false
        // returns early.
        shouldDoNextEnableCallBacks = false;
        enabled = false;
    }
    public void EnableControllerOnly()
    {
        // enabled is set before the flag, so the OnEnable triggered here still sees false and
        // skips its work; later enable and disable calls behave normally.
        enabled = true;
        shouldDoNextEnableCallBacks = true;
    }

    private Transform cachedTransform;

    public IEnumerator OnPrePool()
    {
        yield break;
    }
    /// <summary>
    /// Undoes DisableControllerOnly. If the component is already enabled, Unity will not fire
    /// OnEnable again, so it is called by hand; otherwise setting enabled fires it with the flag
    /// already true.
    /// </summary>
    public void OnInstantiate()
    {
        if (!shouldDoNextEnableCallBacks || !enabled)
        {
            shouldDoNextEnableCallBacks = true;

            if(enabled)
            {
                OnEnable();
            }
            else
            {
                enabled = true;
            }
        }
    }
    public void OnRelease()
    {
        // Re-enables while the flag may still be false, so the restoring OnEnable runs no
        // callbacks, and then the flag is set back to true.
        if (!shouldDoNextEnableCallBacks || !enabled)
        {
            enabled = true;
            shouldDoNextEnableCallBacks = true;
        }


    }
    bool initDone = false;
    Transform initialColliderParent, lastCollidersParent;
    bool haveBeenDisabled = false;
    /// <summary>
    /// Detaches the collider root to a random spot in [-20000,-10000] on both axes, then saves each
    /// tracked component's enabled state and disables it, so TryPutBackAllColliders can restore
    /// both later.
    /// </summary>
    private void PutCollidersFarAway()
    {
        haveBeenDisabled = true;
        lastCollidersParent = allCollidersHandler.transform.parent;
        allCollidersHandler.transform.parent = null;
        allCollidersHandler.transform.position = new Vector2(UnityEngine.Random.Range(-20000, -10000f), UnityEngine.Random.Range(-20000f, -10000f));

        if (behaviorsAndState != null)
        {

            for (int i = 0; i < behaviorsAndState.Length; i++)
            {
                behaviorsAndState[i].state = behaviorsAndState[i].beh.enabled;
                behaviorsAndState[i].beh.enabled = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds every callback array from allBehaviors, and a behavior that implements several
    /// interfaces lands in each matching array. Each live behavior gets Init, and pooled is found
    /// in children if unset.
    /// </summary>
    public void UpdateAllOnEvt()
    {
        allOnAwakeSerialized = new UnityEngine.Object[0];
        allOnStartSerialized = new UnityEngine.Object[0];
        allOnEnableSerialized = new UnityEngine.Object[0];
        allOnDisableSerialized = new UnityEngine.Object[0];
        allOnDestroySerialized = new UnityEngine.Object[0];
        allOnUpdateSerialized = new UnityEngine.Object[0];
        allOnLateUpdateSerialized = new UnityEngine.Object[0];
        allOnFixedUpdateSerialized = new UnityEngine.Object[0];

        for (int i = 0; i < allBehaviors.Count; i++)
        {
            var b = allBehaviors[i];
            if (b)
            {
                if (b is IOnAwake)
                {
                    allOnAwakeSerialized = allOnAwakeSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }

                if (b is IOnStart)
                {
                    allOnStartSerialized = allOnStartSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }

                if (b is IOnEnable)
                {
                    allOnEnableSerialized = allOnEnableSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }

                if (b is IOnDisable)
                {
                    allOnDisableSerialized = allOnDisableSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }
                if (b is IOnDestroy)
                {
                    allOnDestroySerialized = allOnDestroySerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }
                if (b is IOnUpdate)
                {
                    allOnUpdateSerialized = allOnUpdateSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }
                if (b is IOnLateUpdate)
                {
                    allOnLateUpdateSerialized = allOnLateUpdateSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }
                if (b is IOnFixedUpdate)
                {
                    allOnFixedUpdateSerialized = allOnFixedUpdateSerialized.Concat(new UnityEngine.Object[] { b }).ToArray();
                }

                if (b)
                {//Si l'objet a été détruit pour une raison quelconque on ne l'init pas
                    b.Init();
                }
            }
        }

        if (pooled == null)
        {
            pooled = GetComponentInChildren<PooledObject>();
        }
    }

    Color GetAutoFixColor()
    {
        return new Color(0, 255, 0, 1);
    }

    /// <summary>
    /// Pairs a collider or bone follower with the enabled state saved by PutCollidersFarAway.
    /// </summary>
    public class BehaviorAndState
    {
        public Behaviour beh;
        public bool state;
    }

    public BehaviorAndState[] behaviorsAndState;

    /// <summary>
    /// Built once. Colliders come first, including only those found active, then BoneFollowers
    /// including inactive ones. For example, 3 colliders and 2 followers give length 5, with
    /// followers at indices 3 and 4 read from bones[i - 3].
    /// </summary>
    void CreateColliderAndStatesIfNeeded()
    {
        if (allCollidersHandler && behaviorsAndState == null)
        {
            var cols = allCollidersHandler.GetComponentsInChildren<Collider2D>();
            var bones = allCollidersHandler.GetComponentsInChildren<Spine.Unity.BoneFollower>(true);

            behaviorsAndState = new BehaviorAndState[cols.Length + bones.Length];

            for (int i = 0; i < cols.Length; i++)
            {
                behaviorsAndState[i] = new BehaviorAndState() { beh = cols[i] };
            }

            for (int i = cols.Length; i < cols.Length + bones.Length; i++)
            {
                behaviorsAndState[i] = new BehaviorAndState() { beh = bones[i - cols.Length] };
            }
        }
    }
    private void DataViewerWindow()
    {

    }

    private void DeserializeInterfaces()
    {
        DeserializeList(allOnAwakeSerialized, allOnAwake);
        DeserializeList(allOnStartSerialized, allOnStart);
        DeserializeList(allOnEnableSerialized, allOnEnable);
        DeserializeList(allOnDisableSerialized, allOnDisable);
        DeserializeList(allOnDestroySerialized, allOnDestroy);
        DeserializeList(allOnUpdateSerialized, allOnUpdate);
        DeserializeList(allOnLateUpdateSerialized, allOnLateUpdate);
        DeserializeList(allOnFixedUpdateSerialized, allOnFixedUpdate);
    }


    /// <summary>
    /// The cast with as yields null for entries that do not implement T, and those nulls are kept
    /// and later skipped by the null checks in each loop.
    /// </summary>
    private void DeserializeList<T>(UnityEngine.Object[] serializedData, List<T> toFill) where T : class
    {
        for (int i = 0; i < serializedData.Length; i++)
        {
            toFill.Add(serializedData[i] as T);
        }
    }

    /// <summary>
    /// Searches inactive children too. It skips behaviors already owned by another controller and
    /// claims unowned ones, then removes nulls and duplicates before rebuilding the callback
    /// arrays.
    /// </summary>
    public void GetAllMagicBehaviours()
    {
        var allComs = GetComponentsInChildren<MagicBehavior>(true);

        for (int i = 0; i < allComs.Length; i++)
        {
            if (!allComs[i])
            {
                continue;
            }

            if (allComs[i].controller != null && allComs[i].controller != this)
            {
            }
            else
            {
                allBehaviors.AddUniqueList(allComs[i]);
                if (allComs[i].controller == null)
                {
                    allComs[i].controller = this;
                }
            }
        }

        allBehaviors = allBehaviors.RemoveNull();
        allBehaviors = allBehaviors.Distinct().ToList();

        UpdateAllOnEvt();
    }

    /// <summary>
    /// Returns the first match in allBehaviors order, subclasses included. A thrown exception is
    /// logged and gives null.
    /// </summary>
    public T GetSpecificBehaviorOrNull<T>() where T : MagicBehavior
    {
        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i])
                {
                    if (allBehaviors[i] is T temp)
                    {
                        return temp;
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return null;
    }
    /// <summary>
    /// Matches only the exact runtime type, not subclasses.
    /// </summary>
    public MagicBehavior TryGetSpecificBehavior(Type wantedType)
    {
        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i])
                {
                    if (allBehaviors[i].GetType() == wantedType)
                    {
                        return allBehaviors[i];
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return null;
    }
    /// <summary>
    /// Leaves magicBehavior unchanged when nothing matches, so the caller's previous value survives
    /// a false result.
    /// </summary>
    public bool TryGetSpecificBehavior<T>(ref T magicBehavior) where T : MagicBehavior
    {
        bool find = false;

        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                MagicBehavior item = allBehaviors[i];
                if (item != null)
                {
                    if (item is T temp)
                    {
                        magicBehavior = temp;
                        find = true;
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return find;
    }
    /// <summary>
    /// Checks interfaces rather than classes, returning the first behavior whose type implements T.
    /// </summary>
    public bool TryGetSpecificInterface<T>(ref T magicBehavior) where T : IBehaviorInterface
    {
        bool find = false;

        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i] is T temp)
                {
                    magicBehavior = temp;
                    find = true;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return find;
    }

    public bool DoesSpecificBehaviorExist<T>() where T : MagicBehavior
    {
        bool find = false;

        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i])
                {
                    if (allBehaviors[i] is T asT)
                    {
                        find = true;
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return find;
    }
    /// <summary>
    /// Exact-type counterpart of TryGetSpecificBehavior, so subclasses of T are not matched.
    /// </summary>
    public bool TryGetSpecificBehaviorExactClass<T>(ref T magicBehavior) where T : MagicBehavior
    {
        bool find = false;
        try
        {
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i])
                {
                    if (allBehaviors[i].GetType() == typeof(T))
                    {
                        magicBehavior = (T)allBehaviors[i];
                        find = true;
                        break;
                    }
                }
            }

        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return find;
    }
    /// <summary>
    /// Appends every match, subclasses included, without clearing the list, and returns true if at
    /// least one was added.
    /// </summary>
    public bool TryGetAllSpecificBehaviors<T>(List<T> magicBehavior) where T : MagicBehavior
    {
        bool find = false;
        try
        {
            if (magicBehavior == null)
            {
                magicBehavior = new List<T>();
            }
            for (int i = 0; i < allBehaviors.Count; i++)
            {
                if (allBehaviors[i])
                {
                    if (allBehaviors[i] is T asT)
                    {
                        magicBehavior.Add(asT);
                        find = true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return find;
    }
    
    /// <summary>
    /// Switching the collider root off and on makes Unity run OnDisable and OnEnable on everything
    /// under it.
    /// </summary>
    void RefreshAllCollider()
    {
        if (allCollidersHandler)
        {
            allCollidersHandler.SetActive(false);
            allCollidersHandler.SetActive(true);
        }
    }

    /// <summary>
    /// GetNext advances the two cursor indices through allControllers until it reports no more
    /// entries.
    /// </summary>
    public static void RefreshAllControllerColliders()
    {
        int listIndex = 0, itemIndex = 0;
        MagicCustomController controllerFound;

        while (allControllers.GetNext(ref listIndex, ref itemIndex, out controllerFound))
        {
            if (controllerFound)
            {
                controllerFound.RefreshAllCollider();
            }
        }
    }

    public static void ReleaseAllControllers()
    {
        int listIndex = 0, itemIndex = 0;
        MagicCustomController controllerFound;
        // Controllers are gathered first and released afterwards, because OnDisable removes a
        // controller from allControllers and the list should not change while GetNext walks it.
        List<MagicCustomController> allToRelease = new List<MagicCustomController>();
        while (allControllers.GetNext(ref listIndex, ref itemIndex, out controllerFound))
        {
            if (controllerFound)
            {
                allToRelease.Add(controllerFound);
            }
        }

        for (int i = 0; i < allToRelease.Count; i++)
        {
            PoolManager.Release(allToRelease[i].pooled, recursive: true, keepExpiry: true);
        }
    }

    public static void ReleaseAllControllersExceptPlayers()
    {
        int listIndex = 0, itemIndex = 0;
        MagicCustomController controllerFound;

        List<MagicCustomController> allToRelease = new List<MagicCustomController>();
        while (allControllers.GetNext(ref listIndex, ref itemIndex, out controllerFound))
        {
            // A controller counts as a player when any spawned player references it. An exception
            // during this check leaves it treated as a non-player, so it is released.
            bool isPlayer = false;
            try
            {
                for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
                {
                    if (PlayerSpawner.SpawnedPlayers[i] && PlayerSpawner.SpawnedPlayers[i].controller == controllerFound)
                    {
                        isPlayer = true;
                        break;
                    }
                }
            }
            catch
            { }

            if (!isPlayer && controllerFound)
            {
                allToRelease.Add(controllerFound);
            }
        }

        for (int i = 0; i < allToRelease.Count; i++)
        {
            PoolManager.Release(allToRelease[i].pooled, recursive: true, keepExpiry: true);
        }
    }

    /// <summary>
    /// Unlike the other lookups, this one has no try block and no null check on entries.
    /// </summary>
    public bool TryGetAllSpecificBehaviorsExactClass<T>(List<T> magicBehavior) where T : MagicBehavior
    {
        bool find = false;

        if (magicBehavior == null)
        {
            magicBehavior = new List<T>();
        }
        for (int i = 0; i < allBehaviors.Count; i++)
        {
            if (allBehaviors[i].GetType() == typeof(T))
            {
                magicBehavior.Add((T)allBehaviors[i]);
                find = true;
            }
        }

        return find;
    }

    #region Flag & Tags
    public bool ContainsFlag(Flag f)
    {
        // Returns false for a null flag and checks the merged list, so global and type flags count
        // too.
        return f && f.ExistInList(CurrentActiveFlags);
    }
    public void AddFlags(List<Flag> flags)
    {
        flags = flags.RemoveNull();
        for (int i = 0; i < flags.Count; i++)
        {
            flags[i].AddToList(ref currentActiveFlags);
        }

        // Assigning the same list runs the setter, which rebuilds bufferActive from the updated
        // own list.
        CurrentActiveFlags = currentActiveFlags;

        AddRemoveAllBehaviorFlags(flags);
    }
    public void AddFlag(Flag flag)
    {
        flag.AddToList(ref currentActiveFlags);

        CurrentActiveFlags = currentActiveFlags;

        AddRemoveAllBehaviorFlag(flag);
    }
    /// <summary>
    /// IFlagable behaviors get the whole merged list, while IGroupFlagable behaviors get only the
    /// flags that were added or removed.
    /// </summary>
    private void AddRemoveAllBehaviorFlags(List<Flag> flags, bool remove = false)
    {
        for (int i = 0; i < allBehaviors.Count; i++)
        {
            if (allBehaviors[i] is IFlagable asFlagable)
            {
                asFlagable.SetThisFlags(CurrentActiveFlags);
            }

            if (allBehaviors[i] is IGroupFlagable asGroupFlagable)
            {
                if (remove)
                {
                    asGroupFlagable.RemoveFlags(flags);
                }
                else
                {
                    asGroupFlagable.AddFlags(flags);
                }
            }
        }
    }
    private void AddRemoveAllBehaviorFlag(Flag flag, bool remove = false)
    {
        for (int i = 0; i < allBehaviors.Count; i++)
        {
            if (allBehaviors[i] is IFlagable asFlagable)
            {
                asFlagable.SetThisFlags(CurrentActiveFlags);
            }

            if (allBehaviors[i] is IGroupFlagable asGroupFlagable)
            {
                if (remove)
                {
                    asGroupFlagable.RemoveFlag(flag);
                }
                else
                {
                    asGroupFlagable.AddFlag(flag);
                }
            }
        }
    }


    /// <summary>
    /// Rebuilds the merged list, then pushes it only to IFlagable behaviors, logging any behavior
    /// that throws.
    /// </summary>
    public void RefreshAllBehaviorFlags()
    {
        CurrentActiveFlags = currentActiveFlags;

        for (int i = 0; i < allBehaviors.Count; i++)
        {
            if (allBehaviors[i] is IFlagable asFlagable)
            {
                try
                {
                    asFlagable.SetThisFlags(CurrentActiveFlags);
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogError("RefreshAllBehaviorFlags error : " + e.Message + e.StackTrace);
                }
            }

        }

    }

    public void RemoveFlags(List<Flag> flags)
    {
        for (int i = 0; i < currentActiveFlags.Count; i++)
        {
            for (int j = 0; j < flags.Count; j++)
            {
                // Matches by UniqueID and skips null own entries. After a removal, i-- and break
                // recheck the same index. For example, own flags [A,B,C] minus [B] remove at i=1,
                // and then C, which moved to index 1, is checked next.
                if (currentActiveFlags[i] && currentActiveFlags[i].UniqueID == flags[j].UniqueID)
                {
                    currentActiveFlags.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }

        CurrentActiveFlags = currentActiveFlags;

        AddRemoveAllBehaviorFlags(flags, true);
    }
    public void RemoveFlag(Flag flag)
    {
        for (int i = 0; i < currentActiveFlags.Count; i++)
        {
            // Stops after the first match, so only one copy of a repeated flag is removed.
            if (currentActiveFlags[i].UniqueID == flag.UniqueID)
            {
                currentActiveFlags.RemoveAt(i);
                i--;
                break;
            }
        }

        CurrentActiveFlags = currentActiveFlags;

        AddRemoveAllBehaviorFlag(flag, true);
    }

    public bool ContainsTag(string tag)
    {
        return controllerTags.Contains(tag);
    }
    /// <summary>
    /// Every tag must be present, and an empty list returns true.
    /// </summary>
    public bool ContainsTags(List<string> tags)
    {
        for (int i = 0; i < tags.Count; i++)
        {
            if (!controllerTags.Contains(tags[i]))
            {
                return false;
            }
        }
        return true;
    }
    #endregion
}

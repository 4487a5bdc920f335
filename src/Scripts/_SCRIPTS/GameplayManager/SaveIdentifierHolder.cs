/*
 * Gives a scene object a string identity and collects and restores the saved state of its
 * ILevelSaved components. The identifier is built from scene name, whole-number position and
 * object name, either by InitIdentifier during generation or on Awake when generateWhenAwake is
 * set. On Awake the holder notes its room and waits; when LevelManager reports that room loaded,
 * it takes the room's runtime index and registers with CurrentLevelSaveDataManager, which may
 * apply saved data immediately. FillSave and ApplyData match saved entries to components by full
 * type name. Unity serialization callbacks are routed through Odin's UnitySerializationUtility.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic;
using Magic.Attributes;
using Magic.Serialization;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

public class SaveIdentifierHolder : MonoBehaviour, ISerializationCallbackReceiver, ISupportsPrefabSerialization
{
    /// <summary>
    /// Stays -1 until the holder registers with its loaded room.
    /// </summary>
    public int RuntimeIndexInGraph { get; protected set; } = -1;

    [Tooltip("Set at true only with prefab that need save and wasnt under classic level generation process")]
    public bool generateWhenAwake;
    
    [SerializeField, HideInInspector] 
    protected string saveIdentifier;
    public string SaveIdentifier => saveIdentifier;

    [SerializeField, HideInInspector]
    protected List<GPESaveData> savedData = new List<GPESaveData>();

    [SerializeField]
    protected List<ILevelSaved> savableBehaviour = new List<ILevelSaved>();

    /// <summary>
    /// May be null on Awake; OnRoomLoaded looks it up again.
    /// </summary>
    RoomData associateRoomData;

    bool waitForLoadEnd = false;

    SaveIdentifierHolderData loadedData;

    [Serializable]
    public class SaveIdentifierHolderData : ISaveCallbackReceiver
    {
        public string saveIdentifier;
        public int runtimeIndexInGraph;
        public List<GPESaveData> savedData = new List<GPESaveData>();

        public void OnAfterLoad()
        {
            for (int i = 0; i < savedData.Count; i++)
            {
                savedData[i].OnAfterLoad();
            }
        }

        public void OnBeforeSave()
        {
            for (int i = 0; i < savedData.Count; i++)
            {
                savedData[i].OnBeforeSave();
            }
        }
    }

    [SerializeField, HideInInspector]
    private SerializationData serializationData;
    
    
    public void Awake()
    {
        associateRoomData = RoomHandler.GetRoomFromPosition(transform.position);
        waitForLoadEnd = true;

        if (generateWhenAwake)
        {
            ManualInitIdentifier();
        }
        
        // LevelManager must exist at Awake, since it is not null-checked here.
        LevelManager.singleton.onRoomLoaded += OnRoomLoaded;
    }

    public void OnDestroy()
    {
        if (LevelManager.singleton)
        {
            LevelManager.singleton.onRoomLoaded -= OnRoomLoaded;
        }
        
        CurrentLevelSaveDataManager.singleton?.UnregisterSaveIdentifier(this);
    }

    private void OnRoomLoaded(RoomData roomData)
    {
        if (associateRoomData == null)
        {
            associateRoomData = RoomHandler.GetRoomFromPosition(transform.position);
        }

        // waitForLoadEnd turns false on registration, so only the first load of the matching room
        // registers.
        if (!waitForLoadEnd || associateRoomData != roomData)
        {
            return;
        }
        
        Register();
    }
    
    private void Register()
    {
        RuntimeIndexInGraph = associateRoomData.runtimeIndexInGraph;
        waitForLoadEnd = false;
        CurrentLevelSaveDataManager.singleton?.RegisterSaveIdentifier(this);
        loadedData = CurrentLevelSaveDataManager.singleton?.TryToGetLoadedData(this);
    }

    public void InitIdentifier(int x, int y, RoomData myRoom)
    {
        // Coordinates are truncated by the int cast: scene "Forest" at (12.7, -3.9) with name
        // "Chest" gives "Forest_12--3_Chest"; same-named objects in one cell share an identifier.
        saveIdentifier = $"{(myRoom ? myRoom.gameObject.scene.name : gameObject.scene.name)}_{x}-{y}_{gameObject.name}";
        
        if (savableBehaviour == null)
            savableBehaviour = new List<ILevelSaved>();

        savableBehaviour.Clear();
        // Inactive children are included, so disabled components are saved too.
        savableBehaviour.AddRange(gameObject.GetComponentsInChildren<ILevelSaved>(true));
    }

    public SaveIdentifierHolderData FillSave()
    {
        // The returned data shares this list, so the next FillSave clears and refills the list an
        // earlier result points to.
        savedData.Clear();
        
        for (int i = 0; savableBehaviour != null && i < savableBehaviour.Count; i++)
        {
            GPESaveData newData = savableBehaviour[i].FillSavableData();
            if (newData != null)
            {
                // The component's full type name is stored so ApplyData can match the entry back
                // to it.
                newData.saveDataType = savableBehaviour[i].GetType().FullName;
                savedData.Add(newData);
            }
        }
        
        // Null tells the manager that this holder has nothing to save.
        if (savedData.Count == 0)
        {
            return null;
        }

        loadedData = new SaveIdentifierHolderData();
        loadedData.saveIdentifier = saveIdentifier;
        loadedData.runtimeIndexInGraph = RuntimeIndexInGraph;
        loadedData.savedData = savedData;
        
        return loadedData;
    }

    /// <summary>
    /// Each entry goes to every component of the matching type, so two components of the same type
    /// both receive all entries of that type.
    /// </summary>
    public void ApplyData(SaveIdentifierHolderData loadData)
    {
        for (int i = 0; i < loadData.savedData.Count; i++)
        {
            for (int j = 0; j < savableBehaviour.Count; j++)
            {
                if (savableBehaviour[j].GetType().FullName == loadData.savedData[i].saveDataType)
                {
                    savableBehaviour[j].ApplySavableData(loadData.savedData[i]);
                }
            }
        }
    }

    public void ManualInitIdentifier()
    {
        InitIdentifier((int)transform.position.x, (int)transform.position.y, null);
    }
    
    SerializationData ISupportsPrefabSerialization.SerializationData { get => serializationData; set => serializationData = value; }
    void ISerializationCallbackReceiver.OnAfterDeserialize() => UnitySerializationUtility.DeserializeUnityObject(this, ref this.serializationData, null);
    void ISerializationCallbackReceiver.OnBeforeSerialize() => UnitySerializationUtility.SerializeUnityObject(this, ref this.serializationData);

    /// <summary>
    /// Base for per-component save payloads; saveDataType is set by FillSave, and the callbacks do
    /// nothing unless overridden.
    /// </summary>
    [Serializable]
    public abstract class GPESaveData : ISaveCallbackReceiver
    {
        public string saveDataType;

        public virtual void OnAfterLoad()
        {

        }

        public virtual void OnBeforeSave()
        {

        }
    }
}

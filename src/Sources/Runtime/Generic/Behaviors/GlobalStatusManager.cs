using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using CYVATRA;
using Sirenix.OdinInspector;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Tooltip = UnityEngine.TooltipAttribute;
using Magic.Gameplay.GameRunEvents;

public class GlobalStatusManager : SingletonMagic<GlobalStatusManager>, ISaved
{
    [Serializable]
    public class StatuFilter
    {
        public enum StatuFilterType
        {
            ControllerType,
            ControllerTag
        }

        public StatuFilterType type;

        [RegisterControllerCategory]
        public List<string> acceptedType = new List<string>();

        [ControllerTagsAttribute]
        public List<string> acceptedTag = new List<string>();

        public bool isValid(StatusBehavior statusBehavior)
        {
            switch (type)
            {
                case StatuFilterType.ControllerType:
                    return acceptedType.Contains(statusBehavior.controller.controllerType);

                case StatuFilterType.ControllerTag:
                    for (int i = 0; i < statusBehavior.controller.controllerTags.Count; i++)
                    {
                        if (acceptedTag.Contains(statusBehavior.controller.controllerTags[i]))
                            return true;
                    }
                    return false;
            }

            return true;
        }
    }

    [Serializable]
    public class GlobalStatusAndFilter
    {
        public GenericStatusData statu;
        public List<StatuFilter> filters;
        public StatusChance chance;

        public GlobalStatusAndFilter(GlobalStatusManagerSave.GlobalStatusAndFilterSave toCopy)
        {
            statu = toCopy.statu;
            filters = new List<StatuFilter>(toCopy.filters.Count);
            filters.AddRange(toCopy.filters);
            chance = toCopy.chance;
        }
        public bool AreFilterAreValid(StatusBehavior statusBehavior)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                if (!filters[i].isValid(statusBehavior))
                    return false;
            }

            return true;
        }
    }

    public List<StatusBehavior> activeBehavior = new();
    private List<GlobalStatusAndFilter> activeGlobalStatus = new();

    public void RegisterNewController(StatusBehavior newStatusBehavior)
    {
        activeBehavior.Add(newStatusBehavior);

        for (int i = 0; i < activeGlobalStatus.Count; i++)
        {
            if (activeGlobalStatus[i].AreFilterAreValid(newStatusBehavior))
                newStatusBehavior.RegisterEffect(activeGlobalStatus[i].statu,0,activeGlobalStatus[i].chance);
        }
    }

    public void UnregisterController(StatusBehavior statusBehavior)
    {
        activeBehavior.Remove(statusBehavior);
        for (int i = 0; i < activeGlobalStatus.Count; i++)
        {
            if (activeGlobalStatus[i].AreFilterAreValid(statusBehavior))
                statusBehavior.UnregisterStatusChance(activeGlobalStatus[i].statu,activeGlobalStatus[i].chance);
        }
    }

    public void AddNewGlobalStatus(GlobalStatusAndFilter globalStatus, StatusChance statusChance)
    {
        activeGlobalStatus.Add(globalStatus);
        
        for (int i = 0; i < activeBehavior.Count; i++)
        {
            if (globalStatus.AreFilterAreValid(activeBehavior[i]))
                activeBehavior[i].RegisterEffect(globalStatus.statu,0,statusChance);
        }
    }

    public void RemoveGlobalStatus(GlobalStatusAndFilter globalStatus)
    {
        activeGlobalStatus.Remove(globalStatus);

        for (int i = 0; i < activeBehavior.Count; i++)
        {
            if (globalStatus.AreFilterAreValid(activeBehavior[i]))
                activeBehavior[i].UnregisterStatusChance(globalStatus.statu,globalStatus.chance);
        }
    }

    public virtual bool CanDisplayFloatingText()
    {
        return true;
    }

    public void ClearGlobalStatus()
    {
        int max = activeGlobalStatus.Count;
        for (int i = 0; i < max; i++)
        {
            RemoveGlobalStatus(activeGlobalStatus[0]);
        }

        activeGlobalStatus.Clear();
        activeBehavior.Clear();
    }

    [Serializable]
    public class GlobalStatusManagerSave : ISaveCallbackReceiver
    {
        [Serializable]
        public class GlobalStatusAndFilterSave
        {
            [NonSerialized] public GenericStatusData statu;
            public List<StatuFilter> filters;
            public StatusChance chance;
            [SerializeField, UnityEngine.HideInInspector]
            private string saveStatu;
            [SerializeField, UnityEngine.HideInInspector]
            private string saveChance;

            public GlobalStatusAndFilterSave(GlobalStatusAndFilter toCopy)
            {
                statu = toCopy.statu;
                filters = new List<StatuFilter>(toCopy.filters.Count);
                filters.AddRange(toCopy.filters);
                chance = toCopy.chance;
            }
            
            public void OnAfterLoad()
            {
                statu = (GenericStatusData)SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance
                    .GetScriptableReferenceFromSavableID(typeof(GenericStatusData), saveStatu);
            }

            public void OnBeforeSave()
            {
                saveStatu = SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance
                    .GetSavableIDFromScriptable(typeof(GenericStatusData), statu);
            }
        }

        public List<GlobalStatusAndFilterSave> datas =new List<GlobalStatusAndFilterSave>();

        public void OnAfterLoad()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnAfterLoad();
            }
        }

        public void OnBeforeSave()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnBeforeSave();
            }
        }
    }


    public void FillDataToSave()
    {
        BasicGameplaySlotData slotData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        if (slotData.globalStatusManagerSave == null)
            slotData.globalStatusManagerSave = new GlobalStatusManagerSave();

        slotData.globalStatusManagerSave.datas.Clear();
        for (int i = 0; i < activeGlobalStatus.Count; i++)
        {
            slotData.globalStatusManagerSave.datas.Add(new GlobalStatusManagerSave.GlobalStatusAndFilterSave( activeGlobalStatus[i] ));
        }
    }

    public void ApplyLoadedData()
    {
        BasicGameplaySlotData slotData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        if (slotData.globalStatusManagerSave == null)
            slotData.globalStatusManagerSave = new GlobalStatusManagerSave();

        List<GlobalStatusManagerSave.GlobalStatusAndFilterSave> toApply =slotData.globalStatusManagerSave.datas;
        
        for (int i = 0; i < toApply.Count; i++)
        {
            if (toApply[i].statu != null)
                AddNewGlobalStatus(new GlobalStatusAndFilter(toApply[i]), toApply[i].chance);
        }
    }
}

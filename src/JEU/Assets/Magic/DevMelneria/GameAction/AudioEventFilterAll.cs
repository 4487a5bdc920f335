/*
 * Decides whether a given audio event instance passes a filter, by event name, by the controller
 * category of its target, by a specific scene object or by the prefab the target came from. Filter
 * reads filterType and dispatches to one private check, so only the fields that check uses matter.
 * The two subclasses of AudioEventFillter implement the same Filter contract, one by FMOD bus and
 * one by exact event name.
 */
using static MagicAudio;
using UnityEngine;

[System.Serializable]
public class AudioEventFilterAll
{
    /// <summary>
    /// Selects which private check Filter runs; a value outside these four falls through to the
    /// final return and passes.
    /// </summary>
    public enum FilterType { Event, ControllerType, SceneObject, AssetPrefab }
    public FilterType filterType;

    public enum BusType { SFX, Music }

    [FMODUnity.EventRef]
    public string evt;

    [RegisterControllerCategory]
    public string controllerType = nameof(ControllerType.None);

    private GameObject rootGO;
    public GameObject go { get => rootGO; set => rootGO = value; }

    private GameObject prefab;
    private string prefabName;
    /// <summary>
    /// Setting a prefab caches its MagicCustomController name for FilterPrefab; if the prefab has
    /// no such component, prefabName keeps its earlier value.
    /// </summary>
    public GameObject Prefab { get => prefab; set 
        {
            prefab = value;
            MagicCustomController controller = prefab.GetComponent<MagicCustomController>();
            if(controller)
                prefabName = controller.Name;
        } 
    }

    public bool Filter(AudioEventInstance eventInstance)
    {
        switch(filterType)
        {
            case FilterType.Event:
                return FilterEvent(eventInstance);
            case FilterType.ControllerType:
                return FilterControllerType(eventInstance);
            case FilterType.SceneObject:
                return FilterGameObject(eventInstance);
            case FilterType.AssetPrefab:
                return FilterPrefab(eventInstance);
        }
        return true;
    }

    private bool FilterEvent(AudioEventInstance eventInstance)
    {
        // An empty event field means no event restriction, so every instance passes.
        if (string.IsNullOrEmpty(evt)) return true;

        if(eventInstance.evtName.Equals(evt))
            return true;
        return false;
    }

    private bool FilterBus(AudioEventInstance eventInstance)
    {
        FMOD.ChannelGroup channelGroup;
        eventInstance.fmodEvtInstance.getChannelGroup(out channelGroup);

        var musicBus = FMODUnity.RuntimeManager.GetBus("bus:/MASTER/gameplay_sfx");
        FMOD.ChannelGroup groupMain;
        musicBus.getChannelGroup(out groupMain);

        string name;
        channelGroup.getName(out name, 80);

        string name2;
        channelGroup.getName(out name2, 80);
        return true;
    }

    private bool FilterControllerType(AudioEventInstance eventInstance)
    {
        // Targetless events never pass the controller, scene-object or prefab checks.
        if (eventInstance.target == null) return false;
        // Searches the target and its parents, so a sound on a child object still matches its
        // owning controller.
        MagicCustomController controller = eventInstance.target.GetComponentInParent<MagicCustomController>();
        if (controller == null) return false;

        return controller.controllerType == controllerType;
    }

    private bool FilterGameObject(AudioEventInstance eventInstance)
    {
        if (eventInstance.target == null) return false;
        // No chosen scene object means any event with a target passes.
        if (rootGO == null) return true;
        return rootGO == eventInstance.target.gameObject;
    }

    private bool FilterPrefab(AudioEventInstance eventInstance)
    {
        if (eventInstance.target == null) return false;
        if (prefab == null) return true;
        // Instantiated copies get "(Clone)" appended to their name, so a prefab named "Bat"
        // matches a target named "Bat(Clone)".
        if (eventInstance.target.name == $"{prefabName}(Clone)")
            return true;

        // When the clone name does not match, falls back to the name of the controller above the
        // target.
        MagicCustomController controller = eventInstance.target.GetComponentInParent<MagicCustomController>();
        if (controller != null && controller.Name == prefabName)
            return true;
        return false;
    }
}

[System.Serializable]
public class FmodBus_AudioEventFilter : AudioEventFillter
{
    public enum BusType { SFX, Music }
    public BusType busType;

    override public bool Filter(AudioEventInstance eventInstance)
    {
        // Returns false for the SFX bus type and true for Music.
        if(busType == BusType.SFX)
        {
            FMOD.Studio.EventDescription evtDesc;
            eventInstance.fmodEvtInstance.getDescription(out evtDesc);

            FMOD.ChannelGroup channelGroup;
            eventInstance.fmodEvtInstance.getChannelGroup(out channelGroup);

            var musicBus = FMODUnity.RuntimeManager.GetBus("bus:/MASTER/gameplay_sfx");
            FMOD.ChannelGroup groupMain;
            musicBus.getChannelGroup(out groupMain);

            string name;
            channelGroup.getName(out name, 80);

            FMOD.ChannelGroup parentGroup;
            channelGroup.getParentGroup(out parentGroup);
            string name2;
            parentGroup.getName(out name2, 80);

            string name3;
            groupMain.getName(out name3, 80);

            return false;
        }
        return true;
    }
}

[System.Serializable]
public class FmodEvt_AudioEventFilter : AudioEventFillter
{
    [FMODUnity.EventRef][SerializeField]
    public string evt;

    public FmodEvt_AudioEventFilter(string evente)
    {
        evt = evente;
    }

    override public bool Filter(AudioEventInstance eventInstance)
    {
        // Exact, case-sensitive comparison against the instance's event name.
        return eventInstance.evtName == evt;
    }
}

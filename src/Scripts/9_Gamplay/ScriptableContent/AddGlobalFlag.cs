/*
 * Forwards flagsToAdd to the GlobalFlagsHandler singleton in one ActionFromTrigger call, scoped by
 * globalFlagType and, for controller-type scope, by controllerType. Subclasses decide when to call
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddGlobalFlag : MonoBehaviour
{
    [Tooltip("List of flag to add when action is launch")]
    public List<Flag> flagsToAdd = new List<Flag>();
    
    public GlobalFlagsHandler.GlobalFlagType globalFlagType;
    
    private bool ShowControllerType() => globalFlagType == GlobalFlagsHandler.GlobalFlagType.ControllerType;
    private bool ShowAll() => globalFlagType == GlobalFlagsHandler.GlobalFlagType.All;

    [RegisterControllerCategory]
    public string controllerType = "Enemy";
    
    /// <summary>
    /// When set, AddFlagListToGlobalFlags removes the flags instead; RemoveFlagListToGlobalFlags
    /// removes them whatever this value is.
    /// </summary>
    public bool remove;

    public void AddFlagListToGlobalFlags()
    {
        // An empty list skips the singleton call entirely.
        if (flagsToAdd.Count > 0)
        {
            SingletonMagic<GlobalFlagsHandler>.singleton.ActionFromTrigger(flagsToAdd, remove, globalFlagType,controllerType);
        }
    }
    
    public void RemoveFlagListToGlobalFlags()
    {
        if (flagsToAdd.Count > 0)
        {
            SingletonMagic<GlobalFlagsHandler>.singleton.ActionFromTrigger(flagsToAdd, true, globalFlagType,controllerType);
        }
    }
    
}

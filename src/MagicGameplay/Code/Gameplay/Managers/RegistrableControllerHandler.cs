/*
 * Indexes MagicCustomController instances in CheapLists, once by type string and once by room and
 * then type, and answers lookups by type, tags, room, radius and nearest distance. Registering
 * returns the list index that a caller must pass back to unregister. Start subscribes
 * CheckNullControllers to the end of every unload; it replaces both maps with empty ones and
 * resets the global controller list. The file also holds a category list asset, loaded lazily from
 * Resources, two attributes, and the controller type name constants.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using MagicLoading.LoadingSystem;
using MagicPooling;
using UnityEngine;

public class RegisterControllerCategoryList : ScriptableObject
{
    private const string LIST_NAME = "RegisterControllerCategoryList";

    private static RegisterControllerCategoryList registerControllerCatList;

    public List<string> allCategories;

    /// <summary>
    /// Every read loads the asset if the cached reference is null or destroyed, so setting it to
    /// null makes the next read load it again.
    /// </summary>
    public static RegisterControllerCategoryList RegisterControllerCatList 
    { 
        get 
        {
            Load();
            return registerControllerCatList;
        } 
        set => registerControllerCatList = value; 
    }

    private static void Load()
    {
        if (!registerControllerCatList)
        {
            // Loaded by name from a Resources folder; the cast throws if the asset found is of
            // another type.
            registerControllerCatList = (RegisterControllerCategoryList)Resources.Load(LIST_NAME);
        }
    }

    /// <summary>
    /// Duplicates are ignored, so each name appears once.
    /// </summary>
    public void AddCategory(string categoryName)
    {
        if (allCategories.Contains(categoryName))
            return;

        allCategories.Add(categoryName);
    }
}

public class RegisterControllerCategory : PropertyAttribute
{

}

public class ControllerTypesAttribute : PropertyAttribute
{

}

public class CustomControllerType
{
    public const string Player = "Player";
    public const string Enemy = "Enemy";
    public const string GPE = "GPE";
}

public class RegisterControllerHandler : SingletonMagic<RegisterControllerHandler>
{
    /// <summary>
    /// One CheapList per type, filled by RegisterController and discarded as a whole by
    /// CheckNullControllers.
    /// </summary>
    public Dictionary<string, CheapList<MagicCustomController>> controllersByType = new Dictionary<string, CheapList<MagicCustomController>>();
    public Dictionary<RoomData, Dictionary<string, CheapList<MagicCustomController>>> controllerByRoomByType = new Dictionary<RoomData, Dictionary<string, CheapList<MagicCustomController>>>();
    private float lastCheck;
    private float checkNullControllersEvery = 1;

    /// <summary>
    /// Reused result lists: callers get the same list each time, and its contents change on the
    /// next query. buffer2 serves the per-type radius query, so the all-types queries can gather
    /// into buffer without it being cleared during their loop.
    /// </summary>
    private List<MagicCustomController> buffer = new List<MagicCustomController>(50);
    private List<MagicCustomController> buffer2 = new List<MagicCustomController>(50);

    /// <summary>
    /// Returns the index from CheapList.Add, which UnRegisterController needs together with the
    /// same type; new lists start with capacity 30.
    /// </summary>
    public int RegisterController(string type, MagicCustomController controller)
    {
        if (controllersByType.ContainsKey(type))
            return controllersByType[type].Add(controller);
        else
        {
            var ourList = new CheapList<MagicCustomController>(30);
            int index = ourList.Add(controller);
            controllersByType.Add(type, ourList);

            return index;
        }
    }

    public int RegisterControllerByRoom(RoomData room, string type, MagicCustomController controller)
    {
        // -1 means not registered; UnregisterControllerByRoom returns early on it.
        if (room == null)
            return -1;

        if (controllerByRoomByType.TryGetValue(room, out var controllersByRoom))
        {
            if (controllersByRoom.TryGetValue(type, out var controllerByTypes))
            {
                return controllerByTypes.Add(controller);
            }
            else
            {
                var ourList = new CheapList<MagicCustomController>(30);
                int index = ourList.Add(controller);
                controllersByRoom.Add(type, ourList);
                return index;
            }
        }
        else
        {
            var cheapListByType = new Dictionary<string, CheapList<MagicCustomController>>();
            var ourList = new CheapList<MagicCustomController>(30);
            int index = ourList.Add(controller);
            cheapListByType.Add(type, ourList);
            controllerByRoomByType.Add(room, cheapListByType);
            return index;
        }
    }

    private void Start()
    {
        LoadSchedulerNotifier.OnUnloadEnd += CheckNullControllers;
    }

    /// <summary>
    /// Replaces the maps rather than pruning them, so indices handed out earlier refer to lists
    /// that are no longer held; colliders are refreshed before allControllers is reset.
    /// </summary>
    static void CheckNullControllers()
    {
        SingletonMagic<RegisterControllerHandler>.singleton.controllersByType = new Dictionary<string, CheapList<MagicCustomController>>();
        SingletonMagic<RegisterControllerHandler>.singleton.controllerByRoomByType = new Dictionary<RoomData, Dictionary<string, CheapList<MagicCustomController>>>();
        
        MagicCustomController.RefreshAllControllerColliders();
        MagicCustomController.allControllers = new CheapList<MagicCustomController>(30);
    }


    /// <summary>
    /// An unknown type is ignored.
    /// </summary>
    public void UnRegisterController(string type, MagicCustomController controller, int index)    
    {
        if (controllersByType.ContainsKey(type))
        {
            controllersByType[type].Remove(index, controller);
        }
    }

    public void UnregisterControllerByRoom(RoomData room, string type, MagicCustomController controller, int index)
    {
        if (index == -1) return;
        
        if (room == null)
            return;

        if (controllerByRoomByType.TryGetValue(room, out var controllersByRoom))
        {
            if (controllersByRoom.TryGetValue(type, out var controllerByTypes))
            {
                controllerByTypes.Remove(index, controller);
            }
        }
    }

    public CheapList<MagicCustomController> GetAllControllerByType(string type)
    {
        if (controllersByType.ContainsKey(type))
        {
            return controllersByType[type];
        }

        return null;
    }

    /// <summary>
    /// Clears toFill, then keeps each controller of the type that passes ContainsTags for
    /// controllerTags (all pass when the list is empty) and fails it for excludeControllerTags
    /// (skipped when empty). Returns the count, which is 0 for an unknown type.
    /// </summary>
    public int GetAllControllerByTypeWithTag(string type, List<string> controllerTags, List<string> excludeControllerTags, List<MagicCustomController> toFill)
    {
        toFill.Clear();
        if (controllersByType.ContainsKey(type))
        {
            CheapList<MagicCustomController> list = controllersByType[type];
            int counter = 0, idx = 0;
            MagicCustomController item = null;

            while (list.GetNext(ref counter, ref idx, ref item))
            {
                if (controllerTags.Count <= 0 || (item.ContainsTags(controllerTags)))
                    if (excludeControllerTags.Count <= 0 || (!item.ContainsTags(excludeControllerTags)))
                        toFill.Add(item);
            }
        }

        return toFill.Count;
    }

    /// <summary>
    /// Runs the per-type radius query for every registered type; the returned list is the shared
    /// buffer.
    /// </summary>
    public List<MagicCustomController> GetAllControllerInRadius(float radius, Vector3 center, bool checkDmgReceiverCol = false)
    {
        buffer.Clear();
        foreach (var item in controllersByType)
        {
            List<MagicCustomController> newBuffer = GetAllControllerByTypeInRadius(item.Key, radius, center, checkDmgReceiverCol);
            if (newBuffer != null)
                buffer.AddRange(newBuffer);
        }
        return buffer;
    }

    /// <summary>
    /// Same as above, limited to the types listed in types.
    /// </summary>
    public List<MagicCustomController> GetControllerByTypesInRadius(float radius, Vector3 center, List<string> types, bool checkDmgReceiverCol = false)
    {
        buffer.Clear();
        foreach (var item in controllersByType)
        {
            if (types.Contains(item.Key))
            {
                List<MagicCustomController> newBuffer = GetAllControllerByTypeInRadius(item.Key, radius, center, checkDmgReceiverCol);
                if (newBuffer != null)
                    buffer.AddRange(newBuffer);
            }
        }

        return buffer;
    }

    /// <summary>
    /// Returns the stored list itself, or null; room must not be null, because Dictionary lookups
    /// throw on a null key.
    /// </summary>
    public CheapList<MagicCustomController> GetAllControllerByTypeInRoom(string type, RoomData room)
    {
        if (controllerByRoomByType.TryGetValue(room, out var controllersByRoom))
        {
            if (controllersByRoom.TryGetValue(type, out var controllerByTypes))
            {
                return controllerByTypes;
            }
        }

        return null;
    }

    /// <summary>
    /// Same tag filter as GetAllControllerByTypeWithTag, limited to one room.
    /// </summary>
    public int GetAllControllerByTypeInRoomWithTag(string type, List<string> controllerTags, List<string> excludeControllerTags, List<MagicCustomController> toFill,RoomData room)
    {
        toFill.Clear();
        if (controllerByRoomByType.TryGetValue(room, out var controllersByRoom))
        {
            if (controllersByRoom.TryGetValue(type, out var controllerByTypes))
            {
                int counter = 0, idx = 0;
                MagicCustomController item = null;

                while (controllerByTypes.GetNext(ref counter, ref idx, ref item))
                {
                    if (controllerTags.Count <= 0 || (item.ContainsTags(controllerTags)))
                        if (excludeControllerTags.Count <= 0 || (!item.ContainsTags(excludeControllerTags)))
                            toFill.Add(item);
                }
            }
        }
        return toFill.Count;
    }

    /// <summary>
    /// Builds a new list on each call, holding every type's controllers in that room; returns null
    /// if the room has none registered.
    /// </summary>
    public CheapList<MagicCustomController> GetAllControllerInRoom(RoomData room)
    {
        if (controllerByRoomByType.TryGetValue(room, out var controllersByRoom))
        {
            CheapList<MagicCustomController> returnList = new CheapList<MagicCustomController>(30);
            foreach (KeyValuePair<string, CheapList<MagicCustomController>> list in controllersByRoom)
            {
                int counter = 0, idx = 0;
                MagicCustomController item = null;

                while (list.Value.GetNext(ref counter, ref idx, ref item))
                {
                    returnList.Add(item);
                }
            }
            return returnList;
        }

        return null;
    }

    public List<MagicCustomController> GetAllControllerByTypeInRadius(string type, float radius, Vector3 center, bool checkDamageReceiverCol = false)
    {
        if (controllersByType.ContainsKey(type))
        {
            buffer2.Clear();
            int counter = 0, idx = 0;
            MagicCustomController item = null;

            while (controllersByType[type].GetNext(ref counter, ref idx, ref item))
            {
                DamageReceiver dmgR = null;

                Vector3 checkPos;

                // With checkDamageReceiverCol set, distance is measured to the nearest point of
                // the damage receiver collider when the controller has one; otherwise it is
                // measured to the controller's transform.
                if (checkDamageReceiverCol && item.TryGetSpecificBehavior(ref dmgR))
                    checkPos = Physics2D.ClosestPoint(center, dmgR.receiveDamageCol);
                else
                    checkPos = item.Transform.position;

                // Squared distances avoid a square root. The test is strict, so with radius 2 a
                // controller exactly 2 away is left out.
                if ((checkPos - center).sqrMagnitude < (radius * radius))
                    buffer2.Add(item);
            }

            return buffer2;
        }
        return null;
    }

    /// <summary>
    /// Uses 2D distance, which ignores z, and counts only controllers strictly inside the radius.
    /// The earliest controller wins a tie, and the result is null when nothing is in range or the
    /// type is unknown.
    /// </summary>
    public MagicCustomController GetClosestControllerByTypeInRadius(string type, float radius, Vector3 center)
    {
        if (controllersByType.ContainsKey(type))
        {
            MagicCustomController closest = null;
            float previousDist = float.MaxValue;
            float newDist = 0;

            int counter = 0, idx = 0;
            MagicCustomController item = null;

            while (controllersByType[type].GetNext(ref counter, ref idx, ref item))
            {
                newDist = Vector2.Distance(item.Transform.position, center);
                if (newDist < previousDist && newDist < radius)
                {
                    closest = item;
                    previousDist = newDist;
                }
            }
            return closest;
        }
        return null;
    }
}

/*
 * Keeps every registered InGamePositionTarget grouped by RoomData, plus a list for targets without
 * a room, and answers lookups by name or category in one room or across all. Targets add and
 * remove themselves, and the room used is whatever target.MyRoom holds at that call. A target must
 * therefore keep the same room between registering and unregistering to leave its room list.
 * Lookups follow registration order within a room, dictionary order across rooms, and then the
 * list without a room.
 */
using Magic.RoomEditor;
using Sirenix.OdinInspector;

using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
public class InGamePositionTargetManager : SingletonMagic<InGamePositionTargetManager>
{
    /// <summary>
    /// Targets of one room; each search is linear, and the single-result forms return the first
    /// match in list order.
    /// </summary>
    public class RoomTargets
    {
        public List<InGamePositionTarget> targets = new List<InGamePositionTarget>();

        public InGamePositionTarget GetTargetByName(string name)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].targetName == name)
                {
                    return targets[i];
                }
            }
            return null;
        }

        public List<InGamePositionTarget> GetTargetsByName(string name)
        {
            List<InGamePositionTarget> targ = new List<InGamePositionTarget>();
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].targetName == name)
                {
                    targ.Add(targets[i]);
                }
            }
            return targ;
        }

        public InGamePositionTarget GetTargetByCategory(string category)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].category == category)
                {
                    return targets[i];
                }
            }
            return null;
        }

        public List<InGamePositionTarget> GetTargetsByCategory(string category)
    {
         List<InGamePositionTarget> targ = new List<InGamePositionTarget>();
         for (int i = 0; i < targets.Count; i++)
         {
             // Destroyed Unity objects compare equal to null and are skipped here.
             if(targets[i] == null)
             {
                 continue;
             }
             if (targets[i].category == category)
             {
                 targ.Add(targets[i]);
             }
         }
         return targ;
    }
	}
	 

	/// <summary>
	/// Checks the list without a room first, then every room.
	/// </summary>
	public bool IsRegistered(InGamePositionTarget test)
    {
        if(noRoomTarget.Contains(test))
        {
            return true;
        }
        foreach (var item in roomsTargets)
        {
            if(item.Value.targets.Contains(test))
            {
                return true;
            }
        }

        return false;
    }
    protected Dictionary<RoomData, RoomTargets> roomsTargets = new Dictionary<RoomData, RoomTargets>();
    protected List<InGamePositionTarget> noRoomTarget = new List<InGamePositionTarget>();







    /// <summary>
    /// Empties both collections through the singleton, which must exist.
    /// </summary>
    public static void Clear()
    {
        singleton.roomsTargets.Clear();
        singleton.noRoomTarget.Clear();
    }

    /// <summary>
    /// Room targets are listed one by one; targets without a room are only counted.
    /// </summary>
    public string GetInfos()
    {
        string str = "";

        str += "noRoomTarget count : " + noRoomTarget.Count.ToString() + "\n  ";

        int lsCount = 0;
        foreach (var item in roomsTargets)
        {
            lsCount += item.Value.targets.Count;

            foreach (var itemJ in item.Value.targets)
            {
                str += "target with name: " + itemJ.targetName + "target with cat: " + itemJ.category + "\n  ";
            }
        }

        str += "roomsTargets count : " + lsCount.ToString() + "\n  ";


        return str;
    }

    /// <summary>
    /// Null is logged and rejected, and duplicates are ignored in every list. A room's list is
    /// created with its first target.
    /// </summary>
    public void RegisterTarget(InGamePositionTarget target)
    {
        if(target == null)
        {
            MagicDebug.DebugLogError("Try register null InGamePositionTarget");
            return;
        }
        if (target.MyRoom == null)
        {
            MagicGameObject.AddUniqueList(noRoomTarget, target);
            return;
        }
        RoomTargets ls = null;
        if (roomsTargets.TryGetValue(target.MyRoom, out ls) == false)
        {
            ls = new RoomTargets();
            roomsTargets.Add(target.MyRoom, ls);
        }
        if (ls.targets.Contains(target) == false)
        {
            ls.targets.Add(target);
        }
    }
	
    /// <summary>
    /// Looks up the list for the room the target holds now. If that room has no entry yet, an empty
    /// one is added and ls stays null, so no room list is touched. Removal from the list without a
    /// room runs in every case.
    /// </summary>
    public void UnRegisterTarget(InGamePositionTarget target)
    {
        if(target == null)
        {
            return;
        }
        RoomTargets ls = null;
        if (target.MyRoom != null && roomsTargets.TryGetValue(target.MyRoom, out ls) == false)
        {
            roomsTargets.Add(target.MyRoom, new RoomTargets());
        }
        if (ls != null && ls.targets.Contains(target))
        {
            ls.targets.Remove(target);
        }
        noRoomTarget.Remove(target);
        

    }

    /// <summary>
    /// Uses the room of the owner's RoomChangeDetector; without one the result is null.
    /// </summary>
    public InGamePositionTarget GetTargetByName(string targetName, bool inCurrentRoom, MagicCustomController ownerController)
    {
        if(ownerController.TryGetSpecificBehavior(out RoomChangeDetector detector))
        {
            return GetTargetByName(targetName, inCurrentRoom, detector.myRoom);
        }
        return null;
    }

    /// <summary>
    /// With inCurrentRoom true but no room given, neither branch runs and the result is null.
    /// Across rooms, the first match in dictionary order wins before the list without a room is
    /// searched.
    /// </summary>
    public InGamePositionTarget GetTargetByName(string targetName, bool inCurrentRoom = true, RoomData currentRoom = null)
    {
        if (inCurrentRoom && currentRoom != null)
        {
            if (roomsTargets.TryGetValue(currentRoom, out RoomTargets ls))
            {
                return ls.GetTargetByName(targetName);
            }
        }
        else if (inCurrentRoom == false)
        {
            foreach (var item in roomsTargets)
            {
                InGamePositionTarget res = item.Value.GetTargetByName(targetName);
                if (res != null)
                {
                    return res;
                }
            }
            for (int i = 0; i < noRoomTarget.Count; i++)
            {
                if (noRoomTarget[i] && noRoomTarget[i].targetName == targetName)
                {
                    return noRoomTarget[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same scope rules as GetTargetByName, but collects every match; unique adds keep each target
    /// in the result once.
    /// </summary>
    public List<InGamePositionTarget> GetTargetsByCategory(string categoryName, bool inCurrentRoom = true, RoomData currentRoom = null)
    {
        List<InGamePositionTarget> res = new List<InGamePositionTarget>();
        if (inCurrentRoom && currentRoom != null)
        {
            if (roomsTargets.TryGetValue(currentRoom, out RoomTargets ls))
            {
                res.AddRange(ls.GetTargetsByCategory(categoryName));
            }
        }
        else if (inCurrentRoom == false)
        {
            foreach (var item in roomsTargets)
            {
                res.AddRangeUniqueList(item.Value.GetTargetsByCategory(categoryName));
            }
            for (int i = 0; i < noRoomTarget.Count; i++)
            {
                if (noRoomTarget[i] && noRoomTarget[i].category == categoryName)
                {
                    res.AddUniqueList(noRoomTarget[i]);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// First entry of the collected list, so the same scope rules apply.
    /// </summary>
    public InGamePositionTarget GetTargetByCategory(string categoryName, bool inCurrentRoom = true, RoomData currentRoom = null)
    {
        var res = GetTargetsByCategory(categoryName, inCurrentRoom, currentRoom);
        if (res.Count == 0)
        {
            return null;
        }
        return res[0];
    }

    /// <summary>
    /// Makes at most as many picks as there were results, and a destroyed entry that is picked is
    /// logged and removed first. With three results where one is destroyed, a pick that lands on it
    /// leaves two live entries, and the next pick returns one of them.
    /// </summary>
    public InGamePositionTarget GetRandomTargetByCategory(string categoryName, bool inCurrentRoom = true, RoomData currentRoom = null)
    {
        var res = GetTargetsByCategory(categoryName, inCurrentRoom, currentRoom);

        if (res.Count == 0)
        {
            MagicDebug.DebugLogError("GetRandomTargetByCategory no result ");
            return null;
        }
        int nb = 0;
        int nbMax = res.Count;
        InGamePositionTarget returnValue = null;
        while (nb < nbMax && (returnValue == null && res.Count > 0))
        {
            nb++;
            int id = UnityEngine.Random.Range(0, res.Count);
            returnValue = res[id];
            if (!returnValue)
            {
                MagicDebug.DebugLogError("found null in list GetRandomTargetByCategory");
                res.RemoveAt(id);

            }
        }
        if (returnValue == null)
        {
            MagicDebug.DebugLogError("result null in GetRandomTargetByCategory");
        }
        return returnValue;
    }


}

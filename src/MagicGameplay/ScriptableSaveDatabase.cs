/*
 * Turns saved scriptables into id strings and back. An id is the scriptable's name, or an empty
 * string when it is missing or not of the given type. Lookup scans allSavedScriptables in order
 * and returns the first entry of that type with that name, or null. The list methods replace the
 * ref list with a new one and map each element in order. Positions are kept unless removeNull
 * drops the misses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The saved scriptables of the game, found again from the id (their name) a save keeps
public class ScriptableSaveDatabase : SingletonSerializedScriptableObject<ScriptableSaveDatabase>
{
    public List<ScriptableObject> allSavedScriptables = new List<ScriptableObject>();

    public string GetSavableIDFromScriptable(Type type, ScriptableObject scriptable)
    {
        return scriptable && type.IsInstanceOfType(scriptable) ? scriptable.name : "";
    }

    public ScriptableObject GetScriptableReferenceFromSavableID(Type type, string id)
    {
        for (int i = 0; i < allSavedScriptables.Count; i++)
        {
            // Names must be unique per type, because with a duplicate name whichever entry comes
            // first is returned.
            if (allSavedScriptables[i] && type.IsInstanceOfType(allSavedScriptables[i]) && allSavedScriptables[i].name == id)
            {
                return allSavedScriptables[i];
            }
        }
        return null;
    }

    public void GetSavableIDsFromScriptableList<T>(Type type, List<T> scriptables, ref List<string> ids) where T : ScriptableObject
    {
        ids = new List<string>();
        for (int i = 0; i < scriptables.Count; i++)
        {
            ids.Add(GetSavableIDFromScriptable(type, scriptables[i]));
        }
    }

    public void GetScriptableReferencesFromSavableIDList<T>(Type type, List<string> ids, bool removeNull, ref List<T> scriptables) where T : ScriptableObject
    {
        scriptables = new List<T>();
        if (ids == null)
        {
            return;
        }
        for (int i = 0; i < ids.Count; i++)
        {
            T scriptable = GetScriptableReferenceFromSavableID(type, ids[i]) as T;
            if (scriptable || !removeNull)
            {
                scriptables.Add(scriptable);
            }
        }
    }

    public void GetSavableIDsFromScriptableList<T>(Type type, List<T> scriptables, ref List<string> ids, bool removeNull) where T : ScriptableObject
    {
        GetSavableIDsFromScriptableList(type, scriptables, ref ids);
        if (removeNull)
        {
            // Empty ids from missing or wrongly typed entries are dropped, so positions no longer
            // match the input list.
            ids.RemoveAll(string.IsNullOrEmpty);
        }
    }
}

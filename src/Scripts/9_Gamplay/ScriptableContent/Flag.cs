/*
 * A flag asset identified by a number and compared between lists by that number rather than by
 * reference. UniqueID lazily takes the engine instance ID while the stored one is zero. Copy lets
 * a flag take another flag's ID, so two flag objects can count as the same flag. The list helpers
 * all build on ExistInList.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flag : ScriptableObject
{
    [SerializeField]
    private int uniqueID;

    public bool resetable = true;

    public int UniqueID
    {
        get
        {
            // Zero means unset; once the ID is set, the stored value is kept.
            if (uniqueID == 0)
            {
                uniqueID = GetInstanceID();
            }
            return uniqueID;
        }
    }

    public bool ExistInList(List<Flag> flags)
    {
        if (flags == null)
        {
            return false;
        }

        for (int i = 0; i < flags.Count; i++)
        {
            // Null entries are skipped.
            if (flags[i] && flags[i].UniqueID == UniqueID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates the list when it is null and does not add a flag whose ID is already there.
    /// </summary>
    public void AddToList(ref List<Flag> flags)
    {
        if (flags == null)
        {
            flags = new List<Flag>();
        }

        if (!ExistInList(flags))
        {
            flags.Add(this);
        }
    }

    /// <summary>
    /// toFind must not be null, while flags may be null and then gives false.
    /// </summary>
    public static bool ContainsOneOf(List<Flag> flags, List<Flag> toFind)
    {
        for (int i = 0; i < toFind.Count; i++)
        {
            if (toFind[i] && toFind[i].ExistInList(flags))
            {
                return true;
            }
        }
        return false;
    }

    // The category of a unique flag, empty for the others
    public string GetCategory => this is UniqueFlag uniqueFlag ? uniqueFlag.category : "";

    // Takes the identity and settings of another flag
    public void Copy(Flag other)
    {
        uniqueID = other.UniqueID;
        resetable = other.resetable;
    }
}

/*
 * Pairs flags with data and picks the data that matches a set of flags. FlagDataCouple is one flag
 * with its data. FlagToDataListSimpleClass holds a default and an ordered array of couples, and
 * also caches a current choice. GetDataDependingOnFlags returns the data of the first couple whose
 * flag, matched by UniqueID, is in the given list. RefreshCurrentDataFromFlags stores that result
 * into CurrentData and tells whether it changed. FlagToDataList adds nothing to the base class.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FlagDataCouple<T>
{
    public Flag flag;
    public T data;
}

// Data chosen by the flags of its holder: the first couple whose flag is active, else the default data
[Serializable]
public class FlagToDataListSimpleClass<T, TCouple> where TCouple : FlagDataCouple<T>
{
    public T DefaultData;
    public TCouple[] flagToDataCouples = new TCouple[0];

    [NonSerialized]
    private bool currentSet;
    private T currentData;

    /// <summary>
    /// Until it is first set, CurrentData reads DefaultData, so later edits to DefaultData show
    /// through. Once set, it keeps its value until it is set again.
    /// </summary>
    public T CurrentData
    {
        get
        {
            if (!currentSet)
            {
                return DefaultData;
            }
            return currentData;
        }
        set
        {
            currentData = value;
            currentSet = true;
        }
    }

    public T GetDataDependingOnFlags(List<Flag> flags)
    {
        if (flagToDataCouples != null && flags != null)
        {
            // Order matters: if couples for flags A then B both match the list, A's data wins.
            for (int i = 0; i < flagToDataCouples.Length; i++)
            {
                TCouple couple = flagToDataCouples[i];
                if (couple != null && couple.flag && couple.flag.ExistInList(flags))
                {
                    return couple.data;
                }
            }
        }
        return DefaultData;
    }

    public T GetDataDependingOnUniqueFlag(Flag flag)
    {
        if (flag && flagToDataCouples != null)
        {
            for (int i = 0; i < flagToDataCouples.Length; i++)
            {
                // Matches a single flag by ID, so its couple is found without building a list.
                if (flagToDataCouples[i] != null && flagToDataCouples[i].flag && flagToDataCouples[i].flag.UniqueID == flag.UniqueID)
                {
                    return flagToDataCouples[i].data;
                }
            }
        }
        return DefaultData;
    }

    // Tells whether the current data changed
    public bool RefreshCurrentDataFromFlags(List<Flag> flags)
    {
        T previous = CurrentData;
        CurrentData = GetDataDependingOnFlags(flags);
        // Uses T's default comparer, so for a class without its own Equals this is a reference
        // test.
        return !EqualityComparer<T>.Default.Equals(previous, CurrentData);
    }

    public void CheckNullCurrentData()
    {
        // A null current data, including one set explicitly, is replaced by the default.
        if (CurrentData == null)
        {
            CurrentData = DefaultData;
        }
    }

    public void DefaultDataChanged()
    {
        CurrentData = DefaultData;
    }

    // The default data then the data of every couple
    public List<T> GetAllPossibleData()
    {
        // The default comes first and may be null, and entries are not deduplicated.
        List<T> all = new List<T> { DefaultData };
        if (flagToDataCouples != null)
        {
            for (int i = 0; i < flagToDataCouples.Length; i++)
            {
                if (flagToDataCouples[i] != null)
                {
                    all.Add(flagToDataCouples[i].data);
                }
            }
        }
        return all;
    }
}

[Serializable]
public class FlagToDataList<T, TCouple> : FlagToDataListSimpleClass<T, TCouple> where TCouple : FlagDataCouple<T>
{
}

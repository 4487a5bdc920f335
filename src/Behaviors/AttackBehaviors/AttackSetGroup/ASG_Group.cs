using System;
using System.Collections.Generic;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Storage class that contains ASG_Group that can be choosen by flags
/// </summary>
public class ASG_Group : GameData, IFlagable
{
    [Serializable]
    public class ASG_GroupCouple : FlagDataCouple<AttackSetGroup> { }

    /// Standard class to store different data with flags
    [Serializable]
    public class ASG_GroupFlagToData : FlagToDataList<AttackSetGroup, ASG_GroupCouple>
    {

    }

    public ASG_Metadata metadata;

    public ASG_GroupFlagToData allData = new ASG_GroupFlagToData();

    /// <summary>
    /// Set current data with fitting flags
    /// </summary>
    /// <param name="flags">flags of the controller</param>
    public void SetThisFlags(List<Flag> flags)
    {
        // Current data is chosen before the flags are passed down, so every group below selects
        // from the same flag list.
        allData.RefreshCurrentDataFromFlags(flags);

        // We pass flags down so action groups can be selected with it
        for (int i = 0; i < allData.flagToDataCouples.Length; i++)
        {
            // Couples and their data can be left unassigned in the inspector; those are skipped.
            if (allData.flagToDataCouples[i] != null && allData.flagToDataCouples[i].data != null)
                allData.flagToDataCouples[i].data.SetThisFlags(flags);
        }
    }

    /// <summary>
    /// Refreshes the default data as well as the data of every couple.
    /// </summary>
    public void Refresh()
    {
        // The default data is refreshed on its own because it is not one of the couples.
        if (allData != null && allData.DefaultData)
            allData.DefaultData.Refresh();
        foreach (ASG_GroupCouple data in allData.flagToDataCouples)
        {
            if (data != null && data.data != null)
                data.data.Refresh();
        }
    }
}

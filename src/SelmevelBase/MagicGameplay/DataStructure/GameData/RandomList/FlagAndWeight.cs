/*
 * Weighted leaf holding a Flag. It hands the flag to scriptable-object collection and matches
 * searches against the flag's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[System.Serializable]
public class FlagAndWeight : ObjectAndWeight
{
    #region Fields

    public Flag flag;
    #endregion

    #region Constructor

    public FlagAndWeight(){}
    public FlagAndWeight(FlagAndWeight toCopy): base(toCopy)
    {
        flag = toCopy.flag;    
    }
    #endregion
    public override void FillAllAssetsAsScriptable(ref List<ScriptableObject> allGameData)
    {
        // The flag is added as-is, with no null check.
        allGameData.Add(flag);
    }
    public override string EditorDescription => $"FLAG => {(flag != null? flag.name : "<None>")}";

    public override bool IsMatch(string searchString)
    {
        string[] strings = searchString.Split(' ');
        foreach (string s in strings)
        {
            // Each space-separated term must be in the flag name, ignoring case. A null flag
            // matches anything.
            if(flag != null && flag.name.IndexOf(s, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                return false;
        }
        return true;
    }

}

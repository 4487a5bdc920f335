using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Base Class For All Dash Type
/// </summary>
public abstract class DashHandler : SkillsManager.Skill, IFlagable
{
    [Serializable]
    public class DashHandlerFlagToData : FlagToDataList<DashHandlerData, DashHandler.DashCouple>
    {

    }

    [Serializable]
    public class DashCouple : FlagDataCouple<DashHandlerData>
    {

    }

    /// <summary>
    /// One data entry per flag set; SetThisFlags picks the current one from the active flags.
    /// </summary>
    public DashHandlerFlagToData allData = new DashHandlerFlagToData();

    #region Multiple Dash Mana
    public abstract void ResetAvailableAirDash();
    #endregion

    /// <summary>
    /// Make the player dash and return true if performed
    /// </summary>
    /// <returns></returns>
    public abstract bool PerformDash();

    public abstract bool CanDashNow();

    public abstract void FixedUpdateDash();

    /// <summary>
    /// Exit dash either because dash was over or because it was interupted
    /// </summary>
    public abstract void ExitDash();

    public abstract bool IsDashing
    {
        get;
        set;
    }

    /// <summary>
    /// Nothing is linked here, and the base implementation is not called.
    /// </summary>
    protected override void LinkAllDependencies()
    {
    }

    void CreateNewData()
    {

        ScriptableCreator.CreateScriptable<DashHandlerData>();
    }

    #region IFlagable

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    #endregion
}

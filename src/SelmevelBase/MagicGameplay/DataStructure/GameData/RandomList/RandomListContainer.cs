/*
 * Embeds another RandomList as one node of a parent tree. Refresh, temporary-disable reset, tag
 * gathering, search, counting and collection are all forwarded to the nested list's root
 * container. Its weights mirror that root: TotalWeight reads the root's TotalWeight and
 * CurrentTotalWeight reads its CurrentTotalWeight. So the nested list must be refreshed first for
 * these values to be current. GetAssetToSpawn applies modifiers, then hands the draw to the nested
 * list unless this node is currently inactive.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RandomListContainer : ObjectContainer
{
    /// <summary>
    /// Reference to the random list
    /// </summary>
    public RandomList randomL;

    #region Weight

    /// <summary>
    /// Backing field marked SerializeField, so Unity serializes the computed total with the object.
    /// </summary>
    [SerializeField] private float totalWeight = 0.0f;
    public override float TotalWeight
    {
        get { return totalWeight; }
        protected set { totalWeight = value; }
    }

    #endregion

    #region Constructor
    public RandomListContainer()
    {
        isInactive = false;
        tags = new List<string>();
    }

    #endregion

    #region Methods

    public override void ReinitTemporaryDisable()
    {
        base.ReinitTemporaryDisable();
        if (randomL != null)
        {
            randomL.RenitTemporaryDisable();
        }
    }

    public override void RefreshContainerWithCurrentModifier()
    {
        // The base call resets this node's CurrentWeight and CurrentActiveState and then applies
        // the matching modifiers. The nested list then reapplies its own modifiers and recomputes
        // its current totals.
        base.RefreshContainerWithCurrentModifier();

        if (randomL != null)
        {
            randomL.RefreshRandomList();
        }
    }

    public override void FillTagsRecursively(ref List<string> allTagsRecursively)
    {
        base.FillTagsRecursively(ref allTagsRecursively);
        if (randomL != null && randomL.allAssets != null)
        {
            randomL.allAssets.FillTagsRecursively(ref allTagsRecursively);
        }
    }

    /// <summary>
    /// Gets the nodes to spawn from the random list
    /// </summary>
    /// <param name="random"></param>
    /// <param name="toSpawn"></param>
    /// <returns></returns>
    public void GetAssetToSpawn(System.Random random, out List<ObjectAndWeight> toSpawn, bool temporaryDisableChosenElement = false)
    {
        RefreshContainerWithCurrentModifier();
        // Created before the inactive check, so an inactive node still returns an empty, non-null
        // list.
        toSpawn = new List<ObjectAndWeight>();

        #region Inactive Handling

        //Test inactive state
        if (!CurrentActiveState) return;

        #endregion

        //Get Asset
        if (randomL != null)
        {
            // The out argument replaces the empty list with the list the nested RandomList builds.
            randomL.GetAssetToSpawn(random, out toSpawn, temporaryDisableChosenElement);
        }
    }

    /// <summary>
    /// Refreshs this node total weight
    /// </summary>
    public override void RefreshTotalWeight()
    {
        TotalWeight = 0.0f;

        #region Innactive Handling

        // Uses the static isInactive flag, not the modifier-driven CurrentActiveState.
        if (isInactive) return;

        #endregion

        // Does not refresh the nested root first, so this reads whatever total that root last
        // computed.
        TotalWeight = randomL != null ? randomL.allAssets.TotalWeight : 0.0f;
    }

    /// <summary>
    /// Query the current total weight for this node
    /// </summary>
    public override void RefreshCurrentTotalWeight()
    {
        CurrentTotalWeight = 0.0f;

        #region Innactive Handling

        // Unlike TotalWeight, this honours modifier state and temporary disabling, and either one
        // yields zero.
        if (!CurrentActiveState || TemporaryDisable) return;

        #endregion

        CurrentTotalWeight = randomL != null ? randomL.allAssets.CurrentTotalWeight : 0.0f;
    }

    public override bool IsMatch(string searchString)
    {
       // Uses Unity's object truth test on randomL, so an unassigned list matches no search.
       if(randomL && randomL.allAssets.IsMatch(searchString)) return true;
       return false;
    }

    public override int GetTotalAssetCount()
    {
        // Requires randomL to be assigned; the count comes straight from the nested root.
        return randomL.allAssets.GetTotalAssetCount();
    }

    public override void FillAllAssets(ref List<MagicAsset> allAssetsList)
    {
        randomL.allAssets.FillAllAssets(ref allAssetsList);
    }

    public override void FillAllAssetsAsScriptable(ref List<ScriptableObject> allGameData)
    {
        randomL.allAssets.FillAllAssetsAsScriptable(ref allGameData);
    }

    #endregion
}

using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// List of objects. Either use as AND or OR to make multiple dependency
/// </summary>
[System.Serializable]
public class AndOrObjectList: ObjectContainer
{
    /// <summary>
    /// Type of the container : AND (take all the elements of the container) or OR (take one element of the container)
    /// </summary>
    public enum Type { And, Or}

    #region Weight
    /// <summary>
    /// Tells if we wants to use the total weight of contained objects as a factor for weight or not
    /// </summary>
    [Tooltip("Use sub items total weight as weight.\nIf true, the weight variable is use as a factor.")]
    public bool useSubWeight;

    /// <summary>
    /// Backed by a serialized field so Unity saves the computed total with the asset; the base
    /// auto-property is not serialized.
    /// </summary>
    [SerializeField] private float totalWeight = 0.0f;
    public override float TotalWeight
    {
        get { return totalWeight; }
        protected set { totalWeight = value; }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Starts active with an empty, non-null tag list.
    /// </summary>
    public AndOrObjectList()
    {
        isInactive = false;
        tags = new List<string>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reinits the temporary state of the node (active, inactive,...)
    /// </summary>
    public override void ReinitTemporaryDisable()
    {
        base.ReinitTemporaryDisable();

        //Recurse on sub items
        for (int i = 0; i < allAssets.Count; i++)
        {
            // Null entries in allAssets are skipped here and in every other traversal of this
            // list.
            if(allAssets[i] == null) continue;
            allAssets[i].ReinitTemporaryDisable();
        }
    }

    public override void RefreshContainerWithCurrentModifier()
    {
        base.RefreshContainerWithCurrentModifier();

        //Refresh children
        for (int i = 0; i < allAssets.Count; i++)
        {
            if(allAssets[i] == null) continue;
            allAssets[i].RefreshContainerWithCurrentModifier();
        }
    }

    public override void FillTagsRecursively(ref List<string> allTagsRecursively)
    {
        // This node's own tags come first, then each non-null child's tags, depth first.
        base.FillTagsRecursively(ref allTagsRecursively);
        if (allAssets != null && allAssets.Count > 0)
        {
            foreach (ObjectContainer container in allAssets)
            {
                if(container == null) continue;
                container.FillTagsRecursively(ref allTagsRecursively);
            }
        }
    }

    /// <summary>
    /// Refreshs this node total weight
    /// </summary>
    public override void RefreshTotalWeight()
    {
        // Reset before the inactive check so an inactive node reports 0 rather than a stale total.
        TotalWeight = 0.0f;

        #region Innactive Handling
        if(isInactive) return;
        #endregion

        //Get all the total weights from all children
        for (int i = 0; i < allAssets.Count; i++)
        {
            if(allAssets[i]== null) continue;
            
            // Children refresh first so their TotalWeight is current when it is summed. Example:
            // child weights 1 and 3 give 4; with useSubWeight, a child of weight 2 and total 5
            // adds 10.
            allAssets[i].RefreshTotalWeight();

            TotalWeight += useSubWeight ? allAssets[i].weight * allAssets[i].TotalWeight : allAssets[i].weight;
        }
    }

    /// <summary>
    /// Query the current total weight for this node
    /// </summary>
    public override void RefreshCurrentTotalWeight()
    {
        CurrentTotalWeight = 0.0f;

        #region Innactive Handling
        // A disabled or temporarily disabled node reports 0 and leaves its children's current
        // totals untouched.
        if (!CurrentActiveState || TemporaryDisable) return;
        #endregion

        //Get all the totals from all children
        for (int i = 0; i < allAssets.Count; i++)
        {
            // Skipped children are not refreshed, so their CurrentTotalWeight keeps its previous
            // value.
            if(allAssets[i] == null || !allAssets[i].CurrentActiveState || allAssets[i].TemporaryDisable) continue;

            allAssets[i].RefreshCurrentTotalWeight();

            #region Innactive Handling
            // A child with no current weight below it adds nothing, even when useSubWeight is
            // false.
            if (allAssets[i].CurrentTotalWeight == 0.0f)
                continue;
            #endregion

            CurrentTotalWeight += useSubWeight ? allAssets[i].CurrentWeight *  allAssets[i].CurrentTotalWeight : allAssets[i].CurrentWeight;
        }
    }
    /// <summary>
    /// isInit picks the current (modified) values over the authored ones. Example with useSubWeight
    /// and isInit: this node's CurrentWeight 2, child CurrentWeight 3 and child CurrentTotalWeight
    /// 4 give 24. subItemIndex must index a non-null entry of allAssets.
    /// </summary>
    public float GetSubItemWeight(int subItemIndex, bool isInit)
    {
        return isInit? useSubWeight ? CurrentWeight * allAssets[subItemIndex].CurrentWeight * allAssets[subItemIndex].CurrentTotalWeight : allAssets[subItemIndex].CurrentWeight
         : useSubWeight? allAssets[subItemIndex].weight * allAssets[subItemIndex].TotalWeight : allAssets[subItemIndex].weight;
    }

    public override bool IsMatch(string searchString)
    {
        // True when any child matches; a null or empty list never matches.
        for (int i = 0; allAssets != null && i < allAssets.Count; i++)
        {
            if(allAssets[i] != null && allAssets[i].IsMatch(searchString)) return true;
        }
        return false;
    }

    public override int GetTotalAssetCount()
    {
        // Null children count as 0; allAssets itself must be non-null.
        int counter = 0;
        foreach (ObjectContainer container in allAssets)
        {
            if(container == null) continue;
            counter += container.GetTotalAssetCount();
        }

        return counter;
    }

    public override void FillAllAssets(ref List<MagicAsset> allAssetsList)
    {
        foreach (ObjectContainer container in allAssets)
        {
            if(container == null) continue;
            container.FillAllAssets(ref allAssetsList);
        }
    }

    public override void FillAllAssetsAsScriptable(ref List<ScriptableObject> allGameData)
    {
        foreach (ObjectContainer container in allAssets)
        {
            if(container == null) continue;
            container.FillAllAssetsAsScriptable(ref allGameData);
        }
    }
    #endregion

    #region Sub items

    public Type type = Type.Or;

    /// <summary>
    /// The list of all the sub items for the AND/OR container
    /// </summary>
    public List<ObjectContainer> allAssets = new List<ObjectContainer>();

    #endregion
}

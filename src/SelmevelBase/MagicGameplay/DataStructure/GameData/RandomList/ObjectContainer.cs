using UnityEngine;

using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Helpers;
using System.Collections.Generic;
using Sirenix.OdinInspector;

/// <summary>
/// An object container is a class that can contain multiple objects. 
/// This container needs to be abstract to not work on (or inverse case on it,as it could lead to cycle) 
/// </summary>
[System.Serializable]
public abstract class ObjectContainer : ISearchFilterable
{
    #region Editor Visibility

    /// <summary>
    /// Tells if the asset is inactive or not
    /// </summary>
    [Tooltip("Is this node inactive by default")]
    public bool isInactive = false;

    /// <summary>
    /// Tells if the asset is displayed as an only asset display, or with a sub-foldout
    /// </summary>
    [HideInInspector]
    public bool lightInspectorDisplay;

    #endregion

    #region Weight

    /// <summary>
    /// The weight of this node. How significant is it in comparaison to other nodes of same depth
    /// </summary>
    public float weight = 1.0f;

    protected ObjectContainer(){}

    private void BeginSetColor()
    {
        // Inactive nodes are drawn at half alpha, except in play mode when a modifier has made
        // them active.
        GUI.color = (!isInactive || (Application.isPlaying && CurrentActiveState)) ? Color.white : new Color(1f,1,1,0.5f);
    }

    /// <summary>
    /// Methods to end a node color
    /// </summary>
    private void EndSetColor()
    {
        // Resets GUI.color so the tint does not carry over to later controls.
        GUI.color = Color.white;
    }

    /// <summary>
    /// The current active state of this node.  
    /// If node was originally inactive(isInactive), this bool will always be false.
    /// </summary>
    public bool CurrentActiveState { get; protected set; }

    /// <summary>
    /// Tells if this node should be temporarily disabled (when called RandomList.GetAssetToSpawn with temporaryDisableChosenElement, for example)
    /// </summary>
    public bool TemporaryDisable { get; set; }

    /// <summary>
    /// The current weight of this node
    /// </summary>
    public float CurrentWeight { get; protected set; } 

    /// <summary>
    /// The total weight, regardless of the current state
    /// </summary>
    public virtual float TotalWeight { get; protected set; } = 0.0f;

    /// <summary>
    /// The current total weight of this node and his children
    /// </summary>
    public virtual float CurrentTotalWeight { get; protected set; } = 0.0f;

    /// <summary>
    /// Refreshs this node total weight
    /// </summary>
    public abstract void RefreshTotalWeight();

    /// <summary>
    /// Query the current total weight for this node
    /// </summary>
    public abstract void RefreshCurrentTotalWeight();

    #endregion

    #region Exploration

    /// <summary>
    /// Test if this node has a witch tag
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public bool ContainsTag(string tag)
    {
        // A null tag list holds no tag.
        return tags != null && tags.Contains(tag);
    }
    
    /// <summary>
    /// Fills all the tags in the container tree
    /// </summary>
    /// <param name="allTagsRecursively"></param>
    public virtual void FillTagsRecursively(ref List<string> allTagsRecursively)
    {
        // The target list must be non-null; a node without tags adds nothing.
        if (tags != null && tags.Count > 0)
        {
            allTagsRecursively.AddRangeUniqueList(tags);
        }
    }

    /// <summary>
    /// Refresh the container with all the current modifiers (weight, active state, params)
    /// </summary>
    public virtual void RefreshContainerWithCurrentModifier()
    {
        //Test the current state
        ReinitCurrentValue();

        //Fill the base values
        for (int i = 0; i < SingletonMagic<GlobalDataModifierManager>.singleton.CurrentModifiers.Count; i++)
        {
            // Values were reset from the authored weight and state just before, so modifiers stack
            // on those rather than on the previous refresh. Modifiers apply in manager order, and
            // a later active-state change overrides an earlier one.
            for (int j = 0; j < SingletonMagic<GlobalDataModifierManager>.singleton.CurrentModifiers[i].randomListModifiers.Count; j++)
            {
                GlobalDataModifier.RandomListModifier currentModifier = SingletonMagic<GlobalDataModifierManager>.singleton.CurrentModifiers[i].randomListModifiers[j];
                //Try to get the possible modifier of the current stack
                if (!SingletonMagic<GlobalDataModifierManager>.singleton.CanApplyRandomListModifier(currentModifier, this)) continue;

                //If this node can be modified
                RefreshContainerWithModifier(currentModifier);
            }
        }
    }

    /// <summary>
    /// Inits this node transient data, such as current weight, ...
    /// </summary>
    protected virtual void ReinitCurrentValue()
    {
        // Restores the authored values; every modifier refresh starts from here.
        CurrentWeight = weight;
        CurrentActiveState = !isInactive;
    }

    /// <summary>
    /// Reinits the temporary state of the node (active, inactive,...)
    /// </summary>
    public virtual void ReinitTemporaryDisable()
    {
        // This clears only this node; containers override it to clear their children too.
        TemporaryDisable = false;
    }

    /// <summary>
    /// Refresh this node with the given modifier
    /// </summary>
    /// <param name="modifier"></param>
    protected virtual void RefreshContainerWithModifier(GlobalDataModifier.RandomListModifier modifier)
    {
        //If this modifier affects the weight
        if (modifier.changeWeight)
        {
            // ApplyOperation receives both the authored and the current weight, so how several
            // weight modifiers combine depends on the operation.
            CurrentWeight = modifier.weightChangeParameters.ApplyOperation(weight, CurrentWeight);

            // Then clamp the current weight so it never goes to negative values.
            CurrentWeight = Mathf.Clamp(CurrentWeight, 0.0f, CurrentWeight);
        }

        //If this modifier affects the current active state
        if (modifier.changeActiveState)
        {
            // A modifier can activate a node authored as inactive, or deactivate an active one.
            CurrentActiveState = modifier.newActiveState.boolValue;
        }
    }
    #endregion

    #region Searching

    /// <summary>
    /// Tells if this node or a child node matches this search string
    /// </summary>
    /// <param name="searchString"></param>
    /// <returns></returns>
    public virtual bool IsMatch(string searchString)
    {
        // Base nodes match every search.
        return true;
    }
    #endregion

    #region Sub items

    /// <summary>
    /// List of the tags of this node
    /// </summary>
    [RandomListTagsList] public List<string> tags = new List<string>();

    /// <summary>
    /// Query the total asset count
    /// </summary>
    public abstract int GetTotalAssetCount();

    public abstract void FillAllAssets(ref List<MagicAsset> allAssetsList);
    public abstract void FillAllAssetsAsScriptable(ref List<ScriptableObject> allGameData);

    #endregion
}

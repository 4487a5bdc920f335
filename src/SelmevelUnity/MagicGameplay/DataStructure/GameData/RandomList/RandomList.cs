using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Magic.Helpers;


/// <summary>
/// Defines a weighted random list of ai nodes to be spawned
/// </summary>
public class RandomList : SerializedGameData, IConditionnalPool
{
    #region Mandatory Data

    /// <summary>
    /// List of all the assets and attached weight
    /// </summary>
    public ObjectContainer allAssets = new AndOrObjectList() {type = AndOrObjectList.Type.And, lightInspectorDisplay = true };

    /// <summary>
    /// Tells if this list can be pulled from the pools. Mostly, it should be always pullable
    /// </summary>
    public bool CanBePooled => false;

    #endregion

    #region Resource loading and modification

    /// <summary>
    /// Starts dirty; it is cleared whenever Init or the modifier check refreshes the list.
    /// </summary>
    protected bool needRefresh = true;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the assets to spawn from the random list, and stores in toSpawn
    /// </summary>
    /// <param name="random"></param>
    /// <param name="toSpawn"></param>
    /// <returns></returns>
    public List<MagicAsset> GetAssetToSpawn(System.Random random, List<MagicAsset> toSpawn)
    {
        // Every visited node runs the modifier check, so the whole list is refreshed before each
        // node is resolved.
        GetAssetToSpawnRecursive(allAssets, toSpawn, random);
        return toSpawn;
    }

    /// <summary>
    /// Fills all the possible elements for this random list
    /// </summary>
    /// <param name="allAssetsList"></param>
    public void FillAllAssets(ref List<MagicAsset> allAssetsList)
    {
        allAssets.FillAllAssets(ref allAssetsList);
    }

    /// <summary>
    /// Fills all the possible elements for this random list
    /// </summary>
    /// <param name="allAssetsList"></param>
    public void FillAllAssetsAsGameData(ref List<ScriptableObject> allGameData)
    {
        allAssets.FillAllAssetsAsScriptable(ref allGameData);
    }

    /// <summary>
    /// Refresh the totals of all containers
    /// </summary>
    public void RefreshRandomListWeight()
    {
        // Only recomputes current totals; modifiers are not reapplied.
        allAssets.RefreshCurrentTotalWeight();
    }

    /// <summary>
    /// Reinit the current list with modifiers
    /// </summary>
    public void RefreshRandomList()
    {
        // Modifiers come first, because the current totals read the CurrentWeight and
        // CurrentActiveState set here.
        allAssets.RefreshContainerWithCurrentModifier();
        allAssets.RefreshCurrentTotalWeight();
    }

    /// <summary>
    /// Reinits all the temporary parameters for the list
    /// </summary>
    public void RenitTemporaryDisable()
    {
         allAssets.ReinitTemporaryDisable();
    }

    /// <summary>
    /// Gets an UE event raised when the random list refreshed his data 
    /// </summary>
    public System.Action OnRandomListChanged { get; set; }

    #endregion

    #region Public run-time Editing
    /// <summary>
    /// All the tags found in the list hierarchy
    /// </summary>
    private List<string> allTagsRecursively= new List<string>();

    private void RefreshRandomListInternalParam()
    {
        // Keeps the root displayed flat, always active and without tags of its own.
        allAssets.lightInspectorDisplay = true;
        allAssets.isInactive = false;
        allAssets.tags = null;
    }
    #endregion

    #region Initialisation
    

    /// <summary>
    /// Tells if this list has been init in its container
    /// </summary>
    public bool init { get; set; } = false;

    /// <summary>
    /// Init the base random list
    /// </summary>
    public void Init(bool forceRefresh = false)
    {
        // Runs on first init unless the modifier manager reports the list as already initialised,
        // and always when forceRefresh is set.
        if ((!init && !SingletonMagic<GlobalDataModifierManager>.singleton.CheckRandomListInit(this)) | forceRefresh)
        {
            // Tags are collected and listeners registered only once, so forced refreshes do not
            // subscribe again.
            if (!init)
            {
                //Fill all tags
                if (allAssets != null)
                {
                    // Tags must be gathered before registering, since one listener is added per
                    // tag.
                    allAssets.FillTagsRecursively(ref allTagsRecursively);
                }

                //Register for modifier recompute
                RegisterOnRandomListModifierChange(true);
            }
            RefreshRandomList();
            needRefresh = false;
            init = true;
        }
    }

    /// <summary>
    /// Always uses the "NO_TAG" channel plus one channel per collected tag. Passing false removes
    /// the same set, as long as the collected tags have not changed.
    /// </summary>
    public void RegisterOnRandomListModifierChange(bool register)
    {
        //Register to all chanes
        SingletonMagic<GlobalDataModifierManager>.singleton.RegisterOnRandomListModifiersListChange("NO_TAG",ModifiersChange,register);

        //Register on tags changes
        if (allTagsRecursively != null && allTagsRecursively.Count > 0)
        {
            foreach (string t in allTagsRecursively)
            {
                SingletonMagic<GlobalDataModifierManager>.singleton.RegisterOnRandomListModifiersListChange(t, ModifiersChange, register);
            }
        }
    }

    /// <summary>
    /// Check if the random list needs refreshing (because of modifiers)
    /// </summary>
    private void CheckRandomListModifierUpdate()
    {
        // Init(true) always refreshes and clears needRefresh, so every call recomputes modifiers
        // and current totals.
        Init(true);
        if (needRefresh)
        {
            RefreshRandomList();
            needRefresh = false;
        }
    }

    private void ModifiersChange()
    {
        // The refresh itself waits for the next draw; listeners are notified right away.
        needRefresh = true;
        OnRandomListChanged?.Invoke();
    }
    #endregion

    #region Reference Extraction

    public List<AssetReference> GetAllAssets()
    {
        // Walks the tree from the root; duplicates are removed at each level.
        return GetAllAssetsRecursive(allAssets);
    }
    private List<AssetReference> GetAllAssetsRecursive(ObjectContainer container)
    {
        // This local list shadows the allAssets field within the method.
        List<AssetReference> allAssets = new List<AssetReference>();

        #region If there is a container to recurse
        // The checks run in this order. Anything that is not an AND/OR list, an asset entry or a
        // sub-list falls back to reflection, where a null child yields nothing.
        AndOrObjectList listContainer = container as AndOrObjectList;
        if (listContainer != null)
        {
            foreach (ObjectContainer currentCont in listContainer.allAssets)
            {
                allAssets.AddRange(GetAllAssetsRecursive(currentCont));
            }
        }
        else
        {
            #region If there is a single container
            AssetAndWeight singleContainer = container as AssetAndWeight;
            if (singleContainer != null)
            {
                // Adds the AssetReference held inside the MagicAsset wrapper.
                allAssets.Add(singleContainer.asset.asset);
            }
            else
            {
                #region If there is a sub-random-list container
                RandomListContainer randomContainer = container as RandomListContainer;
                if (randomContainer != null)
                {
                    // Recurses through the sub-list's own GetAllAssets.
                    allAssets.AddRange(randomContainer.randomL.GetAllAssets());
                }
                else
                {

                    #region If there is any other container
                    allAssets.AddRange(GetAssetReferenceWithReflection(container));
                    #endregion
                }
                #endregion
            }

            #endregion
        }
        #endregion

        // Distinct relies on AssetReference equality.
        return allAssets.Distinct().ToList();
    }

    /// <summary>
    /// The excluded types of asset if detected as valid asset type in the  object for reflection
    /// </summary>
    private static readonly HashSet<Type> EXCLUDED_TYPES = new HashSet<Type> { typeof(bool), typeof(string), typeof(int), typeof(float) };
    /// <summary>
    /// Only public instance fields are scanned. Excluded types are skipped before the field is
    /// read; string matters most, since it is IEnumerable and would otherwise be enumerated.
    /// </summary>
    private List<AssetReference> GetAssetReferenceWithReflection(object obj)
    {
        List<AssetReference> allRef = new List<AssetReference>();

        //Reference to a null or an System.Object
        if (obj == null)
            return allRef;

        //For all the fields of the object
        foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Skip excluded types
            if (EXCLUDED_TYPES.Contains(field.FieldType)) continue;

            //Get the field value
            object fieldValue = field.GetValue(obj);

            //If the field is an AssetReference
            if (fieldValue is AssetReference assetRef)
            {
                // An AssetReference is taken as it is; its own fields are not scanned.
                allRef.Add(assetRef);
            }
            else
            {
                //If the field is a collection (List, Array, etc.)
                if (fieldValue is System.Collections.IEnumerable collection)
                {
                    //For each element
                    foreach (var item in collection)
                    {
                        //Recurse on the element
                        allRef.AddRange(GetAssetReferenceWithReflection(item));
                    }
                }
                else
                {
                    //If the field is a Dictionary
                    if (fieldValue is System.Collections.IDictionary dictionary)
                    {
                        //For each element
                        foreach (var value in dictionary.Values)
                        {
                            //Recurse on the element
                            allRef.AddRange(GetAssetReferenceWithReflection(value));
                        }
                    }
                    else
                    {
                        //Recurse on the object to find asset references
                        allRef.AddRange(GetAssetReferenceWithReflection(fieldValue));
                    }
                }
            }
        }

        return allRef.Distinct().ToList();
    }
    #endregion

    #region Implementation

    /// <summary>
    /// Gets the nodes to spawn from the random list hierarchy. Recurse through it to resolve all AND/OR case, and also execute sub-random-list
    /// </summary>
    /// <param name="currentContainer"></param>
    /// <param name="toFill"></param>
    /// <param name="random"></param>
    private void GetAssetToSpawnRecursive(ObjectContainer currentContainer, List<MagicAsset> toFill, System.Random random)
    {
        CheckRandomListModifierUpdate();

        #region If there is a container to recurse
        if (currentContainer is AndOrObjectList)
        {
            AndOrObjectList listContainer = currentContainer as AndOrObjectList;

            #region If this is an AND container

            switch (listContainer.type)
            {
                // AND takes every non-null child in order, and each child is resolved
                // independently.
                case AndOrObjectList.Type.And:
                    //Buffer parameters
                    for (int j = 0; j < listContainer.allAssets.Count; j++)
                    {
                        if(listContainer.allAssets[j] == null) continue;
                        GetAssetToSpawnRecursive(listContainer.allAssets[j], toFill, random);
                    }
                    break;
                // IF this is an OR container
                case AndOrObjectList.Type.Or:

                    ObjectContainer toFillSubItem = null;

                    //Gets the random value
                    float rand = (float)(random.NextDouble() * (init? currentContainer.CurrentTotalWeight: currentContainer.TotalWeight));

                    //Gets the random item
                    float current = 0;
                    // rand lies in [0, total), and walking the cumulative weights picks the first
                    // child whose running sum reaches it. Example: weights 1 and 3 give a total of
                    // 4; rand 0.5 picks the first child, rand 2.5 the second.
                    for (int j = 0; j < listContainer.allAssets.Count; j++)
                    {
                        #region Innactive Handling
                        if (listContainer.allAssets[j] == null) continue;
                        #endregion

                        current += listContainer.GetSubItemWeight(j,init);

                        // A zero total makes rand 0, so the first child whose running sum is at
                        // least 0 is taken. If the sum never reaches rand, nothing is chosen and
                        // this OR adds nothing.
                        if (rand <= current)
                        {
                            toFillSubItem = listContainer.allAssets[j];
                            break;
                        }
                    }

                    #region Push the selected container to recurse

                    if (toFillSubItem != null)
                    {
                        GetAssetToSpawnRecursive(toFillSubItem, toFill,random);
                    }

                    #endregion

                    break;
            }
            #endregion
        }
        else
        {
            #region If there is a single container
            if (currentContainer is AssetAndWeight)
            {
                AssetAndWeight singleContainer = currentContainer as AssetAndWeight;
                // The MagicAsset itself is added, not a copy.
                toFill.AddUniqueList(singleContainer.asset);
            }
            #endregion

            #region Else, if there is a container of another random list
            else if (currentContainer is RandomListContainer)
            {
                RandomListContainer rContainer = currentContainer as RandomListContainer;
                if (rContainer.randomL != null)
                {
                    // The nested list runs its own draw with its own modifier check.
                    rContainer.randomL.GetAssetToSpawn(random, toFill);
                }
            }
            #endregion
        }
        #endregion
    }


    /// <summary>
    /// Gets the nodes to spawn from the random list
    /// </summary>
    /// <param name="random"></param>
    /// <param name="toSpawn"></param>
    /// <returns></returns>
    public void GetAssetToSpawn(System.Random random, out List<ObjectAndWeight> toSpawn, bool temporaryDisableChoosenElement = false)
    {
        // toSpawn is always a fresh list; the other overload appends to the caller's list.
        toSpawn = new List<ObjectAndWeight>();
        GetAssetToSpawnRecursive(allAssets, toSpawn, random, temporaryDisableChoosenElement);
    }

    /// <summary>
    /// Gets the nodes to spawn from the random list
    /// </summary>
    /// <param name="random"></param>
    /// <param name="toSpawn"></param>
    /// <returns></returns>
    public List<ObjectAndWeight> GetAssetToSpawn(System.Random random, List<ObjectAndWeight> toSpawn, bool temporaryDisableChoosenElement = false)
    {
        GetAssetToSpawnRecursive(allAssets, toSpawn, random, temporaryDisableChoosenElement);
        return toSpawn;
    }
    /// <summary>
    /// Gets the nodes to spawn from the random list hierarchy. Recurse through it to resolve all AND/OR case, and also execute sub-random-list
    /// </summary>
    /// <param name="currentContainer"></param>
    /// <param name="toFill"></param>
    /// <param name="random"></param>
    private void GetAssetToSpawnRecursive(ObjectContainer currentContainer, List<ObjectAndWeight> toFill, System.Random random, bool temporaryDisableChoosenElement = false)
    {
        // Runs on every visit. Temporary disables survive the refresh, so the totals recomputed
        // here already exclude elements disabled earlier in the same draw.
        CheckRandomListModifierUpdate();

        #region If there is a container to recurse
        if (currentContainer is AndOrObjectList)
        {
            AndOrObjectList listContainer = currentContainer as AndOrObjectList;

            #region If this is an AND container

            switch (listContainer.type)
            {
                case AndOrObjectList.Type.And:
                    //Buffer parameters
                    for (int j = 0; j < listContainer.allAssets.Count; j++)
                    {
                        if (listContainer.allAssets[j] == null) continue;

                        #region Innactive Handling

                        // Once initialised, a child is skipped when it is inactive after
                        // modifiers, temporarily disabled, or has no current weight below it.
                        // Before that, only the authored isInactive counts.
                        if ((init && (!listContainer.allAssets[j].CurrentActiveState || listContainer.allAssets[j].TemporaryDisable || listContainer.allAssets[j].CurrentTotalWeight == 0)) ||
                            (!init && listContainer.allAssets[j].isInactive)) continue;

                        #endregion

                        GetAssetToSpawnRecursive(listContainer.allAssets[j], toFill, random, temporaryDisableChoosenElement);

                    }
                    break;
                // IF this is an OR container
                case AndOrObjectList.Type.Or:

                    ObjectContainer toFillSubItem = null;

                    //Gets the random value
                    float rand = (float)(random.NextDouble() * (init ? currentContainer.CurrentTotalWeight : currentContainer.TotalWeight));

                    //Gets the random item
                    float current = 0;
                    for (int j = 0; j < listContainer.allAssets.Count; j++)
                    {
                        #region Innactive Handling
                        if (listContainer.allAssets[j] == null) continue;
                        #endregion

                        #region Innactive Handling

                        // The OR walk uses the same filter, so skipped children add nothing to the
                        // running sum.
                        if ((init && (!listContainer.allAssets[j].CurrentActiveState || listContainer.allAssets[j].TemporaryDisable || listContainer.allAssets[j].CurrentTotalWeight == 0)) ||
                            (!init && listContainer.allAssets[j].isInactive)) continue;

                        #endregion

                        current += listContainer.GetSubItemWeight(j,init);

                        if (rand <= current)
                        {
                            toFillSubItem = listContainer.allAssets[j];
                            break;
                        }
                    }

                    #region Push the selected container to recurse

                    if (toFillSubItem != null)
                    {
                        GetAssetToSpawnRecursive(toFillSubItem, toFill, random, temporaryDisableChoosenElement);
                    }
                    #endregion

                    break;
            }
            #endregion
        }
        else
        {
            #region Else, if there is a container of another random list
            if (currentContainer is RandomListContainer)
            {
                RandomListContainer rContainer = currentContainer as RandomListContainer;
                if (rContainer.randomL != null)
                {
                    rContainer.randomL.GetAssetToSpawn(random, toFill);
                }
            }
            #endregion


            #region If there is any other type of object to copy into the result
            else if (currentContainer is ObjectAndWeight)
            {
                // Every ObjectAndWeight subclass needs a public constructor accepting one instance
                // of it, as the copy constructors above provide; otherwise CreateInstance throws.
                // The copy goes into the result, while the tree node stays shared.
                ObjectAndWeight toAdd = Activator.CreateInstance(currentContainer.GetType(), currentContainer) as ObjectAndWeight;
                if (temporaryDisableChoosenElement)
                {
                    // The flag is set on the tree node, not on the copy, so later draws skip that
                    // node until ReinitTemporaryDisable clears it.
                    currentContainer.TemporaryDisable = true;
                }
                toAdd.ComputeCpt();
                toFill.AddUniqueList(toAdd);
            }
            #endregion

            #region ERROR
            else
            {
                // Reached for containers that are neither AND/OR lists, sub-lists nor
                // ObjectAndWeight; nothing is added.
                MagicDebug.DebugLogError("Unknow Type");
            }
            #endregion
        }
        #endregion
    }

    #endregion
}

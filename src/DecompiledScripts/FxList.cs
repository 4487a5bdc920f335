/*
 * Asset listing every FX entry grouped in tabs. OnValidate, also run from Awake, rebuilds a
 * name-to-entry dictionary and the always-loaded list, renaming duplicate names with a "_Copy"
 * suffix so dictionary keys stay unique. The static FxListRef loads the asset from Resources on
 * demand. Rename raises RenameEvent, which CharacterFXManager handles to update the prefab names
 * it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[HelpURL("http://fx-wiki.example/w/page/114830641/FX%20Workflow")]
[CreateAssetMenu(menuName="Magic/FXs/Fx list", order=1000)]
public class FxList : ScriptableObject {
	public FxTab[] AllFx;

	public GlobalFxReferences fxReferences;

	public Dictionary<string, FxGameObject> fxDictionary;

	private List<FxGameObject> alwaysLoadedFx;

	private bool init;

	private const string FX_LIST_NAME = "FxList";

	private static FxList fxList;

	public List<FxGameObject> AlwaysLoadedFx => alwaysLoadedFx;

    public event Action<string, string> RenameEvent;

    public static AssetBundle allFxsAssetBundle { get; set; }

    public static FxList FxListRef {
		get {
			// Each access reloads only when the cached reference is null or destroyed.
			LoadFxList();
			return fxList;
		}
        set { fxList = value; }
	}

	static void LoadFxList() {
		if (!fxList) {
			fxList = Resources.Load(FX_LIST_NAME) as FxList;
		}
	}

	public void Awake() {

		// Builds the lookup when the asset loads, so name lookups work before any editor
		// validation.
		OnValidate();
		init = true;
	}

	public void CleanUp(List<string> dontRemove) {
        foreach (FxTab tab in AllFx) {
        }
	}

	/// <summary>
	/// Returns -1 for a null or empty name or a name missing from the dictionary.
	/// </summary>
	public int GetPrewarmNumber(string fxName) {
		if (string.IsNullOrEmpty(fxName)) {
			return -1;
		}
		if (!fxDictionary.ContainsKey(fxName)) {
			return -1;
		}
		return FxListRef.fxDictionary[fxName].prewarmNumber;
	}

	public void OnValidate() {
		// The dictionary is replaced before the AllFx check, so a missing AllFx leaves it empty
		// while alwaysLoadedFx keeps its previous contents.
		fxDictionary = new Dictionary<string, FxGameObject>();
		if (AllFx == null) {
			return;
		}
		alwaysLoadedFx = new List<FxGameObject>();
		FxTab[] allFx = AllFx;
		foreach (FxTab fxTab in allFx) {
			if (fxTab != null) {
				FxGameObject[] fxTab2 = fxTab.fxTab;
				foreach (FxGameObject fxGameObject in fxTab2) {
					if (fxGameObject != null) {
						// Renaming runs before Add, so a repeated name does not make Add throw.
						// With two entries named "Spark", the first one processed becomes
						// "Spark_Copy" and the second keeps "Spark".
						CheckSameName(fxGameObject);
						fxDictionary.Add(fxGameObject.Name, fxGameObject);
						UpdatePath(fxGameObject);
						if (fxGameObject.alwaysLoaded) {
							alwaysLoadedFx.Add(fxGameObject);
						}
					}
				}
			}
		}
	}

	public void UpdatePath(FxGameObject fx) {
	}

	public bool Rename(string oldName, string newName) {
        if (this.RenameEvent != null) {
            this.RenameEvent(oldName, newName);
        }

		return true;
	}

	private void CheckSameName(FxGameObject fxGameObjectParam) {
        foreach (FxTab tab in AllFx) {
            foreach (FxGameObject fxGameObject in tab.fxTab.Reverse()) {
                if (fxGameObjectParam != fxGameObject && fxGameObjectParam.Name == fxGameObject.Name) {
                    fxGameObjectParam.Name += "_Copy";
                    // Recursing rechecks the new name, so a third duplicate becomes
                    // "Spark_Copy_Copy".
                    CheckSameName(fxGameObjectParam);
                    return;
                }
            }
        }
	}

	/// <summary>
	/// Searches the tabs linearly instead of using fxDictionary, returning the first match or null.
	/// </summary>
	public FxGameObject this [string name] {
		get {
            foreach (FxTab tab in AllFx) {
                FxGameObject fxGameObject = tab.fxTab.FirstOrDefault(obj => obj.Name == name);
                if (fxGameObject != null) {
                    return fxGameObject;
                }
            }
			return null;
		}
	}
}

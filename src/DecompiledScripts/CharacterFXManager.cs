/*
 * Maps each character type to FX prefab names, both per character event and per ground type and
 * ground event, and answers lookups that fall back to "Default" entries when a specific one is
 * empty. One instance is shared through a static reference that can be loaded from Resources.
 * OnEnable subscribes to the FxList rename event and seeds default entries, and OnDisable
 * unsubscribes. When an FX entry is renamed, OnRename rewrites every stored prefab name that
 * matched the old one. FXEmitter reads the shared reference to decide whether a character type is
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[HelpURL("http://fx-wiki.example/w/page/114830641/FX%20Workflow")]
[CreateAssetMenu(menuName="Magic/FXs/CharacterFXManager", order=1000)]
public class CharacterFXManager : ScriptableObject {
	[Serializable]
	public class CharacterDictionary : SerializableDictionary<string, CharacterFXList> {
	}

	public const string defaultCharacterType = "Default";
	public const string defaultGroundType = "Default";

	public List<string> groundTypes;

	public CharacterDictionary characterTypes;

	private const string FX_MANAGER_NAME = "CharacterFXManager";

	/// <summary>
	/// Shared instance, read and replaced through CharacterFXManagerRef.
	/// </summary>
	private static CharacterFXManager characterFXManager;

	public static CharacterFXManager CharacterFXManagerRef {
		get { return characterFXManager; }
		set { characterFXManager = value; }
	}

	/// <summary>
	/// Uses Unity's object truth test, so it also reloads when the cached asset has been destroyed,
	/// not only when the field is null.
	/// </summary>
	static void LoadCharacterFxList() {
		if (!characterFXManager) {
			characterFXManager = Resources.Load(FX_MANAGER_NAME) as CharacterFXManager;
		}
	}

	/// <summary>
	/// Seeding a "Default" ground type and a "Default" character entry gives the indexer fallbacks
	/// a key to land on. The subscription here must be paired with the removal in OnDisable, or
	/// each enable adds another handler.
	/// </summary>
	public void OnEnable() {
		FxList.FxListRef.RenameEvent += this.OnRename;

		if (groundTypes == null) {
			groundTypes = new List<string>();
		}

		if (groundTypes.Count() == 0) {
			groundTypes.Add(defaultGroundType);
		}

		if (characterTypes == null) {
			characterTypes = new CharacterDictionary();
		}

		if (characterTypes.Count() == 0) {
			characterTypes[defaultCharacterType] = new CharacterFXList();
		}
	}

	public void OnValidate() {
		// Keys are copied with ToList because assigning values while enumerating the live key
		// collection would invalidate the enumerator.
		foreach (string key in characterTypes.Keys.ToList()) {
            if (characterTypes[key] == null) {
				characterTypes[key] = new CharacterFXList();
			}
            // Every entry, including ones just created for null values, gets Init called.
            characterTypes[key].Init();
		}
	}

	public void OnDisable() {
		FxList.FxListRef.RenameEvent -= this.OnRename;
	}

	/// <summary>
	/// Compares by exact string equality, so every event whose prefab name equals oldName, at
	/// character level and in each ground type map, now points at newName.
	/// </summary>
	void OnRename(string oldName, string newName) {
        foreach (CharacterFXList characterFx in characterTypes.Values) {
            foreach (string characterEvent in characterFx.eventPrefabNames.Keys.ToList()) {
                if (characterFx.eventPrefabNames[characterEvent] == oldName) {
                    characterFx.eventPrefabNames[characterEvent] = newName;
                }
            }

            foreach(GroundFXList groundFx in characterFx.groundTypes.Values) {
                SerializableStringDictionary dico = groundFx.eventPrefabNames;
                foreach (string groundEvent in dico.Keys.ToList()) {
                    if (dico[groundEvent] == oldName) {
                        dico[groundEvent] = newName;
                    }
                }
            }
        }
	}

	/// <summary>
	/// Falls back to the Default character when the character's own entry is null or empty. For
	/// example, if character "Orc" has no name for event "Hit", Default's "Hit" name is returned.
	/// </summary>
	public string this [string character, string characterEvent] { 
		get {
            string prefabName = characterTypes[character][characterEvent];
            if (string.IsNullOrEmpty(prefabName)) {
                prefabName = characterTypes[defaultCharacterType][characterEvent];
            }
			return prefabName;
		}
	}

	/// <summary>
	/// Tries four lookups in order: character with ground, Default character with ground, character
	/// with Default ground, then Default with Default. For example, if character "Orc" on ground
	/// "Mud" has no "Step" name and neither does Default on "Mud", Orc's Default-ground "Step" is
	/// used before Default's.
	/// </summary>
	public string this [string character, string groundType, string groundEvent] { 
		get {
            string prefabName = characterTypes[character][groundType, groundEvent];

            if (string.IsNullOrEmpty(prefabName)) {
                prefabName = characterTypes[defaultCharacterType][groundType, groundEvent];
            }

            if (string.IsNullOrEmpty(prefabName)) {
                prefabName = characterTypes[character][defaultGroundType, groundEvent];
            }

            if (string.IsNullOrEmpty(prefabName)) {
                prefabName = characterTypes[defaultCharacterType][defaultGroundType, groundEvent];
            }

			return prefabName;
		}
	}

    /// <summary>
    /// Tests only whether the event key exists in the type's map or the Default map; an empty
    /// prefab name still counts.
    /// </summary>
    public bool IsCharacterFX(string fxName, string type) {
        return (characterTypes[type].eventPrefabNames.ContainsKey(fxName)
               || characterTypes[defaultCharacterType].eventPrefabNames.ContainsKey(fxName));
    }

    /// <summary>
    /// Only each type's Default ground entry is checked, not any specific ground type.
    /// </summary>
    public bool IsGroundFX(string fxName, string type)
    {
        return (characterTypes[type].groundTypes[defaultGroundType].eventPrefabNames.ContainsKey(fxName)
               || characterTypes[defaultCharacterType].groundTypes[defaultGroundType].eventPrefabNames.ContainsKey(fxName));
    }

}

/*
 * Singleton asset holding modifier name strings, read by the manager's debug dropdown; both
 * serialization callbacks are empty.
 */
using System.Collections.Generic;
using Magic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Gameplay/Global Data Modifier Settings")]
public class GlobalDataModifierSettings : SingletonScriptableObject<GlobalDataModifierSettings>, ISerializationCallbackReceiver {
    public List<string> modifiersList = new List<string>();

    public void OnBeforeSerialize () {
    }

    public void OnAfterDeserialize () {
    }
}

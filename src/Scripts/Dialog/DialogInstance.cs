/*
 * Runtime, saveable state of one dialog. The DialogData reference is not serialized, so
 * OnBeforeSave stores a savable ID from ScriptableSaveDatabase in save_data, and OnAfterLoad
 * resolves it back.
 */
using Magic.Helpers;
using UnityEngine;

[System.Serializable]
public abstract class DialogInstance : ISaveCallbackReceiver {
    /// <summary>
    /// Null right after deserialization until OnAfterLoad runs.
    /// </summary>
    [System.NonSerialized] private DialogData data;

    [SerializeField] private string save_data;
    [SerializeField] protected bool dialogRead;
    
    
    public DialogData Data => data;
    public bool IsDialogRead => dialogRead;

    public DialogInstance(DialogData data) {
        this.data = data;
    }

    public virtual void OnAfterLoad() {
        data = (DialogData)SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferenceFromSavableID(typeof(DialogData), save_data);
        
    }

    public virtual void OnBeforeSave() {
        save_data = SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDFromScriptable(typeof(DialogData), data);
    }

    public virtual void OnDialogRead() {
        dialogRead = true;
    }
}

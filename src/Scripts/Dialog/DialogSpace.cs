/*
 * SerializedGameDataAndWeight entry for DialogData; EditorDescription shows the dialog's name, or
 * "<None>" when no dialog is set.
 */
using Magic.Helpers;
using UnityEngine;

[System.Serializable]
public class DialogDataAndWeight : SerializedGameDataAndWeight<DialogData> {
    public DialogDataAndWeight() : base() { }
    public DialogDataAndWeight(DialogDataAndWeight  toCopy) : base(toCopy) { }
    public override string EditorDescription => $"Dialog Data => {(item != null ? item.name : "<None>")}";
}

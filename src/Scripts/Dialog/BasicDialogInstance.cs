/// <summary>
/// Runtime dialog state adding only a typed view of BasicDialogData.
/// </summary>
[System.Serializable]
public class BasicDialogInstance : DialogInstance {
    
    public BasicDialogData Data => base.Data as BasicDialogData;

    public BasicDialogInstance(DialogData data) : base(data) {
    }
}

/// <summary>
/// Dialog data whose instances are plain BasicDialogInstance objects.
/// </summary>
public class BasicDialogData : DialogData {
    
    public override DialogInstance CreateInstance() => new BasicDialogInstance(this);
}

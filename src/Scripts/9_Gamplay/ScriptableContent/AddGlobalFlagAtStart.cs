/// <summary>
/// Applies the inherited flag list once, when Start runs, honouring the remove setting.
/// </summary>
public class AddGlobalFlagAtStart : AddGlobalFlag
{
    private void Start()
    {
        AddFlagListToGlobalFlags();
    }
}

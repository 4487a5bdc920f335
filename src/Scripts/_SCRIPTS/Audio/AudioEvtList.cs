// The sound events the interface plays
public class AudioEvtList : SingletonScriptableObject<AudioEvtList>
{
    [FMODUnity.EventRef]
    public string dialog_StopDialogOnLastOne = "";
}

// The dialogs' settings: the suffix of the dialog sound events for each audio language
public class DialogList : SingletonScriptableObject<DialogList>
{
    // By GameOption.AudioLanguage
    public string[] audioSuffixes = { "_en", "_cn" };

    public string GetCurrentAudioSuffix()
    {
        int language = (int)GameOption.audioLanguage;
        return language < audioSuffixes.Length ? audioSuffixes[language] : "";
    }
}

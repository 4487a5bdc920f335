/*
 * Singleton asset listing all character dialog data.
 */
using System.Collections.Generic;
using Magic.Helpers;

public class CharacterDialogDataList : SingletonSerializedScriptableObject<CharacterDialogDataList> {
    public List<CharacterDialogData> all = new List<CharacterDialogData>();
}

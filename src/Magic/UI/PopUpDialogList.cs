/*
 * A settings asset listing pop-up dialogs by category and name, searched in list order. GetDialog
 * returns the first entry matching both. GetDialogs returns every dialog with that name across
 * categories, and GetRandomDialog picks one of those. EffectiveLoadDialogDatas is a coroutine that
 * records dialogs as loaded, one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.UI
{
    // The short dialogs that pop up during play, by category and name
    public class PopUpDialogList : SingletonScriptableObject<PopUpDialogList>
    {
        [Serializable]
        public class PopUpDialogEntry
        {
            public string category;
            public string name;
            public DialogData dialog;
        }

        public List<PopUpDialogEntry> dialogs = new List<PopUpDialogEntry>();

        [NonSerialized]
        public readonly HashSet<DialogData> loadedDialogs = new HashSet<DialogData>();

        public DialogData GetDialog(string category, string dialogName)
        {
            PopUpDialogEntry entry = dialogs.Find(d => d.category == category && d.name == dialogName);
            return entry != null ? entry.dialog : null;
        }

        public List<DialogData> GetDialogs(string dialogName)
        {
            return dialogs.FindAll(d => d.name == dialogName).ConvertAll(d => d.dialog);
        }

        public DialogData GetRandomDialog(string dialogName)
        {
            List<DialogData> found = GetDialogs(dialogName);
            // Random.Range with ints excludes its max, so with 3 matches the index is 0, 1 or 2.
            // No match gives null.
            return found.Count > 0 ? found[UnityEngine.Random.Range(0, found.Count)] : null;
        }

        public IEnumerator EffectiveLoadDialogDatas(DialogData[] toLoad)
        {
            foreach (DialogData dialog in toLoad)
            {
                loadedDialogs.Add(dialog);
                yield return null;
            }
        }
    }
}

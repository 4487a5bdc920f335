/*
 * Picks lines by index from a lines asset, found either directly or through a DialogData.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DialogLineSelector {
    
    [System.Serializable]
    public enum EType {
        DIALOG_DATA,
        LINE_DATA
    }
    
    public EType type;
    
    public DialogData dialog;
    public DialogLinesData dialogLines;

    public List<int> indexList = new List<int>();

    private List<DialogLine> lines;

    /// <summary>
    /// Reuses one cached list and clears it on each call, so a list returned earlier changes on the
    /// next call. When no lines asset is found the result is empty, and an index outside the
    /// asset's list makes the List indexer throw.
    /// </summary>
    public List<DialogLine> GetLines() {
        lines = lines ?? new List<DialogLine>();
        lines.Clear();

        DialogLinesData linesData = type == EType.DIALOG_DATA ? 
            dialog != null ? dialog.dialogLinesData : null
            :
            dialogLines;

        if (linesData) {
            foreach (var index in indexList) {
                lines.Add(linesData.dialogLines[index]);
            }
        }

        return lines;
    }

}

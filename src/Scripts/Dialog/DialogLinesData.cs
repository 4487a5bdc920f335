/*
 * Asset holding an ordered list of dialog lines.
 */
using System.Collections.Generic;

public class DialogLinesData : SerializedGameData {
    
    public List<DialogLine> dialogLines = new List<DialogLine>();
}

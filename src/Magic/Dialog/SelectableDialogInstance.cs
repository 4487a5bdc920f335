/*
 * Tracks whether a selectable dialog may be picked again by counting down a disable counter across
 * runs. Selecting or reading the dialog loads the counter from the matching SelectableDialogData
 * field, and selectability stays on only when that value is 0. OnRunEnd lowers the counter by one
 * per run and re-enables the dialog when it reaches 0. A value of -1 keeps the dialog disabled,
 * because OnRunEnd skips the countdown for it.
 */
using Magic.Helpers;
using UnityEngine;

[System.Serializable]
public class SelectableDialogInstance : DialogInstance {

    [SerializeField]
    protected int nbRunDisable = -1;
    [SerializeField]
    private bool isSelectable;
    

    public SelectableDialogData Data => base.Data as SelectableDialogData;

    public SelectableDialogInstance(DialogData data):base(data) {
        // nbRunDisable stays at -1 here, so a fresh instance is selectable and OnRunEnd leaves it
        // alone.
        isSelectable = true;
    }
    
    public virtual bool CanSelectDialog() {
        return isSelectable;
    }
    
    
    public virtual void OnDialogSelected() {
        if (!isSelectable) {
            MagicDebug.DebugLogError("You can't select a non selectable dialog. Something went wrong.");
            return;
        }

        // Example: with disableForNextRunsAfterSelection = 3, three OnRunEnd calls take the
        // counter 3→2→1→0, and the third call makes the dialog selectable again.
        nbRunDisable = Data.disableForNextRunsAfterSelection;

        isSelectable = nbRunDisable == 0;
    }
    
    public override void OnDialogRead() {
        base.OnDialogRead();
        
        nbRunDisable = Data.disableForNextRunsAfterRead;

        isSelectable = nbRunDisable == 0;
    }

    public virtual void Start() {
        
    }

    public virtual void Stop() {
        
    }
    
    
    public virtual void OnRunEnd() {
        if (!isSelectable && nbRunDisable != -1) {
            nbRunDisable--;

            if (nbRunDisable == 0) {
                isSelectable = true;
            }
        }

    }
}

/*
 * Base asset for a dialog. It links to a shared lines asset and holds its format, replay and input
 * flags, interaction steps, on-read actions and a persistent uniqueID and guid. Subclasses decide
 * which DialogInstance type CreateInstance builds. Copy and FillParticipants read other assets'
 * data into this one or into a caller's set.
 */
using System.Collections.Generic;
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

public abstract class DialogData : SerializedGameData, IDatabaseSaved {
    
    [Space]
    public DialogLinesData dialogLinesData;
    public EDialogFormat dialogFormat;
    
    public bool isReplayable;
    public bool disableJumpInput = true;
    
    public bool useCameraInfluence;
    
    public List<InteractionStep> interactionSteps = new List<InteractionStep>();

    public List<GameAction> onReadGameActions = new List<GameAction>();
    
    public UpdatableGameActionGroup updatablesActions;

    [HideInInspector] [SerializeField] private string guid;
    /// <summary>
    /// -1 is the unset default, and Copy overwrites it with the other dialog's value.
    /// </summary>
    [SerializeField] private int uniqueID = -1;
    
    public int UniqueID => uniqueID;

    public abstract DialogInstance CreateInstance();

    /// <summary>
    /// Only these fields are taken over. dialogFormat, disableJumpInput and useCameraInfluence keep
    /// their current values. The lines asset and the updatable group are shared by reference, while
    /// the two lists go through the CopyToCustom helpers with this object's lists passed by ref.
    /// </summary>
    public virtual void Copy(DialogData otherDialog) {
        dialogLinesData = otherDialog.dialogLinesData;
        isReplayable = otherDialog.isReplayable;
        otherDialog.interactionSteps.CopyToCustomEnumerable(ref interactionSteps);
        otherDialog.onReadGameActions.CopyToCustom(ref onReadGameActions);
        updatablesActions = otherDialog.updatablesActions;
        uniqueID = otherDialog.uniqueID;
        guid = otherDialog.guid;
    }

    /// <summary>
    /// Adds each line's speaker character to the caller's set, so a character who speaks many times
    /// appears once. Lines without character data are skipped, a missing lines asset adds nothing,
    /// and the set must already exist.
    /// </summary>
    public void FillParticipants(ref HashSet<CharacterDialogData> speakers) {
        if (dialogLinesData == null) return;

        foreach (var line in dialogLinesData.dialogLines) {
            if (line.speaker.speakerData != null) {
                speakers.Add(line.speaker.speakerData);
            }
        }
    }

    public string GetGuid() {
        return guid;
    }
    
    
    [System.Serializable]
    public enum EDialogFormat {
        PORTRAIT,
        BUBBLE
    }
    
    /// <summary>
    /// Action that can be triggered when player interact with dialog
    /// </summary>
    [System.Serializable]
    public class InteractionStep {
        [I2Term] public string interactionVerb;
        public List<GameAction> toLaunchOnInteraction = new List<GameAction>();
    }
}

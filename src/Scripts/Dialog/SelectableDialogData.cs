/*
 * Dialog data for dialogs picked at runtime. It adds a priority, a type, spawn settings, run-based
 * disable counts, follow-up dialogs, on-selected actions and flag-based disabling. CreateInstance
 * builds a SelectableDialogInstance, which reads the two disable counts on selection and on read.
 * DisableDialogByFlagList combines DisableFlag checks against the global flag set with OR or AND
 * logic. CompareByPriority can be passed as a Comparison to sort dialogs.
 */
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public class SelectableDialogData : DialogData {

    [Tooltip("Higher it is, more prio is is")]
    public int priority;
    
    public EDialogType dialogType;
    
    public bool shouldOverrideAlertColor;

    [Space]
    public MagicAsset toSpawnOnSlot;

    [Space] 
    public bool hasSpecificPosition;
    public string inGameTargetName;
    
    /// <summary>
    /// SelectableDialogInstance keeps the counter at -1 without counting down, so -1 disables the
    /// dialog for good, and 0 leaves it selectable right away.
    /// </summary>
    [Tooltip("-1 means forever. 0 means not disabled")]
    public int disableForNextRunsAfterSelection = 3;
    [Tooltip("-1 means forever. 0 means not disabled")]
    public int disableForNextRunsAfterRead = -1;

    public Color overrideAlertColor = Color.yellow;

    public bool hasSomethingToSpawn = true;

    [Space] 
    public List<GameAction> onSpawnedActions = new List<GameAction>();

    [Space] 
    public bool stopUpdateOnUnspawned = true;

    [Space]
    public UpdatableGameActionGroup updatableActionsOnSpawned = new UpdatableGameActionGroup();
    
    public RandomListContainer nextDialogs = new RandomListContainer();
    public List<GameAction> onSelectedGameActions = new List<GameAction>();
    public DisableDialogByFlagList disablingDialogByFlag = new DisableDialogByFlagList();
    
    public override DialogInstance CreateInstance() => new SelectableDialogInstance(this);

    /// <summary>
    /// Runs the base copy first. Only when the other asset is also SelectableDialogData are these
    /// fields copied as well; spawn actions, flags, colors and nextDialogs are left as they are.
    /// </summary>
    public override void Copy(DialogData otherDialog) {
        base.Copy(otherDialog);

        if (otherDialog is SelectableDialogData sData) {
            priority = sData.priority;
            dialogType = sData.dialogType;
            disableForNextRunsAfterSelection = sData.disableForNextRunsAfterSelection;
            disableForNextRunsAfterRead = sData.disableForNextRunsAfterRead;
            hasSomethingToSpawn = sData.hasSomethingToSpawn;
            toSpawnOnSlot = sData.toSpawnOnSlot;
            sData.onSelectedGameActions.CopyToCustom(ref onSelectedGameActions);
        }
    }
    
    [System.Serializable]
    public class DisableDialogByFlagList {
        public EBehavior flagDisablingBehaviour;
        public List<DisableFlag> flagDisablingSpot = new List<DisableFlag>();

        public enum EBehavior {
            OR,
            AND
        }

        /// <summary>
        /// An empty list always yields false, even in AND mode. Example: with OR and entries [A
        /// PRESENT, B NOT_PRESENT] and only A set, the first entry already returns true; with AND,
        /// B fails and the result is false.
        /// </summary>
        public bool HasDisablingFlagValid() {
            if (flagDisablingSpot.Count == 0) return false;

            if (flagDisablingBehaviour == EBehavior.AND) {
                foreach (var flagToDisable in flagDisablingSpot) {
                    if(!flagToDisable.IsValid()) return false;
                }

                return true;
            }
            else {
                foreach (var flagToDisable in flagDisablingSpot) {
                    if(flagToDisable.IsValid()) return true;
                }

                return false;
            }
        }

        [System.Serializable]
        public class DisableFlag {
            public EFlagBehavior behaviour;
            public Flag flag;

            public enum EFlagBehavior {
                PRESENT,
                NOT_PRESENT
            }

            /// <summary>
            /// Reads the managersFlags of the GlobalFlagsHandler singleton on each call. The result
            /// is the flag's presence or its negation, depending on behaviour.
            /// </summary>
            public bool IsValid() {
                var flagPresent = SingletonMagic<GlobalFlagsHandler>.singleton.managersFlags.Contains(flag);
                switch (behaviour) {
                    case EFlagBehavior.PRESENT:
                        return flagPresent;
                    case EFlagBehavior.NOT_PRESENT:
                        return !flagPresent;
                }

                return false;
            }
        }
    }

    public enum EDialogType {
        MAIN,
        RANDOM
    }

    /// <summary>
    /// Used as a Comparison, this sorts in ascending priority. Example: priorities 5 and 2 give 3,
    /// so the priority-5 dialog sorts after the priority-2 one.
    /// </summary>
    public static int CompareByPriority(SelectableDialogData dialog1, SelectableDialogData dialog2) {
        return dialog1.priority - dialog2.priority;
    }
}

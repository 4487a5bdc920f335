/*
 * Singleton asset listing word actions. Each entry pairs a matching type (any word, or one
 * character that defaults to '.') and a case filter with GameActions to launch. No matching logic
 * lives here.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class WordDialogActionsDataList : SingletonScriptableObject<WordDialogActionsDataList> {
    public List<WordAction> wordActions = new List<WordAction>();

    [System.Serializable]
    public class WordAction {
        public EMatchingType matchingType;
        public EWordCaseType matchingCase;
        public char matchingChar = '.';
        public List<GameAction> actionsToLaunch = new List<GameAction>();

        public enum EMatchingType {
            ANY_WORD,
            CHAR
        }

        public enum EWordCaseType {
            ANY_CASE,
            LOWER,
            UPPER
        }
    }
}

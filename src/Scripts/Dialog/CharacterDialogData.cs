/*
 * Holds per-character dialog settings: a localized name and per-mood presentation parameters. The
 * parameters cover portraits, scale, offset, in and out animation flags and action lists.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class CharacterDialogData : GameData {
    [I2Term]
    public string characterName;

    [Space]
    public List<MoodParams> moodParams = new List<MoodParams>();

    
    /// <summary>
    /// Scans the list in order and returns the first non-null entry for the mood. A later duplicate
    /// is never reached, and a mood with no entry gives null.
    /// </summary>
    public MoodParams GetMoodParams(DialogLine.EMood mood) {
        foreach (MoodParams param in moodParams) {
            if (param != null && param.mood == mood) return param;
        }

        return null;
    }
    
    [System.Serializable]
    public class MoodParams {
        public DialogLine.EMood mood;
        
        [Space] 
        public bool hasInAnimation;
        public bool hasOutAnimation;
        public List<AssetReferenceSprite> portraits = new List<AssetReferenceSprite>();
        public float portraitScale = 1;
        public Vector2 portraitOffset = Vector2.zero;
        public List<GameAction> beginAnimationActions = new List<GameAction>();
        public List<GameAction> endAnimationActions = new List<GameAction>();
    }
}

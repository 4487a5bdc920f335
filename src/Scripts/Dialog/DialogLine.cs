/*
 * One spoken dialog line with a mood, a speaker, a localized term and actions. GetMoodParams joins
 * the speaker's character data with the line's mood. It gives null when the speaker has no
 * character data or the character has no entry for that mood.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = System.Object;

[System.Serializable]
public class DialogLine {
    public EMood mood;
    [DialogSpeaker] public DialogSpeaker speaker = new DialogSpeaker();
    [I2Term] public string line;
    public List<GameAction> actionsToLaunch = new List<GameAction>();
    public UpdatableGameActionGroup updatableActions;

    public CharacterDialogData.MoodParams GetMoodParams() {
        if (speaker.speakerData == null) return null;

        return speaker.speakerData.GetMoodParams(mood);
    }

    public enum EMood {
        Normal,
        Panic,
        Angry,
        Special,
        Thinking
    }
}

[System.Serializable]
public class DialogSpeaker {
    public CharacterDialogData speakerData;
    public AssetReferenceSprite speakerPortrait;
    
    
}


/// <summary>
/// Marker attribute with no members, applied to DialogLine.speaker.
/// </summary>
public class DialogSpeakerAttribute : Attribute {
    
}

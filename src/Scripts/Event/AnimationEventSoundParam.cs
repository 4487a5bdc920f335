/*
 * Game data carrying one event GUID string, tagged with EventRefGuid.
 */
using System;

[Serializable]
public class AnimationEventSoundParam : GameData{
    [EventRefGuid] 
    public string evtGuid;
}

using System;

// The playable characters, one bit each (2 to the power of the player's uniquePlayerPrefabID)
[Flags]
public enum PlayerPrefabType
{
    DragonGirl = 1
}

using UnityEngine;

// The art settings' view of the scene: which camera renders the game
public static class ArtSettingManager
{
    public static GameObject MainCamera { get; set; }
}

using UnityEngine;

// The game's gameplay settings, loaded from Resources as "GameplayHandler"
public class MagicGameplayHandler : GameplayHandler
{
    public override float GetElapsedTime()
    {
        return Time.time;
    }
}

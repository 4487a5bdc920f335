/*
 * Per-flag death settings for a destroyable chest: the actions to run and the animation state
 * name.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class DestroyableChestDeathData : GameData
{
    public GameAction[] toDoOnDeath;
    public string animToPlay = "Death";
}

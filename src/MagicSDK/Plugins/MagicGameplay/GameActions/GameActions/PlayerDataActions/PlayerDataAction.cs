/*
 * Base for serializable data actions applied to one controller.
 */
using UnityEngine;

[System.Serializable]
public abstract class PlayerDataAction : GameData
{
    public abstract void Apply(MagicCustomController controller);
}

using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Data to handle Status to add.
/// </summary>
public class StatuEffectToAddData : GameData
{
    /// <summary>
    /// Serialized list of status data to add. The class holds no logic of its own.
    /// </summary>
    public GenericStatusData[] Effect;
}

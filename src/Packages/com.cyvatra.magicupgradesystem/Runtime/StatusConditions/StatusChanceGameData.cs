using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

/// <summary>
/// GameData to be able to save a status chance.
/// </summary>
public class StatusChanceGameData : SerializedGameData
{
    /// <summary>
    /// Typed as the abstract base, so any StatusChance subclass can be assigned.
    /// </summary>
    public StatusChance chance;
}

using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using System.Collections.Generic;

/// <summary>
/// Received by AttackItemDefinition and sent to AttackSO/FlagAttack
/// </summary>
public class ProjectileFXData : AttackSubBehaviorData
{
    /// <summary>
    /// The list of FX to spawn.
    /// </summary>
    public List<MagicAsset> toSpawn;

    /// <summary>
    /// Gets the unique ID and the needed behavior for this behavior data.
    /// </summary>
    public override int uniqueID => 11;

    /// <summary>
    /// Gets the needed behavior type.
    /// </summary>
    public override Type neededBehavior => typeof(ProjectileFXBehavior);
}

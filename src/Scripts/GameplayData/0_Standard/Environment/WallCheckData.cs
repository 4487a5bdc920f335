using UnityEngine;
using TooltipAttribute = UnityEngine.TooltipAttribute;

/// <summary>
/// Modify how the wallcheck will detect a wall
/// </summary>
public class WallCheckData : GameData
{
    /// <summary>
    /// Degrees between the hit normal and vertical. With 60, a 45° slope is ground and a 70° one is
    /// a wall.
    /// </summary>
    public float wallAngle = 60f;
}

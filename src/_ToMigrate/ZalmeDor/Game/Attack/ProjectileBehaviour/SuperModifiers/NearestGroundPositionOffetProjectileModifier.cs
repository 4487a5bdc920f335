using UnityEngine;

/// <summary>
/// Modifier to a projectile to spawn it on the nearest ground
/// </summary>
public class NearestGroundPositionOffetProjectileModifier : ProjectileSpawnModifier
{
    /// <summary>
    /// Represents the ground direction.
    /// </summary>
    public enum EGroundDirection
    {
        Above,
        Under
    }

    /// <summary>
    /// Set the target if there's no ground found.
    /// </summary>
    public bool setMaxIfNoGroundFound;

    /// <summary>
    /// Represents the selected direction to move according the ground in ModifyTrajectory.
    /// </summary>
    public EGroundDirection direction = EGroundDirection.Under;

    /// <summary>
    /// Represents the max distance the pattern detector will check above or under the target position.
    /// </summary>
    public float checkMaxDistance = 150f;

    /// <summary>
    /// Represents the static offset to add to the resulting position.
    /// </summary>
    public Vector2 offset = Vector2.zero;

    public override void AfterInitProj(MagicCustomController projController)
    {

    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {
        // Only the y coordinate is ever replaced. x stays the original spawn x.
        Vector2 position = spawnPos;

        PatternDetector pattern;
        if (spawner.TryGetSpecificBehavior(out pattern))
        {
            // The spawn position is converted to room cell coordinates before the ground search.
            Vector2Int coords = pattern.room.myRoom.WorldToCell(new Vector2(spawnPos.x, spawnPos.y));
            pattern.room.myRoom.GetGroundTileAtCoords(coords.x, coords.y);
            Vector2 groundPos;

            switch (direction)
            {
                case EGroundDirection.Above:

                    groundPos = pattern.GetGroundCoordVectorAbove(coords, checkMaxDistance, setMaxIfNoGroundFound);
                    // Vector2.zero counts as no ground found, so the spawn height is kept.
                    if (groundPos != Vector2.zero)
                    {
                        position.y = groundPos.y;
                    }

                    break;

                case EGroundDirection.Under:

                    groundPos = pattern.GetGroundCoordVectorUnder(coords, checkMaxDistance, setMaxIfNoGroundFound);
                    if (groundPos != Vector2.zero)
                    {
                        position.y = groundPos.y;
                    }

                    break;
            }
        }

        // The offset is always added, even when the spawner has no PatternDetector and no ground
        // was searched.
        spawnPos = position + offset;
    }
}

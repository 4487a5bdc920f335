/*
 * Tuning values for ProjectedShadow; minMaxAlphaValue.x is the far alpha and .y the near alpha.
 */
using UnityEngine;

public class ProjectedShadowData : GameData
{
    public float MaxDistance;
    public float minimumDistance;
    public Vector3 minimumScaleDown;
    public Vector2 minMaxAlphaValue = Vector2.up;
    public float cellOffsetCorrection = 1f;
    public float cliffOffset = 1f;
    public float maxDistanceToCheckUnderForGround = 100f;
}

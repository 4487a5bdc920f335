/*
 * Tuning values IkManager reads through allData.CurrentData for foot placement, stepping and
 * visual height.
 */
using UnityEngine;

public class IkManagerData : GameData
{
    public Vector2 desiredOffset;
    public AnimationCurve legTargetCurveY;
    public float lerpTime = 0.1f;
    public float maxRaycastDistance = 1;
    public float visualHeight = 1;
    public float minDistanceBetweenLegs = 0.1f;
}

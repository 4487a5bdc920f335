/*
 * Holds one shared asset of camera tuning, reached through SingletonScriptableObject's Instance;
 * CameraSwitching reads normalCameraFoV from it when trigger offsets are reset. The rest are
 * defaults for field of view, camera depth, zoom interpolation timing and camera frame speeds,
 * zoom and fade.
 */
using UnityEngine;

// Tuning shared by the player camera, its frames and its triggers
public class CameraGlobalParameters : SingletonScriptableObject<CameraGlobalParameters>
{
    public float normalCameraFoV = 60f;
    public float normalZValue = -20f;
    public float maxZCamera = -40f;
    public float zOffsetWhenPlayersFarFromEachOther = 5f;
    public float normalTimeBeforeDeathPlayerOffCam = 3f;

    public AnimationCurve influenceCamOutCurveInfluence = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float cameraInterpolateZoomRatioPerDist = 0.1f;
    public float maxCameraInterpolateTime = 3f;

    public bool allowCameraFrameZoom = true;
    public float cameraFrameSpeed = 10f;
    public float cameraFrameSpeedWhenInside = 5f;
    public float cameraFrameZoomSpeed = 2f;
    public float cameraFrameFadeOutTime = 0.5f;
    public float cameraFrameStartSmoothingRatio = 0.5f;
    public bool cameraFrameSpeedTooLargeRatio = true;
    public float cameraFrameTooLargeRatioSpeedMultiplier = 2f;
}

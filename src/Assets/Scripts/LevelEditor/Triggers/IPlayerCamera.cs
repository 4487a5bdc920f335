/*
 * Declares what the rest of the game may ask of the camera that follows the players: its camera
 * components, per-direction movement blocks, zoom and field-of-view settings, multiplayer zoom
 * overrides set by triggers, and viewport corners. Its methods read and set the camera's position
 * and its zoom layers' positions, find the players' center point, and add movement or change the
 * movement multipliers over a duration. They also set the camera target and manage a set of
 * influence targets. The example reads GetPosition to log the camera's x.
 */
using UnityEngine;

// The camera that follows the players, as the triggers, frames and cinematics drive it
public interface IPlayerCamera
{
    Camera CameraComp { get; }
    Camera CameraCompPlayground { get; }
    Camera UiCam { get; }

    bool BlockedLeft { get; set; }
    bool BlockedRight { get; set; }
    bool BlockedUp { get; set; }
    bool BlockedDown { get; set; }
    bool CanDezoom { get; set; }
    bool FilmMode { get; set; }
    bool GetCamTargetInUpdate { get; set; }
    bool CanTakeInterpolateTriggerDuringCine { get; }
    bool EnabledMovementBehavior { get; set; }
    float DesiredFieldOfView { get; set; }
    float influenceCooldown { get; set; }

    float MultiPlayerZOffsetOverrideFromTrigger { get; set; }
    float MultiPlayerZMinimumOffsetOverrideFromTrigger { get; set; }
    float MultiPlayerDezoomSpeedOverrideFromTrigger { get; set; }
    float MultiPlayerZoomSpeedOverrideFromTrigger { get; set; }

    Vector2 ViewportBottomLeft { get; set; }
    Vector2 ViewportBottomRight { get; set; }
    Vector2 ViewportUpLeft { get; set; }
    Vector2 ViewportUpRight { get; set; }
    Vector2 ViewportSize { get; set; }

    Vector3 GetPosition();
    void SetPosition(Vector3 newPosition);
    Vector3 GetCameraCompPosition();
    Vector3 GetCameraZoomHandlerLocalPosition();
    void SetCameraFrameZoomLocalPosition(Vector3 newPosition);
    float GetZNextMove(float current, float target, float strength, float ratio);
    Vector3 FindCurrentPlayersCenterPoint(bool usePlayerPath = true, bool nobodyOnCamMeanTakeCameraPos = false);

    void AddCameraMovement(Vector2 mov);
    void SetAllMovementMultiplier(float t);
    float GetAllMovementMultiplier(AllMov allmove);
    void ChangeAllMovementMultiplier(float firstVal, float neededVal, float duration, AllMov type = AllMov.both, bool highPrio = false);
    void StopMovementBehaviorCoroutine();
    void ForceRecenterOffset();

    void SetCamTarget(Vector3 newTarget);
    void AddInfluence(InfluenceTarget target);
    void RemoveInfluence(InfluenceTarget target);
    int InfluencesCount();
    void RefreshFlags();
}

using UnityEngine;

// Moves the game camera to a cinematic camera and back, and applies the offsets asked by camera triggers
public interface ICameraSwitching
{
    bool Enabled { get; set; }

    void SwitchFromGameToCine(Camera target, float timeIn, float timeOut, AnimationCurve curveIn = null, AnimationCurve curveOut = null, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null);
    void SwitchFromGameToCineCut(Camera target, float timeIn, float timeOut, AnimationCurve curveIn = null, AnimationCurve curveOut = null, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null);
    void SwitchFromCineToGame();
    void SwitchFromCineToGameCut();

    void SwitchToNewPositionRotationFieldOfViewFromTrigger(Vector3 positionOffset, Vector3 rotationOffset, float fieldOfView, float time, bool fullEffect);
    void ResetChangesFromTrigger(float time);
}

/*
 * Moves one game camera between its gameplay pose and a cinematic camera's pose with coroutines,
 * and separately blends local offsets that triggers ask for. Entering a cinematic saves the
 * gameplay position, rotation and field of view only when not already in one, so chained
 * cinematics still return to the first pose. Leaving a cinematic blends back with the out time and
 * curve stored on entry. Cinematic blends work in world space on unscaled time; trigger blends
 * work in local space on scaled time with smoothstep easing. Each kind keeps its own coroutine, so
 * a new blend replaces only the running blend of its kind.
 */
using System.Collections;
using UnityEngine;

// Blends the game camera to a cinematic camera's pose and back; trigger offsets move it locally
public class CameraSwitching : MonoBehaviour, ICameraSwitching
{
    public Camera gameCamera;

    public bool Enabled { get => enabled; set => enabled = value; }
    public bool InCine { get; private set; }

    private Vector3 gamePosition;
    private Quaternion gameRotation;
    private float gameFieldOfView;
    private float timeOut;
    private AnimationCurve curveOut;
    private Coroutine cineBlend;
    private Coroutine triggerBlend;

    public void SwitchFromGameToCine(Camera target, float timeIn, float timeOut, AnimationCurve curveIn = null, AnimationCurve curveOut = null, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        if (!InCine)
        {
            gamePosition = gameCamera.transform.position;
            gameRotation = gameCamera.transform.rotation;
            gameFieldOfView = gameCamera.fieldOfView;
        }
        InCine = true;
        // Stored for the later SwitchFromCineToGame; the latest cinematic's values win.
        this.timeOut = timeOut;
        this.curveOut = curveOut;
        StartCineBlend(target.transform.position, target.transform.rotation, target.fieldOfView, timeIn, curveIn);
    }

    public void SwitchFromGameToCineCut(Camera target, float timeIn, float timeOut, AnimationCurve curveIn = null, AnimationCurve curveOut = null, CinematicManager.EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        // With a time of zero the Blend loop never runs and the pose is set at once; the timeIn
        // and curveIn given here are not used.
        SwitchFromGameToCine(target, 0f, timeOut, null, curveOut, endOfCineAdditionalParameters);
    }

    public void SwitchFromCineToGame()
    {
        if (InCine)
        {
            InCine = false;
            StartCineBlend(gamePosition, gameRotation, gameFieldOfView, timeOut, curveOut);
        }
    }

    public void SwitchFromCineToGameCut()
    {
        // Overwrites the stored out time, so the blend back takes zero time and snaps.
        timeOut = 0f;
        SwitchFromCineToGame();
    }

    public void StopCineCoroutines(bool goBackToOldValues)
    {
        if (cineBlend != null)
        {
            StopCoroutine(cineBlend);
            cineBlend = null;
        }
        // Restores the saved pose only when a cinematic was active; InCine is cleared either way.
        if (goBackToOldValues && InCine)
        {
            gameCamera.transform.SetPositionAndRotation(gamePosition, gameRotation);
            gameCamera.fieldOfView = gameFieldOfView;
        }
        InCine = false;
    }

    public void SwitchToNewPositionRotationFieldOfViewFromTrigger(Vector3 positionOffset, Vector3 rotationOffset, float fieldOfView, float time, bool fullEffect)
    {
        if (triggerBlend != null)
        {
            // Stops the previous trigger blend so that two blends do not drive the local pose at
            // once.
            StopCoroutine(triggerBlend);
        }
        triggerBlend = StartCoroutine(BlendLocal(positionOffset, Quaternion.Euler(rotationOffset), fieldOfView, time));
    }

    public void ResetChangesFromTrigger(float time)
    {
        // Zero offsets and the global normal field of view return the camera to its base local
        // pose.
        SwitchToNewPositionRotationFieldOfViewFromTrigger(Vector3.zero, Vector3.zero, SingletonScriptableObject<CameraGlobalParameters>.Instance.normalCameraFoV, time, true);
    }

    private void StartCineBlend(Vector3 position, Quaternion rotation, float fieldOfView, float time, AnimationCurve curve)
    {
        if (cineBlend != null)
        {
            StopCoroutine(cineBlend);
        }
        cineBlend = StartCoroutine(Blend(position, rotation, fieldOfView, time, curve));
    }

    private IEnumerator Blend(Vector3 position, Quaternion rotation, float fieldOfView, float time, AnimationCurve curve)
    {
        Transform cam = gameCamera.transform;
        Vector3 fromPosition = cam.position;
        Quaternion fromRotation = cam.rotation;
        float fromFieldOfView = gameCamera.fieldOfView;
        // Unscaled time keeps cinematic blends moving even when the game's time scale is changed.
        for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
        {
            // The curve maps the time fraction to a blend ratio, and without a curve the blend is
            // linear: with time 2 and t = 0.5 the linear ratio is 0.25.
            float ratio = curve != null ? curve.Evaluate(t / time) : t / time;
            cam.SetPositionAndRotation(Vector3.Lerp(fromPosition, position, ratio), Quaternion.Slerp(fromRotation, rotation, ratio));
            gameCamera.fieldOfView = Mathf.Lerp(fromFieldOfView, fieldOfView, ratio);
            yield return null;
        }
        // The last loop ratio is below 1, so the exact target is set after the loop.
        cam.SetPositionAndRotation(position, rotation);
        gameCamera.fieldOfView = fieldOfView;
        cineBlend = null;
    }

    private IEnumerator BlendLocal(Vector3 localPosition, Quaternion localRotation, float fieldOfView, float time)
    {
        Transform cam = gameCamera.transform;
        Vector3 fromPosition = cam.localPosition;
        Quaternion fromRotation = cam.localRotation;
        float fromFieldOfView = gameCamera.fieldOfView;
        // Scaled time: a time scale of 0 holds a trigger blend where it is.
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            // SmoothStep eases both ends: a fraction of 0.25 gives 0.15625 and 0.5 gives 0.5.
            float ratio = Mathf.SmoothStep(0f, 1f, t / time);
            cam.localPosition = Vector3.Lerp(fromPosition, localPosition, ratio);
            cam.localRotation = Quaternion.Slerp(fromRotation, localRotation, ratio);
            gameCamera.fieldOfView = Mathf.Lerp(fromFieldOfView, fieldOfView, ratio);
            yield return null;
        }
        cam.localPosition = localPosition;
        cam.localRotation = localRotation;
        gameCamera.fieldOfView = fieldOfView;
        triggerBlend = null;
    }
}

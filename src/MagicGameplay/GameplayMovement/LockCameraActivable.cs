/*
 * Takes over the main camera while active, moving it to a target or a chain of targets in one of
 * two ways: timed smooth-step interpolation of position and optionally FOV, or movement forces
 * pushed every fixed step until the camera is close enough. Activate records the old FOV, z and
 * position, then disables the camera's own movement behaviour and, unless mixWithCameraInterpolate
 * is set, camera switching. Deactivate either travels back to the recorded position or hands
 * control back while easing FOV in over timeToUnLock. All motion runs in coroutines, and every
 * public entry point stops the running ones first, so a new call replaces the transition in
 * progress. Awake caches the camera references that every other method dereferences.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Rewired;

using MagicLib;
using Magic.GameManagement;

[AddComponentMenu("Activable/LockCameraActivable")]
public class LockCameraActivable : MonoBehaviour, ILockCamera
{
    [Header("General")]
    public bool changeFov = false;
    public float targetFOV = 60f;
    public float timeToLock = 2f;
    public float speed = 50f;
    public float timeToUnLock = 2f;
    public Transform target;
    public bool mixWithCameraInterpolate;

    /// <summary>
    /// Divides the duration of timed moves and scales each entry's speed in physic multi-target
    /// moves; Deactivate resets it to 1.
    /// </summary>
    private float speedMultiplier = 1f;
    public float SpeedMultiplier { get { return speedMultiplier; } set { speedMultiplier = value; } }

    public Transform Target { get { return target; } set { target = value; } }

    [Header("Physic")]
    [Tooltip(" Warning : no Fov changes in physic mvmt")]
    public bool physicMvmt = false;
    public bool constantMvmt = false;

    [Header("MultiTargets")]
    public bool useMultiTargets = false;
    public LockCameraTarget[] allTargets;

    [Header("Unlock Camera")]
    public bool doNothingOnDesactivate;
    public bool unlockWhenTransitionFinished = false;
    public bool goBackToFirstPlaceAfterFinished = false;
    public bool setUpOldSettingsOnce = false;

    #region private var
    private IPlayerCamera playerCamera = null;
    /// <summary>
    /// Stays 0 until the first Activate, which is how Deactivate knows there is nothing to return
    /// to.
    /// </summary>
    private float oldFOV = 0f;
    private float oldZ = 0f;
    private bool cameraColWasDisabled;
    private ICameraSwitching camSwitch;
    /// <summary>
    /// The return point used by ToOldValues.
    /// </summary>
    private Vector3 oldPos = Vector3.zero;
    #endregion

    /// <summary>
    /// Index of the current entry in allTargets; every Activate restarts the chain from 0.
    /// </summary>
    private int currentIndexMultiTarget = 0;
    /// <summary>
    /// Set by the first Activate and cleared in OnDisable, so with setUpOldSettingsOnce the old FOV
    /// and z are captured only once per enable.
    /// </summary>
    private bool isInit = false;
    
    #region unity_default_methods 

    public void Awake()
    {
        playerCamera = MainCamera.Cam;

        camSwitch = MainCamera.camSwitching;
    }

    /// <summary>
    /// Clearing isInit makes the next Activate after re-enabling capture the old settings again.
    /// </summary>
    public void OnDisable()
    {
        isInit = false;
    }
    #endregion

    public void Activate()
    {
        if (!isInit || !setUpOldSettingsOnce)
        {
            oldFOV = playerCamera.DesiredFieldOfView;
            oldZ = playerCamera.GetPosition().z;
        }

        currentIndexMultiTarget = 0;

        StopAllCoroutines();

        // target must be assigned even with useMultiTargets, because its position is read here
        // before the coroutine replaces it with the first entry's target.
        if (physicMvmt)
            StartCoroutine(MoveCameraToTargetPhysic(target.position));
        else
            StartCoroutine(MoveCameraToTarget(target.position));

        //desactive camera mvmt behavior
        playerCamera.EnabledMovementBehavior = false;

        //desactive camera switch
        if (!mixWithCameraInterpolate)
            camSwitch.Enabled = false;
        
        oldPos = playerCamera.GetPosition();

        isInit = true;
    }

    public void Deactivate()
    {
        StopAllCoroutines();

        if (!doNothingOnDesactivate)
        {
            if (goBackToFirstPlaceAfterFinished)
            {
                // Before any Activate, oldFOV is 0, so nothing is restored.
                if (oldFOV > 0)
                    StartCoroutine(ToOldValues());
            }
            else
            {
                StartCoroutine(TimedDesactivate(timeToUnLock));
            }
        }

        SpeedMultiplier = 1f;
    }

    IEnumerator MoveCameraToTargetPhysic(Vector3 end)
    {
        float effectiveSpeed = speed;

        if (useMultiTargets)
        {
            if(allTargets != null && allTargets.Length > currentIndexMultiTarget && allTargets[currentIndexMultiTarget] != null)
            {
                end = allTargets[currentIndexMultiTarget].target.position;
                effectiveSpeed = allTargets[currentIndexMultiTarget].speed * SpeedMultiplier;
            }
            else
            {
                // Array is enpty or does not have enough entries
                yield break;
            }
        }

        // Converting to Vector2 drops z, so only the x/y distance is considered.
        Vector2 startToEnd = end - playerCamera.GetPosition();

        // Stops once within 1 unit on x/y.
        while (startToEnd.sqrMagnitude > 1f)
        {
            startToEnd = end - playerCamera.GetPosition();

            if (!mixWithCameraInterpolate)
                //lock camera offset back to zero
                playerCamera.CameraComp.transform.localPosition =
                Vector3.Lerp(playerCamera.CameraComp.transform.localPosition, Vector3.zero, effectiveSpeed);
            
            Vector2 movement = Vector2.zero;

            if (constantMvmt)
            {
                movement = startToEnd.normalized * effectiveSpeed;
            }
            else
            {
                // The push is proportional to distance but never weaker than 10 units' worth: with
                // speed 50, a target 4 away gives 500 and one 20 away gives 1000.
                if (startToEnd.magnitude < 10f)
                    movement = startToEnd.normalized * 10f * effectiveSpeed;
                else
                    movement = startToEnd * effectiveSpeed;
            }

            playerCamera.AddCameraMovement(movement);

            yield return new WaitForFixedUpdate();
        }

        // After reaching an entry, waits its timeToStayIn in scaled time, then starts a fresh
        // coroutine for the next one. The end argument is overwritten by that entry's target. Only
        // the last entry falls through to the unlock check.
        if (useMultiTargets && currentIndexMultiTarget < allTargets.Length - 1)
        {
            yield return new WaitForSeconds(allTargets[currentIndexMultiTarget].timeToStayIn);
            currentIndexMultiTarget++;
            StartCoroutine(MoveCameraToTargetPhysic(end));
            yield break;
        }

        if (unlockWhenTransitionFinished)
            Deactivate();
    }

    IEnumerator MoveCameraToTarget(Vector3 end)
    {
        float effectivetimeToLock = timeToLock;

        if (useMultiTargets)
        {
            if (allTargets != null && allTargets.Length > currentIndexMultiTarget && allTargets[currentIndexMultiTarget] != null)
            {
                end = allTargets[currentIndexMultiTarget].target.position;
                // In timed mode an entry's speed is used as a duration in seconds, not as a rate.
                effectivetimeToLock = allTargets[currentIndexMultiTarget].speed;
            }
            else
            {
                // Array is enpty or does not have enough entries
                yield break;
            }
        }

        Vector3 start = playerCamera.GetPosition();
        Vector3 startLocalCam = playerCamera.CameraComp.transform.localPosition;
        float fromFOV = playerCamera.DesiredFieldOfView;

        float startTime = Time.unscaledTime;
        float t = 0;
        while (t <= 1.0f)
        {
            // Uses unscaled time, so time scale has no effect. For example, timeToLock 2 with
            // SpeedMultiplier 2 gives 1 second, and after 0.5 s t is 0.5.
            t = (Time.unscaledTime - startTime) / (effectivetimeToLock / SpeedMultiplier);

            if (!mixWithCameraInterpolate)
                //lock camera offset back to zero
                playerCamera.CameraComp.transform.localPosition =
                    Magic.Helpers.MagicAnimation.SmoothStep(startLocalCam, Vector3.zero, t);

            playerCamera.SetPosition(Magic.Helpers.MagicAnimation.SmoothStep(start, end, t));

            if (changeFov)
                playerCamera.DesiredFieldOfView = Mathf.SmoothStep(fromFOV, targetFOV, t);

            yield return null;
        }

        if (useMultiTargets && currentIndexMultiTarget < allTargets.Length - 1)
        {
            yield return new WaitForSeconds(allTargets[currentIndexMultiTarget].timeToStayIn);
            currentIndexMultiTarget++;
            StartCoroutine(MoveCameraToTarget(end));
            yield break;
        }

        if (unlockWhenTransitionFinished)
            Deactivate();
    }

    /// <summary>
    /// Gives control back at once, then eases the FOV back toward oldFOV. It ramps the camera's
    /// movement multiplier from 0 to 1 so the camera's own motion fades in.
    /// </summary>
    private IEnumerator TimedDesactivate(float timeToUnLock)
    {
        playerCamera.EnabledMovementBehavior = true;

        if (!mixWithCameraInterpolate)
            camSwitch.Enabled = true;

        float newFOV = playerCamera.DesiredFieldOfView;

        float startTime = Time.unscaledTime;
        float t = 0;
        while (t <= 1.0f)
        {
            t = (Time.unscaledTime - startTime) / timeToUnLock;

            if (changeFov)
                playerCamera.DesiredFieldOfView = Mathf.Lerp(newFOV, oldFOV, t);

            Vector3 zPos = playerCamera.GetPosition();
            zPos.z = Mathf.Lerp(zPos.z, oldZ, t);

            if (goBackToFirstPlaceAfterFinished)
                playerCamera.SetPosition(zPos);

            playerCamera.SetAllMovementMultiplier(t);

            yield return null;
        }
    }

    /// <summary>
    /// Returns to oldPos. Without physic movement, this is a linear move over timeToLock. With it,
    /// forces are pushed until the camera is within 0.1 units. Behaviours are re-enabled only after
    /// arrival.
    /// </summary>
    private IEnumerator ToOldValues()
    {
        if (!physicMvmt)//if not physic mvmt : go back normaly
        {
            Vector3 start = playerCamera.GetPosition();
            float newFOV = playerCamera.DesiredFieldOfView;

            float startTime = Time.unscaledTime;
            float t = 0;

            while (t <= 1.0f)
            {
                t = (Time.unscaledTime - startTime) / timeToLock;

                if (changeFov)
                    playerCamera.DesiredFieldOfView = Mathf.Lerp(newFOV, oldFOV, t);

                playerCamera.SetPosition(Vector3.Lerp(start, oldPos, t));

                yield return null;
            }

        }
        else//go back with physic calculs
        {
            Vector2 startToEnd = oldPos - playerCamera.GetPosition();

            // A squared threshold of 0.01 means 0.1 units, which is tighter than the 1-unit stop
            // of the outbound physic move.
            while (startToEnd.sqrMagnitude > .01f)
            {
                startToEnd = oldPos - playerCamera.GetPosition();

                if (!mixWithCameraInterpolate)
                    //lock camera offset back to zero
                    playerCamera.CameraComp.transform.localPosition =
                    Vector3.Lerp(playerCamera.CameraComp.transform.localPosition, Vector3.zero, speed * Time.unscaledDeltaTime);

                Vector2 movement = Vector2.zero;

                if (constantMvmt)
                {
                    movement = startToEnd.normalized * speed;
                }
                else
                {
                    // Below 1 unit the push has a fixed strength, for example 50 at speed 50.
                    // Beyond that it grows with distance.
                    if (startToEnd.magnitude < 1f)
                        movement = startToEnd.normalized * speed;
                    else
                        movement = startToEnd * speed;
                }

                playerCamera.AddCameraMovement(movement);

                yield return new WaitForFixedUpdate();
            }
        }

        // If this coroutine is stopped early, these lines never run, and the camera stays locked
        // until Stop or another restore path runs.
        playerCamera.EnabledMovementBehavior = true;

        if (!mixWithCameraInterpolate)
            camSwitch.Enabled = true;
    }

    /// <summary>
    /// Cancels any transition and hands control back at once, without restoring FOV or position.
    /// </summary>
    public void Stop()
    {
        StopAllCoroutines();
        
        playerCamera.EnabledMovementBehavior = true;

        if (!mixWithCameraInterpolate)
            camSwitch.Enabled = true;
    }

    /// <summary>
    /// Only cancels motion: movement behaviour and camera switching stay disabled if Activate had
    /// disabled them.
    /// </summary>
    public void InstantStop()
    {
        StopAllCoroutines();
    }

}

/// <summary>
/// One stop in a multi-target chain. In physic mode, speed is a force factor multiplied by
/// SpeedMultiplier, and in timed mode it is a duration in seconds. timeToStayIn is the scaled-time
/// pause before moving on.
/// </summary>
[System.Serializable]
public class LockCameraTarget
{
    public Transform target;
    public float timeToStayIn;
    public float speed = 50f;
}

/*
 * Loops an effect object from a start transform towards a target. It waits waitTimeBetween2Lerp,
 * moves over lerpTime, then snaps back to the start and hides toEnableDisable until the next pass.
 */
using System;
using UnityEngine;

public class LerpFXBetweenTwoTransform : MonoBehaviour
{
    public class SpawnFxLerpLocalParams
    {
        public MagicCustomController controller;
        public GameObject instance;
    }

    public GameObject toEnableDisable;

    [NonSerialized, HideInInspector] public Transform startTransform;
    [NonSerialized, HideInInspector] public Transform targetTransform;
    [NonSerialized, HideInInspector] public BaseControllerMovement move;

    public float lerpTime = 0.2f;
    public float waitTimeBetween2Lerp = 0.2f;

    float currentLerp;

    float currentWait;

    public void OnEnable()
    {
        // Starting with the wait already full makes the first move begin on the first Update.
        currentWait = waitTimeBetween2Lerp;
        currentLerp = 0;
        if (startTransform)
        {
            transform.position = startTransform.position;
        }
        toEnableDisable.SetActive(true);
    }


    void Update()
    {
        if (currentWait < waitTimeBetween2Lerp)
        {
            currentWait += Time.deltaTime;
            return;
        }


        if (currentLerp >= lerpTime)
        {
            currentLerp = 0;
            currentWait = 0f;
            transform.position = startTransform.position;
            toEnableDisable.SetActive(false);
            return;
        }

        // Zero progress marks the start of a pass, where the object hidden at the end of the
        // previous pass is shown again.
        if (currentLerp == 0f)
        {
            toEnableDisable.SetActive(true);
        }
        // The target is the movement's controller center when move is set, otherwise
        // targetTransform. For example, lerpTime 0.2 with 0.05 elapsed places the object a quarter
        // of the way.
        transform.position = Vector3.Lerp(startTransform.position, move ? move.GetControllerCenter() : targetTransform.position, currentLerp / lerpTime);
        currentLerp += Time.deltaTime;
    }
}

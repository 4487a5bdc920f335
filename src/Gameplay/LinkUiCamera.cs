/*
 * On enable, waits frame by frame until the player camera singleton and its camera exist, then
 * gives that camera to the canvas.
 */
using System.Collections;
using UnityEngine;

public class LinkUiCamera : MonoBehaviour
{
    public Canvas canvas;

    void OnEnable()
    {
        StartCoroutine(LinkWhenReady());
    }

    IEnumerator LinkWhenReady()
    {
        while (!ClassicPlayerCamera.singleton || !ClassicPlayerCamera.singleton.CameraComp)
        {
            yield return null;
        }
        canvas.worldCamera = ClassicPlayerCamera.singleton.CameraComp;
    }
}

/*
 * Keeps static state shared by every instance: the current CameraPath, whether the camera path is
 * used, and a CameraPathMode. An instance flagged startActive makes itself current in Awake, and
 * SetNewCameraPath also turns path use back on.
 */
using UnityEngine;
using Magic.Helpers;
using Cinemachine;
using static Magic.Chronometry.ChronoCaller;

[ExecuteInEditMode]
public class CameraPath : PlayerPath
{
    private static CameraPath cameraPath;
    public static CameraPath CurrentCameraPath
    {
        get
        {
            // When unset or destroyed, the scene is searched for the first CameraPath; while none
            // exists, this search repeats on every read.
            if(!cameraPath)
            {
                cameraPath = FindObjectOfType<CameraPath>();
            }

            return cameraPath;
        }
        set
        {
            cameraPath = value;
        }
    }
    /// <summary>
    /// Returns the cached field without searching, so it can be null.
    /// </summary>
    public static CameraPath CurrentCameraPathNoAlloc
    {
        get
        {
            return cameraPath;
        }
        set
        {
            cameraPath = value;
        }
    }

    private static bool useCameraPath = true;
    public static bool UseCameraPath
    {
        get
        {
            return useCameraPath;
        }
        set
        {
            useCameraPath = value;
        }
    }

    public enum CameraPathMode
    {
        Farthest,
        ClosestToFarthestPoint
    }
    private static CameraPathMode currentCameraPathMode = CameraPathMode.Farthest;
    public static CameraPathMode CurrentCameraPathMode
    {
        get
        {
            return currentCameraPathMode;
        }
        set
        {
            currentCameraPathMode = value;
        }
    }

    public override void Awake()
    {
        base.Awake();
        if (startActive)
        {
            CurrentCameraPath = this;
        }
    }

    public static void SetNewCameraPathMode(CameraPathMode newPathMode)
    {
        CurrentCameraPathMode = newPathMode;
    }

    public static void SetNewCameraPath(CameraPath newPath)
    {
        UseCameraPath = true;
        CurrentCameraPath = newPath;
    }
}

using UnityEngine;

/// <summary>
/// Each LateUpdate, puts toMove where worldPosition appears through the playground camera,
/// re-projected into the UI camera's world space.
/// </summary>
public class MoveInFrontOfUICamera : MonoBehaviour 
{
    public Transform worldPosition; 
    public Transform toMove;
    public bool moveZ;

    private void LateUpdate()
    {
        if (toMove && worldPosition)
        {
            //Get the cam that renders the UI
            Camera uiCam = MainCamera.Cam.UiCam;
            //Get the cam that renders the object
            Camera camCenter = MainCamera.Cam.CameraCompPlayground;

            //Check if it's the right cam (some may be null if no player has been assigned)
            if (camCenter && uiCam)
            {
                float zLocation = toMove.position.z;
                // Viewport z is the distance from camCenter; ViewportToWorldPoint reuses it as the
                // distance in front of uiCam.
                Vector3 pt = camCenter.WorldToViewportPoint(worldPosition.position);
                Vector3 newPos = uiCam.ViewportToWorldPoint(pt);
                // Unless moveZ, toMove keeps its own depth, so only x and y follow the target.
                if (!moveZ)
                {
                    newPos.z = zLocation;
                }
                toMove.position = newPos;
            }
        }
    }

    /// <summary>
    /// Same mapping for one point, but through CameraComp. Returns the input unchanged when either
    /// camera is missing.
    /// </summary>
    public static Vector3 GetUIPos(Vector3 worldPos)
    {
        //Get the cam that renders the UI
        Camera uiCam = MainCamera.Cam.UiCam;
        //Get the cam that renders the object
        Camera camCenter = MainCamera.Cam.CameraComp;

        //Check if it's the right cam (some may be null if no player has been assigned)
        if (camCenter && uiCam)
        {
            float zLocation = worldPos.z;
            Vector3 pt = camCenter.WorldToViewportPoint(worldPos);
            Vector3 newPos = uiCam.ViewportToWorldPoint(pt);
            newPos.z = zLocation;
           
            return newPos;
        }

        return worldPos;
    }
}

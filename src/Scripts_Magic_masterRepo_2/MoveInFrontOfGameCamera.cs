/*
 * Each LateUpdate, moves toMove in the game camera's world to the viewport spot where uiPosition
 * appears to the UI camera, keeping toMove's own z unless moveZ is set.
 */
using UnityEngine;

public class MoveInFrontOfGameCamera : MonoBehaviour {

	public Transform uiPosition;
	public Transform toMove;
	public bool moveZ;
	void LateUpdate(){
        if (toMove && uiPosition)
        {
			Camera uiCam = MainCamera.Cam.UiCam;
			Camera gameCam = MainCamera.Cam.CameraCompPlayground;
            if (gameCam && uiCam)
            {
                float zPos = toMove.position.z;

				Vector3 screenPos1 = uiCam.WorldToViewportPoint(uiPosition.position);

				// Uses the game camera's distance to z = 0 as the viewport depth; a camera at z =
				// -10 gives depth 10.
				screenPos1.z = -gameCam.transform.position.z;
				Vector3 worldPos1 = gameCam.ViewportToWorldPoint(screenPos1);
				if(!moveZ)
					worldPos1.z = zPos;

				toMove.position = worldPos1;
			}
        }
	
	}
}

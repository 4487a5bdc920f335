/*
 * Each LateUpdate, treats uiPosition's world x,y as screen coordinates, converts them through the
 * game camera at a depth equal to the camera's |z|, and moves toMove to that point, keeping its
 * own z unless moveZ is set.
 */
using UnityEngine;

public class MoveInFrontOfGameCameraNoUICam : MonoBehaviour
{

	public RectTransform uiPosition;
	public Transform toMove;
	public bool moveZ = false;
	void LateUpdate()
	{
		if (toMove && uiPosition)
		{
			Camera gameCam = MainCamera.Cam.CameraCompPlayground;
			if (gameCam)
			{
				float zPos = toMove.position.z;

				Vector3 screenPos1 = gameCam.ScreenToWorldPoint(new Vector3(uiPosition.transform.position.x, uiPosition.transform.position.y, Mathf.Abs(gameCam.transform.position.z)));

				// The converted z is always discarded: it becomes minus the camera z when moveZ is
				// set, or toMove's previous z when it is not.
				screenPos1.z = -gameCam.transform.position.z;
				if (!moveZ)
					screenPos1.z = zPos;

				toMove.position = screenPos1;
			}
		}

	}
}

/*
 * A camera trigger with center and exterior zones that shifts the camera's position offset, field
 * of view and multiplayer zoom overrides according to how deep the players' center point lies.
 * Interpolate, called through the base class, computes a ratio: 1 in the center, and a
 * collider-based value in the exterior. Triggers applying an effect register in the static
 * activeCameraInterpolates list, and only the last entry pushes its values to the camera. When the
 * point leaves, or the camera rejects triggers, the trigger unregisters. Once the list is empty,
 * the camera changes are reset over switchingTime. ClearEffect on disable does the same.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

[ExecuteInEditMode]
public class DistanceInterpolate_CameraTrigger : DistanceInterpolate
{
	[Header("Behavior")]
	public SpeedType speedType = SpeedType.Normal;

	
	[Header("Offsets")]
	public Vector3 positionOffset = Vector3.zero;
	public bool changeMultiPlayerZoom = false;
	[ShowOnCondition("changeMultiPlayerZoom")]
	public float multiPlayerZOffsetOverride = -1f;
	[ShowOnCondition("changeMultiPlayerZoom")]
	public float multiPlayerMinimumZOffsetOverride = 0;
	
	[ShowOnCondition("changeMultiPlayerZoom")]
	public float multiPlayerDezoomSpeedOverride = -1f;
	[ShowOnCondition("changeMultiPlayerZoom")]
	public float multiPlayerZoomSpeedOverride = -1f;
	

	public bool changeFieldOfView = false;

	[ShowOnCondition("changeFieldOfView")]
	public float newFieldOfView = 60;


	private IPlayerCamera playerCam;
	private ICameraSwitching cameraToChange;

	/// <summary>
	/// Ordered by registration: the entry added most recently is the one that drives the camera.
	/// </summary>
	public static List<DistanceInterpolate_CameraTrigger> activeCameraInterpolates = new List<DistanceInterpolate_CameraTrigger>();
	private bool modified;
	private const float MIN_BLEND_TIME = 1f;
	private float switchingTime = MIN_BLEND_TIME;

	public void Start()
	{
		if (exteriorZoneGo) exteriorZoneGo.layer = LayerMask.NameToLayer("Level Design");
		if (centerZoneGo) centerZoneGo.layer = LayerMask.NameToLayer("Level Design");
	}

	public override void OnEnable()
	{
		base.OnEnable();
		playerCam = MainCamera.Cam;
		cameraToChange = MainCamera.camSwitching;

		Vector3 posOff = positionOffset;

		// Example: offset (2,2,0) scales to (3,4,0), length 5. This is multiplied by the global
		// ratio per distance, then held between 1 and maxCameraInterpolateTime.
		posOff.x *= 1.5f;
		posOff.y *= 2;

		switchingTime = Mathf.Clamp(Mathf.Max(posOff.magnitude * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraInterpolateZoomRatioPerDist, MIN_BLEND_TIME), MIN_BLEND_TIME, SingletonScriptableObject<CameraGlobalParameters>.Instance.maxCameraInterpolateTime);
		if (speedType == SpeedType.Fast_ONLY_SPECIAL_CASES)
		{
			// Halving happens after the clamp, so the fast type can blend in as little as 0.5 s.
			switchingTime *= 0.5f;
        }
	}

	public override void OnDisable()
	{
		base.OnDisable();
		ClearEffect();
	}

	public override void Interpolate()
	{
		base.Interpolate();

		if (playerCam == null)
		{
			playerCam = MainCamera.Cam;

		}
		// A camera that rejects triggers is treated like leaving the zone, and the reset applies
		// only if this was the last registered trigger.
		if (playerCam == null || playerCam.CanTakeInterpolateTriggerDuringCine == false)
		{
			if (modified)
			{
				activeCameraInterpolates.Remove(this);
				this.modified = false;

				if (activeCameraInterpolates.Count() <= 0)
				{
					if (cameraToChange != null)
						cameraToChange.ResetChangesFromTrigger(switchingTime);
					if (playerCam != null)
					{
						playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1;
						playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0;
					}
				}
			}
			return;
		}

		if (cameraToChange == null)
		{
			cameraToChange = MainCamera.camSwitching;
		}

		Vector3 currentPosition = Vector3.zero;
		bool pointIsInCenter = false;
		bool pointIsInExterior = false;

		// Uses the players' center when players exist, otherwise the camera component's own
		// position.
		if (PlayerSpawner.SpawnedPlayers.Count > 0)
		{
			currentPosition = playerCam.FindCurrentPlayersCenterPoint(true, true);
			pointIsInCenter = this.centerCollider.OverlapPoint(currentPosition);
			pointIsInExterior = this.exteriorCollider.OverlapPoint(currentPosition);
		}
		else
		{
			currentPosition = playerCam.GetCameraCompPosition();
			pointIsInCenter = this.centerCollider.OverlapPoint(currentPosition);
			pointIsInExterior = this.exteriorCollider.OverlapPoint(currentPosition);
        }

		if (modified && !pointIsInCenter && !pointIsInExterior)
		{
			// Removes every copy, in case this trigger was added more than once.
			while (activeCameraInterpolates.ContainsCustom(this))
			{
				activeCameraInterpolates.Remove(this);
			}
            this.modified = false;

			if (activeCameraInterpolates.Count() <= 0)
			{
				cameraToChange.ResetChangesFromTrigger(switchingTime);
				playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1;
				playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0;
			}
			return;
		}

		float ratio = 0f;
		// Captured before the zone checks, so a fresh entry is detected and appended.
		bool alreadyModded = this.modified;

		if (pointIsInCenter)
		{
			ratio = 1f;
			this.modified = true;
		}
		else if (pointIsInExterior)
		{
			this.modified = true;
			if (setExteriorZoneOnCenter)
			{
				ratio = 1f;
			}
			else
			{
			ratio = Mathf.Clamp(DistanceInterpolate.GetRatioCollider(currentPosition, centerCollider, exteriorCollider), 0f, 1f);
			}
		}

		if (modified)
		{
			// Append puts the newest entered trigger last, making it the active one.
			if (!alreadyModded || !activeCameraInterpolates.Contains(this))
				activeCameraInterpolates.Add(this);
		}
			

		// Triggers that are not last stay registered. When the last one leaves, the previous one
		// becomes last and re-applies its values on its next Interpolate.
		if (this.modified && this == activeCameraInterpolates.LastCustom())
		{
			// A NaN ratio skips the offset switch. The final flag is true only when fully inside,
			// for example in the center or with setExteriorZoneOnCenter.
			if (!float.IsNaN(ratio))
				cameraToChange.SwitchToNewPositionRotationFieldOfViewFromTrigger(ratio * this.positionOffset, Vector3.zero, this.changeFieldOfView ? this.newFieldOfView : playerCam.DesiredFieldOfView, switchingTime, ratio >= 1);

			// NaN values are replaced with the defaults before being scaled by the ratio.
			if (float.IsNaN(multiPlayerZOffsetOverride))
				multiPlayerZOffsetOverride = 0;
			if (float.IsNaN(multiPlayerMinimumZOffsetOverride))
				multiPlayerMinimumZOffsetOverride = 0f;
			if (float.IsNaN(multiPlayerDezoomSpeedOverride))
				multiPlayerDezoomSpeedOverride = -1;
			if (float.IsNaN(multiPlayerZoomSpeedOverride))
				multiPlayerZoomSpeedOverride = -1;

			playerCam.MultiPlayerDezoomSpeedOverrideFromTrigger = ratio * multiPlayerDezoomSpeedOverride;
			
			playerCam.MultiPlayerZoomSpeedOverrideFromTrigger = ratio * multiPlayerZoomSpeedOverride;

			// Overrides scale with depth: for example, an override of 8 at ratio 0.5 writes 4.
			playerCam.MultiPlayerZOffsetOverrideFromTrigger = ratio * this.multiPlayerZOffsetOverride;

			playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = ratio * this.multiPlayerMinimumZOffsetOverride;
		}
	}

	protected override void ClearEffect()
	{
		base.ClearEffect();

        // Unregisters fully and resets the camera only when no other trigger remains active.
        while (activeCameraInterpolates.ContainsCustom(this))
		{
			activeCameraInterpolates.Remove(this);
		}
		this.modified = false;

		if (activeCameraInterpolates.Count() <= 0)
		{
			if (MainCamera.camSwitching != null)
				MainCamera.camSwitching.ResetChangesFromTrigger(switchingTime);
			if (playerCam != null)
			{
				playerCam.MultiPlayerZOffsetOverrideFromTrigger = -1;
				playerCam.MultiPlayerZMinimumOffsetOverrideFromTrigger = 0;
			}
		}
	}

	/// <summary>
	/// Objects in the zones are not used by this trigger.
	/// </summary>
	public override void DoSomethingWithCenterTriggerObjects(List<GameObject> centerObjects)
	{

	}

	public override void DoSomethingWithExteriorTriggerObjects(List<GameObject> exteriorObjects)
	{
	}

	/// <summary>
	/// The fast type halves switchingTime in OnEnable.
	/// </summary>
	public enum SpeedType
	{
		Normal,
		Fast_ONLY_SPECIAL_CASES
	}
}

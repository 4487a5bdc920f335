/*
 * A trigger zone that pulls the shared camera toward target while the players' center point is
 * inside myCol. Update runs UpdateBehavior each frame unless a cinematic, film mode or camera
 * cooldown is active. UpdateBehavior ramps influenceTarget.influence up while the point is inside
 * and fades it along a curve after it leaves, adding the influence to MainCamera.Cam and removing
 * it again. The infinite type instead drives the camera target and movement multipliers directly.
 * While the component is disabled, a coroutine on CoroutineHandler keeps calling
 * UpdateBehavior(true), which can only fade or end an active influence.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InfluenceCameraTrigger : CameraRatioDependant
{
	[Header("Link")]
	public Transform target;
	public Collider2D myCol;

	[Header("Behavior")]
	public InfluenceType influenceType = InfluenceType.medium;
	[ShowOnCondition("influenceType", typeof(InfluenceType), InfluenceType.infinite)]
	public InfiniteInfluenceTransitionInSpeed infiniteInfluenceTransitionInSpeed = InfiniteInfluenceTransitionInSpeed.Slow;
	public bool cineResetBehavior = true;
	public bool influenceDependOnDistanceToCenter = false;
	[HideInInspector]
	public bool infiniteWeight;

	/// <summary>
	/// Shared by all triggers: entries are added in Start, removed in OnDestroy, and destroyed
	/// entries are pruned by StopInfluenceAll.
	/// </summary>
	public static List<InfluenceCameraTrigger> currentMapInfluences = new List<InfluenceCameraTrigger>();

	private bool influenceOn = false;
	/// <summary>
	/// Seconds during which Update skips evaluation; StopInfluence sets it to 1.
	/// </summary>
	private float nextUpdate = 0;
	private InfluenceTarget influenceTarget;
	private float timeSinceActive = 0;
	private float timeSinceInactive = 0;
	private bool lastFrameWasActive = false;
	private bool wasActive = true;
	/// <summary>
	/// Influence value captured when the player state last changed. It is the floor while ramping
	/// up and the starting value while fading out.
	/// </summary>
	private float influenceOnStop;

	/// <summary>
	/// Defaults only; InitValues overwrites these four from influenceType.
	/// </summary>
	private float influenceWeight = 10;
	private float toInfluenceTime = 1f;
	private float backToNormalTime = 1f;
	private float baseFullMoveSpeed = 0.05f;
	/// <summary>
	/// Zero when no players are spawned, so the infinite release transition is immediate.
	/// </summary>
	public float BackToNormalTime { get { return PlayerSpawner.SpawnedPlayers.Count > 0 ? backToNormalTime : 0f; } }
	private Coroutine influence;

	private Transform influenceTransform;


	private void OnValidate()
	{
		// A serialized infiniteWeight flag is converted into the infinite type and cleared.
		if (infiniteWeight)
		{
			infiniteWeight = false;
			influenceType = InfluenceType.infinite;
		}
	}

	private void Start()
	{
		if (target == null)
			target = this.transform;
		if (myCol == null)
			myCol = this.GetComponent<Collider2D>();

		if (!influenceTransform)
		{
			// Reuses a child named FollowRailTarget if one exists, otherwise creates a new object.
			// Either way it is parented here and placed at target.
			influenceTransform = this.gameObject.transform.Find("FollowRailTarget");

			if (!influenceTransform)
			{
				GameObject m_gameObj = new GameObject("FollowInfluenceTarget");
				influenceTransform = m_gameObj.transform;
			}

			influenceTransform.parent = gameObject.transform;
			influenceTransform.position = target.position;
		}
		

		influenceTarget = new InfluenceTarget()
		{
			influenceTarget = influenceTransform,
			influence = 0
		};

		currentMapInfluences.AddUniqueList<List<InfluenceCameraTrigger>, InfluenceCameraTrigger>(this);

		InitValues();

	}

	private void InitValues()
	{
		if(infiniteWeight)
		{
			influenceType = InfluenceType.infinite;
		}

		// For the infinite type: Slow gives multiplier 2, so toInfluenceTime = 10 and
		// backToNormalTime = 1 × 0.33 × 5 + 5 = 6.65. VeryVerySlow gives 50 and 19.85, and fast
		// gives 5 and 5.
		switch (influenceType)
		{
			case InfluenceType.small:

				toInfluenceTime = 1.75f;
				backToNormalTime = 2f;
				influenceWeight = 1;

				break;
			case InfluenceType.medium:
			default:

				toInfluenceTime = 2f;
				backToNormalTime = 1.5f;
				influenceWeight = 5;
				break;

			case InfluenceType.infinite:
				float mySpeedMultiplyer = 1f;
				switch (infiniteInfluenceTransitionInSpeed)
				{
					case InfiniteInfluenceTransitionInSpeed.fast:
						mySpeedMultiplyer = 1f;
						baseFullMoveSpeed = 0.05f;
						break;
					case InfiniteInfluenceTransitionInSpeed.Slow:
						mySpeedMultiplyer = 2f;
						baseFullMoveSpeed = 0.03f;
                        break;
					case InfiniteInfluenceTransitionInSpeed.VerySlow:
						mySpeedMultiplyer = 4f;
						baseFullMoveSpeed = 0.02f;
                        break;
					case InfiniteInfluenceTransitionInSpeed.VeryVerySlow:
						mySpeedMultiplyer = 10f;
						baseFullMoveSpeed = 0f;
                        break;
					default:
						mySpeedMultiplyer = 1f;
						baseFullMoveSpeed = 0.05f;
                        break;

				}
				toInfluenceTime = mySpeedMultiplyer * 5f;
				backToNormalTime = (mySpeedMultiplyer - 1) * 0.33f * 5f + 5f;

				infiniteWeight = true;
				break;
		}
	}

	public void Update()
    {
		if (influenceTarget == null) return;

		// Non-infinite triggers with cineResetBehavior drop their influence at once. Setting
		// wasActive to false makes the timers restart when normal play resumes.
		if (CinematicManager.isInCinematic || MainCamera.Cam.influenceCooldown > 0 || MainCamera.Cam.FilmMode)
        {
			if(cineResetBehavior && !infiniteWeight)
            {
				influenceOn = false;
				influenceTarget.influence = 0f;
				MainCamera.Cam.RemoveInfluence(influenceTarget);
				timeSinceActive = 0;
			}
			wasActive = false;
			return;
		}

		if (!wasActive && cineResetBehavior)
		{
			this.timeSinceActive = 0;
			this.timeSinceInactive = 0;
		}
		wasActive = true;



		// While nextUpdate is positive it counts down, and even the frame that brings it to zero
		// still returns, so evaluation resumes on the following frame.
		if (!(bool)myCol || nextUpdate > 0)
        {
			if(nextUpdate > 0)
				nextUpdate -= Time.deltaTime;
			
			return;
        }

		UpdateBehavior();
	}


	private void UpdateBehavior(bool noCompute = false)
    {
		bool playerIsInside = false;

		// In noCompute mode the center is not measured and playerIsInside stays false, so only the
		// exit and fade path can run.
		Vector2 averagePos = noCompute ? Vector3.zero : MainCamera.Cam.FindCurrentPlayersCenterPoint(true, false);

		// The Vector2 cast drops z, keeping the influence point on the z = 0 plane.
		influenceTransform.position = (Vector2)target.position;

		if (PlayerSpawner.SpawnedPlayers.Count > 0)
		{
			playerIsInside = !noCompute && myCol.OverlapPoint(averagePos);
		}

		if (influenceOn)
		{
			if (playerIsInside)
			{
				// On entry, restarts the ramp timer and captures the current influence so a partly
				// faded influence does not drop before rising.
				if (!lastFrameWasActive)
				{
					timeSinceActive = 0;
					influenceOnStop = influenceTarget.influence;
				}
				// The ramp timer only advances while the camera reports at most one influence.
				if(MainCamera.Cam.InfluencesCount() <= 1)
					timeSinceActive += Time.deltaTime;

				// no weight decrease for infinite
				if (infiniteWeight)
				{
					MainCamera.Cam.SetCamTarget(target.position);
				}
				else
				{
					float influenceOtherWayAroung = 1f;
					if (influenceDependOnDistanceToCenter)
					{
						// Weight falls with squared distance from the collider center. For
						// example, with range 4 and distance 2 the weight is 1 - 4/16 = 0.75, so
						// an influenceWeight of 5 ramps toward 3.75. The clamp keeps at least 30%.
						influenceOtherWayAroung = 1 - (averagePos - myCol.GetCenter()).sqrMagnitude / (myCol.GetRange() * myCol.GetRange());

						influenceOtherWayAroung = Mathf.Clamp(influenceOtherWayAroung, 0.3f, 1f);

						float toAddInfluence = influenceWeight;
						toAddInfluence *= influenceOtherWayAroung;
						influenceTarget.influence = Mathf.Max(influenceOnStop, toAddInfluence * Mathf.Clamp(timeSinceActive / toInfluenceTime, 0, 1));
					}
					else
					{
						influenceOtherWayAroung = Mathf.Clamp(timeSinceActive / toInfluenceTime, 0, 1);

						// Once the ramp time is reached, the influence is left at its last value.
						if (timeSinceActive < toInfluenceTime)
						{
							influenceTarget.influence = Mathf.Max(influenceOnStop, influenceWeight * SingletonScriptableObject<CameraGlobalParameters>.Instance.influenceCamOutCurveInfluence.Evaluate(influenceOtherWayAroung));
						}
					}
					MainCamera.Cam.AddInfluence(influenceTarget);
				}

					lastFrameWasActive = true;
			}
			else
			{
				if (lastFrameWasActive)
				{
					// Leaving an infinite zone hands target control back to the camera and
					// restores its movement multiplier over BackToNormalTime. influenceOnStop of 0
					// makes the fade below write 0.
					if (infiniteWeight)
					{
						MainCamera.Cam.GetCamTargetInUpdate = true;
						MainCamera.Cam.SetCamTarget(target.position);
						MainCamera.Cam.ChangeAllMovementMultiplier(0, 1, BackToNormalTime, AllMov.both, true);
						influenceOn = false;
						influenceOnStop = 0;
					}
					else
					{
						influenceOnStop = influenceTarget.influence;
					}

					timeSinceActive = 0;
					timeSinceInactive = 0;
					lastFrameWasActive = false;
				}

				timeSinceInactive += Time.deltaTime;

				// Fade fraction is 1 - elapsed/backToNormalTime, shaped by the global curve; with
				// backToNormalTime 1.5, after 0.75 s it is 0.5. With no players it is 0, so the
				// influence is removed at once.
				float influenceOtherWayAround = PlayerSpawner.SpawnedPlayers.Count <= 0 ? 0 : Mathf.Clamp(1 - (timeSinceInactive / backToNormalTime), 0, 1);

				influenceTarget.influence = influenceOnStop * SingletonScriptableObject<CameraGlobalParameters>.Instance.influenceCamOutCurveInfluence.Evaluate(influenceOtherWayAround);
				
				if (influenceOtherWayAround <= 0)
				{
					influenceOn = false;
					MainCamera.Cam.RemoveInfluence(influenceTarget);
				}
			}
		}
		else
		{
			// In disabled mode the coroutine stops itself once the influence is off, so it does
			// not keep running after the fade ends.
			if (noCompute && influence != null)
			{
				CoroutineHandler.singleton.StopCoroutine(influence);
				influence = null;
			}
			if (playerIsInside)
			{
				if (infiniteWeight)
				{
					// Entering an infinite zone takes target control from the camera and moves it
					// at baseFullMoveSpeed, blended over toInfluenceTime.
					MainCamera.Cam.GetCamTargetInUpdate = false;
					MainCamera.Cam.ChangeAllMovementMultiplier(baseFullMoveSpeed, 1, toInfluenceTime, AllMov.both, true);
					MainCamera.Cam.SetCamTarget(target.position);
                }
				influenceOn = true;
				timeSinceActive = 0;
			}
		}
	}

	private IEnumerator UpdateInfluence(InfluenceCameraTrigger me, Collider2D colParam)
	{
		InfluenceCameraTrigger thisInflu = this;
		// Loops while the component still exists, because Unity's null check turns false after
		// destruction. It otherwise ends only through StopCoroutine.
		while (thisInflu)
		{
			if (influenceTarget == null) {
				yield return null;
				continue;
			}

			if (CinematicManager.isInCinematic || MainCamera.Cam.FilmMode)
			{
				wasActive = false;
				timeSinceActive = 0;
				yield return null;
				continue;
			}
			if (!wasActive)
			{
				this.timeSinceActive = 0;
				this.timeSinceInactive = 0;
			}
			wasActive = true;

			if (!(bool)myCol || nextUpdate > 0)
			{
				if (nextUpdate > 0)
					nextUpdate -= Time.deltaTime;

				yield return null;
			}

			UpdateBehavior(true);
			yield return null;
		}
	}

	public static void StopInfluenceAll()
	{
		// Stepping i back after RemoveAt keeps the next entry from being skipped.
		for (int i = 0; i < InfluenceCameraTrigger.currentMapInfluences.Count; i++)
		{
			if (null == InfluenceCameraTrigger.currentMapInfluences[i])
			{
				InfluenceCameraTrigger.currentMapInfluences.RemoveAt(i);
				i -= 1;
				continue;
			}
			InfluenceCameraTrigger.currentMapInfluences[i].StopInfluence();
		}
	}

    public void StopInfluence()
    {
		influenceOn = false;
		timeSinceActive = 0;
		// Pauses Update evaluation for one second after the stop.
		nextUpdate = 1;

		if(MainCamera.Cam != null)
		{
			if (infiniteWeight)
			{
				MainCamera.Cam.GetCamTargetInUpdate = true;
			}
			MainCamera.Cam.RemoveInfluence(influenceTarget);
        }

		if (influence != null)
			CoroutineHandler.singleton.StopCoroutine(influence);
	}

	public void OnDisable()
	{
		// A disabled component receives no Update, so the fade is continued by a coroutine hosted
		// on CoroutineHandler.
		if (influence == null)
		{
			if (MainCamera.Cam != null)
				influence = CoroutineHandler.singleton.StartCoroutine(UpdateInfluence(this, myCol));
		}
	}

	public void OnEnable()
	{
		// Once the component is enabled again, Update takes over and the coroutine is stopped so
		// the two do not both drive the influence.
		if (influence != null)
		{
			CoroutineHandler.singleton.StopCoroutine(influence);
			influence = null;
		}
	}

	public void OnDestroy()
	{
		InfluenceCameraTrigger.currentMapInfluences.Remove(this);
		if (influence != null)
			CoroutineHandler.singleton.StopCoroutine(influence);
	}

	public enum InfluenceType
	{
		small,
		medium,
		infinite
	}

	public enum InfiniteInfluenceTransitionInSpeed
    {
		fast,
		Slow,
		VerySlow,
		VeryVerySlow
    }
}

/// <summary>
/// Static holder for the current player camera and camera-switching interface, read by the camera
/// triggers.
/// </summary>
public static class MainCamera
{
	private static IPlayerCamera cam;
	public static ICameraSwitching camSwitching;

	public static IPlayerCamera Cam { get => cam; set => cam = value; }
}

/*
 * Keeps a list of spawned players this character has noticed, and turns it into a current target
 * and a two-value state for other behaviors. OnUpdate drops destroyed entries and may clear the
 * list after a set time with a target. Every checkEvery seconds it runs CheckTargetNearby, which
 * adds players that pass the aggro test and removes those that fail the loose test, both through
 * IsInFOV. RefreshState then takes the first listed player as CurrentTarget and derives the State.
 * The property setters call OnTargetChanged and OnStateChanged only on real changes, and these
 * raise the public events and the surprise reaction. Settings come from the PlayerDetectorData
 * selected by the current flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;


public class PlayerDetectorBehavior : MagicBehavior, IOnUpdate, IOnEnable, IOnDisable, IFlagable, IOnStart, IDuplicable
{
	[Serializable] public class Couple : FlagDataCouple<PlayerDetectorData> { }

	[Serializable] public class CustomFlagToData : FlagToDataList<PlayerDetectorData, Couple> { }

	public CustomFlagToData allData = new CustomFlagToData();

	public enum State
    {
		Nobody,
		AtLeastOne
    }
	private State currentState = State.Nobody;

	/// <summary>
	/// Reading CurrentState first runs RefreshState, so a plain read can change the target and fire
	/// the detect or lose events.
	/// </summary>
	public State CurrentState {
		get {
			RefreshState();
			return currentState;
		}
		set {
			// The equality check limits events to transitions. Because currentState is assigned
			// before OnStateChanged runs, that method's own read of CurrentState finds no change
			// and does not recurse.
			if (value != currentState) {
				currentState = value;
				OnStateChanged();
			}
		}
	}

	/// <summary>
	/// Raised from OnDetectNewPlayer, which runs only on the move from Nobody to AtLeastOne, not
	/// for each player added.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public Action OnDetectNewplayerEvt;

	[NonSerialized]
	[HideInInspector]
	public Action OnLooseAllTargetEvt;

	[NonSerialized]
	[HideInInspector]
	public Action OnTargetChangedEvt;

    MagicCustomController currentTarget;
    public MagicCustomController CurrentTarget
    {
        get
        {
            return currentTarget;
        }
        set
        {
            if (value != currentTarget)
            {
                currentTarget = value;
                OnTargetChanged();
            }
        }
    }

    /// <summary>
    /// These caches are filled by OnTargetChanged from the new target's behaviors. When the target
    /// becomes null they keep their previous values.
    /// </summary>
    private ControllerMovement currentTargetMove;
    public ControllerMovement CurrentTargetMove
    {
        get { return currentTargetMove; }
    }
    private FightComponent currentTargetMoveFightC;
    public FightComponent CurrentTargetMoveFightC
    {
        get { return currentTargetMoveFightC; }
    }
    private SpineControllerAnimation currentTargetAnim;
    public SpineControllerAnimation CurrentTargetAnim
    {
        get { return currentTargetAnim; }
    }
    private DamageReceiver currentTargetDmgReceiver;
    public DamageReceiver CurrentTargetDmgReceiver
    {
        get { return currentTargetDmgReceiver; }
    }
    private UturnHandler currentTargetUturn;
    public UturnHandler CurrentTargetUturn
    {
        get { return currentTargetUturn; }
    }

	public ControllerMovement move;

	public ControllerAnimation animationContr;

	public UturnHandler uturn;

	public DamageReceiver damageReceiver;

	/// <summary>
	/// Recorded from the controller position each time the behavior is enabled.
	/// </summary>
	public Vector2 SpawnPos { get; private set; }

	/// <summary>
	/// Only fields left empty in the inspector are looked up among the controller's children, so
	/// inspector assignments take precedence.
	/// </summary>
	protected override void LinkAllDependencies()
    {
		if (move == null)
		{
			move = controller.GetComponentInChildren<ControllerMovement>();
		}
		if (uturn == null)
		{
			uturn = controller.GetComponentInChildren<UturnHandler>();
		}
		if (damageReceiver == null)
		{
			damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
		}
		if (animationContr == null)
		{
			animationContr = controller.GetComponentInChildren<ControllerAnimation>();
		}
	}

	/// <summary>
	/// When false, OnUpdate still runs cleanup and the auto-lose timer but skips scanning and
	/// RefreshState.
	/// </summary>
	private bool detectionEnable = true;
	public bool DetectionEnable
    {
        get
        {
            return detectionEnable;
        }
        set
        {
            detectionEnable = value;
        }
    }

	/// <summary>
	/// Detected players; RefreshTarget takes the entry returned by FirstCustom as the target, and
	/// an empty list means no target.
	/// </summary>
	private List<MagicCustomController> playerList = new List<MagicCustomController>();

	/// <summary>
	/// Reused buffer for the Physics2D.Raycast overload that fills a list, so each check avoids
	/// allocating a new array.
	/// </summary>
	private List<RaycastHit2D> allHits = new List<RaycastHit2D>();

	/// <summary>
	/// Layer-mask filtering is switched on here; OnStart sets the mask itself to the Ground layer.
	/// </summary>
	private ContactFilter2D filter = new ContactFilter2D
	{
		useLayerMask = true
	};


	public void OnUpdate()
    {
		// The count is taken before Clean, so destroyed entries still count toward running the
		// auto-lose timer this frame.
		int count = playerList.Count;
		Clean();

		// Auto loose target after a set time
		if (allData.CurrentData.autoLooseTargetEvery > 0 && count > 0)
        {
			// The timer grows only while the list is non-empty and is reset only when it fires.
			// For example, with autoLooseTargetEvery at 5, the list is cleared on the first frame
			// where the accumulated time passes 5 seconds.
			timeWithTarget += Time.deltaTime;
			if (timeWithTarget > allData.CurrentData.autoLooseTargetEvery)
            {
				timeWithTarget = 0f;
				ClearAllPlayers();
			}
        }


		if (!detectionEnable)
        {
			return;
        }
		// nextTimeCheck starts at 0, so the first update scans at once. With checkEvery at 0.5,
		// the next scan comes on the first frame after about half a second of decrements.
		if (nextTimeCheck <= 0)
		{
			CheckTargetNearby();
			nextTimeCheck = allData.CurrentData.checkEvery;
		}
		else
		{
			nextTimeCheck -= Time.deltaTime;
		}

		RefreshState();
	}

	private void RefreshState()
    {
		RefreshTarget();
		CurrentState = HasPlayerNearby() ? State.AtLeastOne : State.Nobody;
	}

	private float nextTimeCheck = 0f;

	private float timeWithTarget = 0f;

	/// <summary>
	/// Players already listed are tested only against the loose settings, and players not listed
	/// only against the aggro settings. Different aggro and loose values therefore give hysteresis.
	/// </summary>
	public void CheckTargetNearby()
	{
		for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
		{
			if (playerList.Contains(PlayerSpawner.SpawnedPlayers[i].controller))
			{
				if (ShouldRemoveplayer(PlayerSpawner.SpawnedPlayers[i]))
				{
					RemovePlayer(PlayerSpawner.SpawnedPlayers[i].controller);
				}
				continue;
			}

			if (IsInFOV(PlayerSpawner.SpawnedPlayers[i], allData.CurrentData.aggroDistance, allData.CurrentData.aggroAngle))
			{
				AddNewPlayer(PlayerSpawner.SpawnedPlayers[i].controller);
			}
		}
	}


	public void SetThisFlags(List<Flag> flags)
	{
		allData.RefreshCurrentDataFromFlags(flags);
	}

	public float GetDistanceToPlayer()
    {
		float res = float.MaxValue;
		if (CurrentTarget)
        {
			res = Vector2.Distance(GetPosition(), CurrentTarget.Transform.position);
		}
		return res;
    }
	private Vector3 GetPosition()
    {
		return move ? move.GetPosition() : transform.position;
	}

	private Vector3 GetCenterPosition()
	{
		return move ? move.GetControllerCenter() : transform.position;
	}

	public Vector2 GetDirectionToPlayer()
    {
		Vector2 res = Vector2.zero;
		if (CurrentTarget)
        {
			res = CurrentTarget.Transform.position - GetPosition();
		}
		return res;
    }

	/// <summary>
	/// When noRaycastWhenCheckingIfLoose is set, the loose test never raycasts. Otherwise the
	/// raycast choice follows detectionType and the last argument is ignored.
	/// </summary>
	private bool ShouldRemoveplayer(UserControllableSimple toCheck)
	{
		return !IsInFOV(toCheck, allData.CurrentData.looseDistance, allData.CurrentData.looseAngle, allData.CurrentData.noRaycastWhenCheckingIfLoose, !allData.CurrentData.noRaycastWhenCheckingIfLoose);
	}

	/// <summary>
	/// The tests run in a fixed order: invisibility rejects first, Omniscient then accepts even
	/// dead players, removeDeadPlayer rejects the dead, and Zone defers to rectangles. Other types
	/// need distance, angle and, if chosen, a clear line of sight. forceRaycastChoose lets the
	/// raycast argument decide the line-of-sight test instead of detectionType.
	/// </summary>
	private bool IsInFOV(UserControllableSimple user, float distance, float angleVal, bool forceRaycastChoose = false, bool raycast = false)
	{
		if (user.InvisibleFromEnemies)
        {
			return false;
        }

		if (allData.CurrentData.detectionType == PlayerDetectorData.DetectionType.Omniscient)
        {
			return true;
        }

		if (allData.CurrentData.removeDeadPlayer && user.healthManager.IsDead)
        {
			return false;
        }

		if (allData.CurrentData.detectionType == PlayerDetectorData.DetectionType.Zone)
        {
			// The loose zone is chosen by comparing the distance argument with looseDistance, so
			// when aggroDistance equals looseDistance the aggro test also uses the loose zone.
			return ZoneTest(user, distance == allData.CurrentData.looseDistance);
        }

        Vector2 toTarget = user.movementHandler.GetControllerCenter() - GetCenterPosition();
		// Comparing squared lengths avoids a square root. With distance 10, a target 9 units away
		// (81 < 100) goes on to the angle test.
		if (toTarget.sqrMagnitude < distance * distance)
		{
			// Without a UturnHandler the character is treated as facing right.
			Vector2 facing = (uturn ? uturn.GetSpriteDirection() : 1) * Vector2.right;
			float angleToTarget = MagicGeometry.AngleFromVector2(toTarget, true);
			// Angles above 180 are folded to 360 minus themselves, so a target below the
			// horizontal gets the same value as its mirror above it.
			if (angleToTarget > 180f)
			{
				angleToTarget = 360f - angleToTarget;
			}
			float minAngle = MagicGeometry.AngleFromVector2(facing, true) - angleVal;
			float maxAngle = MagicGeometry.AngleFromVector2(facing, true) + angleVal;
			// angleVal is a half-width and both bounds are exclusive. With a facing angle of 0 and
			// angleVal 45, a folded angle of 30 passes and 45 fails.
			if (angleToTarget > minAngle && angleToTarget < maxAngle)
			{
				return CheckIfVisible(toTarget, forceRaycastChoose ? raycast : (allData.CurrentData.detectionType == PlayerDetectorData.DetectionType.AngleAndRaycast));
			}
			bool result;
			// A target in range but outside the cone gets a second try using
			// aggroDistanceIfBadAngle, a full 360 range and the rayCastIfBadAngle choice. This
			// happens only inside the outer distance, and it applies to loose tests too.
			if (allData.CurrentData.aggroDistanceIfBadAngle != 0f)
			{
				result = IsInFOV(user, allData.CurrentData.aggroDistanceIfBadAngle, 360f, true, allData.CurrentData.rayCastIfBadAngle);
			}
			else
			{
				result = false;
			}
			return result;
		}
		return false;
	}

	public bool ZoneTest(UserControllableSimple user, bool loose)
    {
		// Only the center of the target's ControllerMovement is tested, so a player without that
		// behavior is never inside the zone.
		Rect toCheck = ComputeZone(loose);
		ControllerMovement comp = null;
		if (user.controller.TryGetSpecificBehavior(ref comp))
        {
			if (toCheck.Contains(comp.GetControllerCenter()))
            {
				return true;
			}
        }
		return false;
	}

	private Rect ComputeZone(bool loose)
    {
		Rect res;
		res = default;
		// Rect.position is the lower-left corner, so the offset places that corner relative to the
		// center. For example, center (0,0), offset (-2,-1) and size (4,2) span x from -2 to 2.
		if (loose)
        {
			res.size = allData.CurrentData.LooseZoneSize;
			Vector2 zoneLoosePos = allData.CurrentData.looseZoneOffset;
			// zoneFollowFlip negates only the x offset of the corner, not the span. With offset
			// (1,0), size (4,2) and facing -1, the rect runs from x -1 to 3 instead of 1 to 5.
			// This path requires uturn to be set.
			if (allData.CurrentData.zoneFollowFlip)
			{
				zoneLoosePos.x *= uturn.GetSpriteDirection();
			}
			res.position = (Vector2)GetCenterPosition() + zoneLoosePos;
		}
		else
        {
			res.size = allData.CurrentData.aggroZoneSize;
			Vector2 aggroZonePos = allData.CurrentData.aggroZoneOffset;
			if (allData.CurrentData.zoneFollowFlip)
			{
				aggroZonePos.x *= uturn.GetSpriteDirection();
			}
			res.position = (Vector2)GetCenterPosition() + aggroZonePos;
		}
		return res;
	}

	private bool CheckIfVisible(Vector2 toTarget, bool checkRaycast)
	{
        if (checkRaycast)
        {
            // The ray stops at the target's distance, so only Ground colliders between the two
            // centers count.
            int hitCount = Physics2D.Raycast(GetCenterPosition(), toTarget, filter, allHits, toTarget.magnitude);
            for (int i = 0; i < hitCount; i++)
            {
                // Colliders used by an effector never block. Any other hit blocks unless
                // canSeeThroughNano is on and the hit's tag is Nano.
                if (allHits[i] && !allHits[i].collider.usedByEffector)
                {
                    if (allData.CurrentData.canSeeThroughNano)
                    {
                        if (allHits[i].collider.tag != "Nano")
                        {
                            return false;
						}
					}
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        return true;
    }

	public void RefreshTarget()
    {
		CurrentTarget = HasPlayerNearby() ? playerList.FirstCustom() : null;
    }

	private void SetNeedFollowPlayerAnim(int animToHashCode, bool value)
	{
		if (animationContr)
		{
			animationContr.SetBool(animToHashCode, value);
		}
	}

	/// <summary>
	/// The followTarget animator bool is set on every add, even for a player already listed.
	/// </summary>
	private void AddNewPlayer(MagicCustomController newP)
	{
		playerList.AddUniqueList(newP);

		if (animationContr)
		{
            animationContr.SetBool(AnimToHashCode.followTarget, true);
		}
	}

	private void RemovePlayer(MagicCustomController old)
	{
		playerList.Remove(old);
        if (animationContr)
        {
            animationContr.SetBool(AnimToHashCode.followTarget, false);
        }
    }

	public void ClearAllPlayers()
    {
        // The lose event fires only when something was actually listed and the data does not
        // continue attacking after losing targets.
        if (playerList.Count > 0 && !allData.CurrentData.continueAttackWhenLoosingAttackTarget)
        {
            OnLooseAllTarget();
        }
        playerList.Clear();
        if (animationContr)
        {
            animationContr.SetBool(AnimToHashCode.followTarget, false);
        }
    }

	private void Clean()
	{
        playerList.RemoveNull<MagicCustomController>();
	}

	private void OnDetectNewPlayer()
	{
		// If the same controller has a SurprisedHandler, it plays its default surprise before
		// listeners are told.
		SurprisedHandler surprised = null;
		if (controller.TryGetSpecificBehavior(ref surprised))
		{
			surprised.StartSuprise();
		}
		if (OnDetectNewplayerEvt != null)
		{
			OnDetectNewplayerEvt();
		}
	}

	/// <summary>
	/// Lets attack logic raise the lose event directly, regardless of
	/// continueAttackWhenLoosingAttackTarget.
	/// </summary>
	public void CallOnlooseAllTargetFromAttackEnd()
    {
		OnLooseAllTarget();
	}

	private void OnLooseAllTarget()
	{
		if (OnLooseAllTargetEvt != null)
		{
			OnLooseAllTargetEvt();
		}
	}

	private void OnTargetChanged()
    {
        if (currentTarget)
        {
            currentTarget.TryGetSpecificBehavior(ref currentTargetMove);
            currentTarget.TryGetSpecificBehavior(ref currentTargetDmgReceiver);
            currentTarget.TryGetSpecificBehavior(ref currentTargetUturn);
            currentTarget.TryGetSpecificBehavior(ref currentTargetAnim);
            currentTarget.TryGetSpecificBehavior(ref currentTargetMoveFightC);
        }
        if (OnTargetChangedEvt != null)
        {
            OnTargetChangedEvt();
        }
    }

    private void OnStateChanged()
    {
        switch (CurrentState)
        {
            case State.Nobody:
                break;
            case State.AtLeastOne:
                OnDetectNewPlayer();
                break;
            default:
                break;
        }
        // Moving to Nobody raises the lose event unless continueAttackWhenLoosingAttackTarget is
        // set.
        if (!allData.CurrentData.continueAttackWhenLoosingAttackTarget && currentState == State.Nobody)
        {
            OnLooseAllTarget();
        }
    }

	public bool HasPlayerNearby()
    {
		return playerList.Count > 0;
    }

	public MagicCustomController GetTarget()
    {
		return CurrentTarget;
    }

	/// <summary>
	/// A hit from a spawned player's fight component adds that player regardless of field of view.
	/// Only the target is refreshed here; the state follows on the next RefreshState.
	/// </summary>
	private void OnReceiveDamage(FightCollider col)
    {
        if (col && col.CurrentFightComponent && PlayerSpawner.IsSpawnedPlayer(col.CurrentFightComponent.controller))
        {
            ForceAddPlayer(col.CurrentFightComponent.controller);
        }
    }

	public void ForceAddPlayer(MagicCustomController c)
    {
		AddNewPlayer(c);
		RefreshTarget();
	}

	/// <summary>
	/// Assigning the currentState field directly resets the state without firing events. This
	/// subscription pairs with the unsubscribe in OnDisableBehavior. nextTimeCheck and
	/// timeWithTarget keep their values across disable and enable.
	/// </summary>
	public void OnEnableBehavior()
    {
		if (damageReceiver)
        {
			damageReceiver.OnReceiveHit += OnReceiveDamage;
        }
		SpawnPos = controller.transform.position;
		currentState = State.Nobody;
		playerList.Clear();
	}

	public void OnDisableBehavior()
	{
		if (damageReceiver)
		{
			damageReceiver.OnReceiveHit -= OnReceiveDamage;
		}
	}

    public void OnStart()
    {
        // NameToLayer gives the layer index, and shifting 1 by it builds the single-bit mask that
        // raycasts are limited to.
        filter.SetLayerMask(1 << LayerMask.NameToLayer("Ground"));
    }
}

/*
 * Tracks which colliders the character stands on and raises grounded and ungrounded transitions
 * from that set. Contacts arrive through trigger and collision enter and exit callbacks, or
 * through a short downward circle cast. AddColliderToList admits a collider into colList only when
 * the contact overlaps and its normal is within the slope limit and passes the one-way test;
 * rejected or stale contacts are parked in colliderToCheck and retried each physics step.
 * OnFixedUpdate prunes disabled or off-layer colliders, demotes stale ground to the retry list,
 * re-measures angles on a randomized interval and ages contact timers. SendIsGrounded, called
 * after most changes to colList, compares the new state with the previous one to fire events, jump
 * and corner callbacks and animator parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using Debug = Magic.Helpers.MagicDebug;



/// <summary>
/// Grounded state is derived from the count of colList minus ExcludeList, and ColliderInfo records
/// move between the two contact lists and a shared pool.
/// </summary>
[RequireComponent(typeof(OneWayColliderHandler))]
public class GroundCheck : MagicBehavior, IFlagable, IOnFixedUpdate, IOnDisable
{
	public BaseControllerMovement controllerMovement;
	public CircleCollider2D myCol;
	public OneWayColliderHandler oneWayCol;
	public PatternDetector pattern;
	public JumpController jumpManager;
	public Magic.StateMachine.StateMachine stateMachine;
	public ControllerAnimation anim;
	public GenericInputHandler inputHandler;
	public CornerTriggerHandler cornerTrigger;
	/// <summary>
	/// Last value computed by SendIsGrounded, kept so the touch and leave callbacks fire only on a
	/// change, not on every call.
	/// </summary>
	bool isGrounded;
	/// <summary>
	/// GroundFXInfo found in the parents of the nearest ground collider at colList[0]; when null,
	/// GetGroundType falls back to its default label.
	/// </summary>
	GroundFXInfo fxInfo;
	/// <summary>
	/// Countdown until UpdateColliderAngles re-measures contacts again, reset to a random value
	/// each time it runs.
	/// </summary>
	float nextUpdate;
	WallCheckController wallCheckContr;
	bool hasWallCheckContr;
	const float BASE_MAX_SLOPE = 60;
	/// <summary>
	/// While above zero, landing does not call CurrentData.OnGround; OnFixedUpdate counts it down
	/// and clamps it at exactly 0, which SendIsGrounded's equality test relies on.
	/// </summary>
	float immunityTime;
	/// <summary>
	/// Flag-driven GroundCheckData whose CurrentData supplies the ground layer mask, slope limits,
	/// cheapUpdate, updateEvery and fromTransformUp.
	/// </summary>
	public CustomFlagToData allData = new CustomFlagToData();
	/// <summary>
	/// Colliders reported as already known by ContainsCollider and subtracted from colList's count
	/// in SendIsGrounded; OnFixedUpdate drops an entry once its collision with the main physics
	/// collider is no longer ignored.
	/// </summary>
	public List<Collider2D> ExcludeList { get; set; } = new List<Collider2D>();
	/// <summary>
	/// Accepted ground contacts; index 0 holds the entry with the smallest distanceToController and
	/// is what UpdateFXInfo and IsOnOneWay read.
	/// </summary>
	List<ColliderInfo> colList = new List<ColliderInfo>();
	/// <summary>
	/// Contacts that failed the ground test or went stale, retried by CheckPreviousCollider and
	/// read by CanMoveInAirAgainstWall.
	/// </summary>
	List<ColliderInfo> colliderToCheck = new List<ColliderInfo>();
	/// <summary>
	/// Fixed-size buffer for CheckOnceGrounded, so at most three cast hits are considered per call.
	/// </summary>
	RaycastHit2D[] resultBuffer = new RaycastHit2D[3];

	public bool IsOnPlatformMover { get; set; }
	public bool IsOnOneWay { get; set; }

	/// <summary>
	/// A negative override means no override: override -1 with maxSlopeAngle 45 yields 45, while
	/// override 30 yields 30 whatever maxSlopeAngle is.
	/// </summary>
	float MaxSlopeAngle
	{
		get
		{
			if (allData.CurrentData.overrideMaxSlopeAngle < 0)
			{
				return allData.CurrentData.maxSlopeAngle;
			}
			else
			{
				return allData.CurrentData.overrideMaxSlopeAngle;
			}
		}
	}
	/// <summary>
	/// Most recent collider accepted by AddColliderToList; Clear and SafeClear reset it to null.
	/// </summary>
	public Collider2D lastHitCollider { get; set; }
	public bool IsGrounded
	{
		get
		{
			return isGrounded;
		}
	}
	/// <summary>
	/// When false, landing neither sets nor resets the landing trigger.
	/// </summary>
	public bool TriggerLandingAnimOnGrounded { get; set; } = true;
	public Action OnTouchGround{ get; set;}
	public Action OnLeaveGround { get; set; }

	/// <summary>
	/// Reusable ColliderInfo instances, pre-filled with three; GetColliderinfoInstance grows it on
	/// demand and both RemoveColliderinfo overloads return instances here.
	/// </summary>
	List<ColliderInfo> colInfoPool = new List<ColliderInfo>() { new ColliderInfo(), new ColliderInfo(), new ColliderInfo() };

	#region Unity Functions
	/// <summary>
	/// Falls back to the MagicCustomController found in the parents when none is assigned; later
	/// methods dereference controller directly.
	/// </summary>
	public virtual void Awake()
	{
		if (controller == null)
		{
			controller = transform.GetComponentInParent<MagicCustomController>();
		}
		hasWallCheckContr = controller.TryGetSpecificBehavior<WallCheckController>(out wallCheckContr);
	}

	/// <summary>
	/// Casts the ground circle 0.1 units downward against the ground layer, feeds each non-trigger
	/// hit not yet known into AddColliderToList, then recomputes grounded state; it returns at once
	/// while the circle is missing or disabled.
	/// </summary>
	public void CheckOnceGrounded()
	{
		if (!myCol || !myCol.enabled) return;

		int hit = Physics2D.CircleCastNonAlloc(myCol.GetCenter(), myCol.GetRadius(), Vector2.down, resultBuffer, .1f, (int)allData.CurrentData.groundLayer);
		if (hit > 0)
		{
			for (int i = 0; i < hit; i++)
			{
				if (!resultBuffer[i].collider.isTrigger &&
					!ContainsCollider(resultBuffer[i].collider))
				{
					AddColliderToList(resultBuffer[i].collider);
				}
			}
		}
		SendIsGrounded();
	}

	/// <summary>
	/// Merges another GroundCheck's accepted colliders into this one, skipping those already
	/// present or excluded. With force, copies enter without any slope or one-way test; otherwise
	/// each goes through AddColliderToList and may be rejected.
	/// </summary>
	public void AddGrounds(GroundCheck from ,bool force)
	{
		foreach (var item in from.colList)
		{
			if (!ContainsColliderInfo(item))
			{
				if (force)
				{
					// A separate pooled copy is stored, so each GroundCheck later returns its own
					// instance to its own pool.
					colList.Add(CopyColliderInfo(item));
					SortClosestAtFirst();
				}
				else
				{
					AddColliderToList(item.col);
				}
			}
		}
		SendIsGrounded();
	}

	/// <summary>
	/// Takes a reset pooled instance and overwrites every field, including colDist, which Reset
	/// does not clear.
	/// </summary>
	ColliderInfo CopyColliderInfo(ColliderInfo from)
	{
		var copy = GetColliderinfoInstance();
		copy.col = from.col;
		copy.effector = from.effector;
		copy.angle = from.angle;
		copy.colDist = from.colDist;
		copy.distanceToController = from.distanceToController;
		copy.register = from.register;
		copy.normal = from.normal;
		copy.lastCollidedTime = from.lastCollidedTime;
		copy.similarForceComp = from.similarForceComp;
		copy.lastCollidedAngle = from.lastCollidedAngle;
		copy.lastCollidedNormal = from.lastCollidedNormal;
		return copy;
	}

	/// <summary>
	/// Only index 0 matters to readers of colList, and it receives the entry with the smallest
	/// distanceToController; a list of zero or one entries is left untouched.
	/// </summary>
	void SortClosestAtFirst()
	{
		if (colList.Count > 1)
		{
			colList.ExchangeToValuesList(0, colList.MinIndexCustom(col => col.distanceToController));
		}
	}

	/// <summary>
	/// Empties colList without calling SendIsGrounded, so isGrounded keeps its old value until the
	/// next recompute.
	/// </summary>
	public void Clear()
	{
		colList?.Clear();
		lastHitCollider = null;
	}

	/// <summary>
	/// Unlike Clear, parks every accepted collider in the retry list and then fires the ungrounded
	/// transition through SendIsGrounded.
	/// </summary>
	public void SafeClear()
	{
		// There is no increment: RemoveCollider deletes colList[i] on each pass, shifting the next
		// entry into index 0 until the list is empty.
		for (int i = 0; i < colList.Count;)
		{
			AddColliderToCheck(colList[i].col);
			RemoveCollider(colList[i]);
		}
		SendIsGrounded();
		lastHitCollider = null;
	}

	/// <summary>
	/// Drops null entries and entries whose collider was destroyed, and recomputes grounded state
	/// only when something was removed.
	/// </summary>
	public void CleanColList()
	{
		var cleaned = false;
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i] == null || colList[i].col == null)
			{
				colList.RemoveAt(i);
				// Step back so the element shifted into slot i is not skipped.
				i--;
				cleaned = true;
			}
		}
		if (cleaned)
		{
			SendIsGrounded();
		}
	}

	/// <summary>
	/// Scans the whole list for the smallest distanceToController rather than trusting index 0.
	/// With onlyOneWay, entries without a PlatformEffector2D are ignored, so the result can be null
	/// while colList is not empty.
	/// </summary>
	public ColliderInfo GetBestCol(bool onlyOneWay = false)
	{
		CleanColList();
		var list = colList;
		if (list != null && list.Count > 0)
		{
			var closestDist = float.MaxValue;
			ColliderInfo ret = null;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null)
				{
					if (onlyOneWay == false || list[i].effector != null)
					{
						if (list[i].distanceToController < closestDist)
						{
							closestDist = list[i].distanceToController;
							ret = list[i];
						}
					}
				}
			}
			return ret;
		}
		return null;
    }

    public List<ColliderInfo> GetAllColliders()
    {
        return colList;
    }

    /// <summary>
    /// Returns null instead of throwing for an out-of-range index.
    /// </summary>
    public ColliderInfo GetColAt(int index)
	{
		if (index < colList.Count && index >= 0)
		{
			return colList[index];
		}
		return null;
	}

	public ColliderInfo GetCol(Collider2D col)
	{
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].col == col)
			{
				return colList[i];
			}
		}
		return null;
	}

	public int ColCount()
	{
		return colList.Count;
	}

	public bool ContainsColliderInfo(ColliderInfo col)
	{
		return ContainsCollider(col.col);
	}

	/// <summary>
	/// True for colliders in colList or in ExcludeList; callers use it both to avoid duplicates and
	/// to skip excluded colliders.
	/// </summary>
	public bool ContainsCollider(Collider2D col)
	{
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].col == col)
			{
				return true;
			}
		}
		return ExcludeList.ContainsCustom(col);
	}

	/// <summary>
	/// Matches by transform, so any accepted collider on the given object counts.
	/// </summary>
	public bool ContainsTransform(Transform colTrans)
	{
		if (colList != null)
		{
			for (int i = 0; i < colList.Count; i++)
			{
				if (colList[i].col.transform == colTrans)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Exit path: removes the collider from the retry list, from ExcludeList and from colList,
	/// where RemoveCollider also returns its entry to the pool.
	/// </summary>
	public void RemoveColliderFromAllLists(Collider2D col)
	{
		RemoveColliderToCheck(col);
		ExcludeList.Remove(col);
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].col == col)
			{
				RemoveCollider(colList[i]);
				break;//pour etre sûr qu'on ne supprime pas 2 fois mais permet aussi d'économiser des itérations
			}
		}
		for (int i = 0;i<colliderToCheck.Count;i++) 
		{
			if (colliderToCheck[i].col == col)
			{
				RemoveCollider(colliderToCheck[i]);
				return;
			}
		}
	}

	/// <summary>
	/// Pools the entry and removes it from colList. If ground remains, it refreshes the FX info,
	/// brings the nearest entry to index 0 and derives IsOnOneWay from it; when colList becomes
	/// empty, fxInfo and IsOnOneWay keep their last values.
	/// </summary>
	void RemoveCollider(ColliderInfo col)
	{
		if (col == null) return;
		ExcludeList.Remove(col.col);
		RemoveColliderinfo(colList, col);
		if (colList.Count > 0)
		{
			UpdateFXInfo();
			SortClosestAtFirst();

			var _col = colList[0];
			if (_col != null)
			{
				IsOnOneWay = _col.effector && _col.effector.useOneWay;
			}
			else
			{
				IsOnOneWay = false;
			}
		}
	}

	/// <summary>
	/// Parks the collider unless an entry for it already exists; a timer of 0 makes it eligible at
	/// once for the distance pruning in CheckPreviousCollider.
	/// </summary>
	void AddColliderToCheck(Collider2D col)
	{
		if (!colliderToCheck.AnyCustom((collid) => collid.col == col))
		{
			var initCol = GetColliderinfoInstance();
			initCol.col = col;
			initCol.lastCollidedTime = 0;
			colliderToCheck.Add(initCol);
		}
	}

	/// <summary>
	/// Takes the first pooled instance, creating one if the pool is empty, and resets it before
	/// handing it out.
	/// </summary>
	ColliderInfo GetColliderinfoInstance()
	{
		if (colInfoPool.Count <= 0)
		{
			colInfoPool.Add(new ColliderInfo());
		}
		var newcolInfo = colInfoPool[0];//getfirst
		newcolInfo.Reset();
		colInfoPool.RemoveAt(0);//remove
		return newcolInfo;
	}

	/// <summary>
	/// The instance goes back to the pool, and the next GetColliderinfoInstance resets it, so
	/// callers must not keep using it after removal.
	/// </summary>
	void RemoveColliderinfo(List<ColliderInfo> me, int index)
	{
		colInfoPool.Add(me[index]);
		me.RemoveAt(index);
	}
	void RemoveColliderinfo(List<ColliderInfo> me, ColliderInfo toDelete)
	{
		colInfoPool.Add(toDelete);
		me.Remove(toDelete);
	}

	void RemoveColliderToCheck(Collider2D col)
	{
		if (col == null) return;
		if (colliderToCheck.Count > 0)
		{
			for (int i = 0; i < colliderToCheck.Count; i++)
			{
				if (colliderToCheck[i].col == col)
				{
					RemoveColliderinfo(colliderToCheck, i);
					return;
				}
			}
		}
	}

	void UpdateFXInfo()
	{
		fxInfo = colList.Count > 0 ? colList[0].col.GetComponentInParent<GroundFXInfo>() : null;
	}

	/// <summary>
	/// Ages contact timers by one physics step and stops each at zero or below, so a contact
	/// refreshed to twice fixedDeltaTime runs out after about two steps without a new touch.
	/// </summary>
	void UpdateCollidedTime()
	{
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].lastCollidedTime > 0f)
			{
				colList[i].lastCollidedTime -= Time.fixedDeltaTime;
			}
		}

		for (int i = 0; i < colliderToCheck.Count; i++)
		{
			if (colliderToCheck[i].lastCollidedTime > 0f)
			{
				colliderToCheck[i].lastCollidedTime -= Time.fixedDeltaTime;
			}
		}
	}

	/// <summary>
	/// Refreshes the timer of an already accepted collider so OnFixedUpdate does not treat it as
	/// stale; colliders that are not in colList are ignored.
	/// </summary>
	void AddToCollideThisFrameIfNeeded(Collider2D coll)
	{
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].col == coll)
			{
				colList[i].lastCollidedTime = Time.fixedDeltaTime * 2;
				break;
			}
		}
	}

	/// <summary>
	/// The reference direction for slope angles follows the surface walked on. On the roof it is
	/// down, so a flat ceiling gives an angle near zero; values not listed fall back to up.
	/// </summary>
	Vector2 VectorToTestAngleWith()
	{
		switch (controllerMovement.WalkOnWhat())
		{
			case (GroundControllerMovementData.WalkOn.Ground):
				return Vector2.up;
			case (GroundControllerMovementData.WalkOn.Roof):
				return Vector2.down;
			case (GroundControllerMovementData.WalkOn.WallLeft):
				return Vector2.right;
			case (GroundControllerMovementData.WalkOn.WallRight):
				return Vector2.left;
		}
		return Vector2.up;
	}

	/// <summary>
	/// Accepts a contact as ground when the circle overlaps it and its normal is within
	/// MaxSlopeAngle of VectorToTestAngleWith. Returns true only when an entry was added. Colliders
	/// ignored by the main physics collider, or with an invalid distance, are rejected, but the
	/// timer refresh at the end runs in every case.
	/// </summary>
	public bool AddColliderToList(Collider2D colParam)
	{
		if (colParam == null) return false;

		bool colW_slope = false;
		if (controllerMovement.MainPhysicColComp  &&
			!Physics2D.GetIgnoreCollision(colParam, controllerMovement.MainPhysicColComp))
		{
			var distPhysic = controllerMovement.MainPhysicColComp.Distance(colParam);
			var hit = myCol.Distance(colParam);
			if (distPhysic.isValid && hit.isValid)
			{
				// Flip the circle's contact normal into the upper half-plane so the angle does not
				// depend on which side the distance was measured from.
				var normal = (Vector2.Dot(hit.normal, Vector2.up) > 0) ? hit.normal : -hit.normal;
				var angle = normal.AngleBetweenVector2(VectorToTestAngleWith());
				// Only while nothing is ground yet, a steep circle normal is retried with the main
				// physics collider's normal, oriented along the character's up.
				if (colList.Count <= 0 && Mathf.Abs(angle) > MaxSlopeAngle)
				{
					normal = (Vector2.Dot(distPhysic.normal, controller.Transform.up) > 0) ? distPhysic.normal : -distPhysic.normal;
					angle = normal.AngleBetweenVector2(VectorToTestAngleWith());
				}

				var isAngleOkForNormalCol = Mathf.Abs(angle) < MaxSlopeAngle;

				var isConsideredOnTopForOneWay = false;
				// For a first contact at a bad angle, having the main collider's center inside the
				// collider also qualifies, but only when the collider carries a
				// PlatformEffector2D, as checked below.
				if(isAngleOkForNormalCol == false && colList.Count <= 0)
				{
					if(colParam.OverlapPoint(controllerMovement.MainPhysicColComp.GetCenter()))
					{
						isConsideredOnTopForOneWay = true;
					}
				}

				if (hit.isOverlapped &&
					(isAngleOkForNormalCol ||
					isConsideredOnTopForOneWay))
				{
					PlatformEffector2D effector = colParam.GetComponent<PlatformEffector2D>();
					if (isConsideredOnTopForOneWay == false || effector != null)
					{
						// When IsHeadHittingRoof(.1f) is true, the collider is added without
						// consulting OneWayCheck.
						if ((pattern && pattern.IsHeadHittingRoof(.1f)) || //empeche d'ajouter une col si on est en train de passer au travers et qu'on touche le roof
							OneWayCheck(colParam, distPhysic, effector))
						{
							var initCol = GetColliderinfoInstance();
							initCol.col = colParam;
							initCol.angle = angle;
							initCol.effector = effector;
							initCol.colDist = hit;
							// Only the vertical gap counts: with the controller at y=2 and the
							// closest point at y=1.5 this is 0.5, whatever the horizontal offset.
							initCol.distanceToController = Mathf.Abs(colParam.ClosestPoint(controller.Transform.position).y - controller.Transform.position.y);
							initCol.register = colParam.GetComponent<RegisterControllers>();
							// RegisterControllers may sit on the collider or on its attached
							// rigidbody's object; a non-null register is what
							// IsControllerOnPlatformMover looks for.
							if (initCol.register == null)
							{
								if (colParam.attachedRigidbody != null)
								{
									initCol.register = colParam.attachedRigidbody.GetComponent<RegisterControllers>();
								}
							}
							initCol.lastCollidedTime = Time.fixedDeltaTime * 2;
							initCol.normal = normal;
							initCol.similarForceComp = colParam.GetComponent<ApplySimilarForces>();
							colList.Add(initCol);
							lastHitCollider = colParam;
							colW_slope = true;

							// FX info and IsOnOneWay are set here only for the first entry; with
							// more entries, the SortClosestAtFirst call below decides index 0, and
							// those fields are next refreshed in RemoveCollider.
							if (colList.Count == 1)
							{
								UpdateFXInfo();
								if (effector != null)
								{
									IsOnOneWay = effector.useOneWay;
								}
								else
								{
									IsOnOneWay = false;
								}
							}
							SortClosestAtFirst();
						}
					}
				}
			}
		}
		AddToCollideThisFrameIfNeeded(colParam);
		return colW_slope;
	}

	//to override in 2D platformer for one way platform
	protected virtual bool OneWayCheck(Collider2D colParam, ColliderDistance2D hit, PlatformEffector2D currentPlatform)
	{
		// Passes colliders without an effector and effectors with useOneWay off; a one-way
		// platform passes only when oneWayCol.AllInside returns false for the contact point and
		// rotationalOffset.
		return currentPlatform == false || currentPlatform.useOneWay == false || !oneWayCol.AllInside(controllerMovement, colParam, hit.pointB, currentPlatform.rotationalOffset);
	}

	#region Check Previous Frame Collider
	/// <summary>
	/// Retries each parked contact. Accepted contacts move to colList and grounded state is
	/// recomputed at once; contacts whose timer ran out are re-measured and dropped once farther
	/// than three circle radii (radius 0.25 gives a 0.75 cutoff). Null or destroyed entries are
	/// dropped.
	/// </summary>
	public void CheckPreviousCollider()
	{
		if (colliderToCheck.Count == 0) return;//si previous colliding est vide, return

		for (int i = 0; i < colliderToCheck.Count; i++)//boucle sur les colliders touchés au frame précédent
		{
			if (colliderToCheck[i] != null && colliderToCheck[i].col != null)
			{
				if (AddColliderToList(colliderToCheck[i].col))//essaie de les rajouter dans la liste, si trouve un angle ok
				{
					SendIsGrounded();
					// AddColliderToList created its own colList entry, so the parked instance goes
					// back to the pool.
					RemoveColliderinfo(colliderToCheck, i);
					i--;
				}
				else if (colliderToCheck[i].lastCollidedTime <= 0)
				{
					UpdatePreviousColliderPhysicContactInfo(colliderToCheck[i]);
					if (colliderToCheck[i].colDist.isValid && colliderToCheck[i].colDist.distance > 3.0f * myCol.GetRadius())
					{
						RemoveColliderinfo(colliderToCheck, i);
						i--;
					}
				}
			}
			else
			{
				RemoveColliderinfo(colliderToCheck, i);
				i--;
			}
		}
	}

	/// <summary>
	/// Stores the latest angle and normal for CanMoveInAirAgainstWall. An ignored collision, an
	/// invalid distance or an exactly upward normal zero both fields, which that method skips.
	/// </summary>
	void UpdatePreviousColliderPhysicContactInfo(ColliderInfo colInfo)
	{
		ColliderDistance2D hit;
		bool check = false;
		if (!Physics2D.GetIgnoreCollision(colInfo.col, controllerMovement.MainPhysicColComp))
		{
			hit = myCol.Distance(colInfo.col);
			if (hit.isValid && hit.normal != Vector2.up)
			{
				var normaltest = (Vector2.Dot(hit.normal, controller.Transform.up) > 0) ? hit.normal : -hit.normal;
				var angle = normaltest.AngleBetweenVector2(VectorToTestAngleWith());

				colInfo.lastCollidedAngle = angle;
				colInfo.lastCollidedNormal = hit.normal;
				colInfo.colDist = hit;
				check = true;
			}
		}
		if (!check)
		{
			colInfo.lastCollidedAngle = 0;
			colInfo.lastCollidedNormal = Vector2.zero;
		}
	}

	/// <summary>
	/// Returns true whenever grounded, on accepted ground, or with no parked contacts. Otherwise a
	/// parked contact at or beyond MaxSlopeAngle blocks movement when Sign(normal.x) differs from
	/// Sign(-direction): normal.x -1 with direction -1 gives -1 against 1, so it returns false.
	/// </summary>
	public bool CanMoveInAirAgainstWall(float direction)
	{
		if (controllerMovement.GetIsGrounded() || colList.Count > 0 || colliderToCheck.Count == 0) return true;

		foreach (var colInfo in colliderToCheck)
		{
			if (colInfo.lastCollidedAngle != 0 || colInfo.lastCollidedNormal.y == 1)
			{
				if (Mathf.Abs(colInfo.lastCollidedAngle) >= MaxSlopeAngle && Mathf.Sign(colInfo.lastCollidedNormal.x) != Mathf.Sign(-direction))
				{
					return false;
				}
			}
		}
		return true;
	}
	#endregion

	/// <summary>
	/// FixedUpdate
	/// </summary>
	public void OnFixedUpdate()
	{
		// The count before pruning and demotion, so SendIsGrounded runs only when this step
		// changed colList's size.
		var previousCount = colList.Count;

		#region Removal of deactivated colliders
		// Prune every list of colliders that were destroyed, disabled, deactivated or moved off
		// the ground layer mask before anything measures them.
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i] == null || colList[i].col == null ||
				!colList[i].col.enabled ||
				!colList[i].col.gameObject.activeInHierarchy ||
				(1 << colList[i].col.gameObject.layer & (int)allData.CurrentData.groundLayer) == 0)
			{
				RemoveColliderinfo(colList, i);
				i--;
			}
		}

		for (int i = 0; i < ExcludeList.Count; i++)
		{
			var item = ExcludeList[i];
			// An excluded collider also leaves ExcludeList once the main physics collider no
			// longer ignores it.
			if (item == null || !item.enabled || !item.gameObject.activeInHierarchy ||
				(1 << item.gameObject.layer & (int)allData.CurrentData.groundLayer) == 0 ||
				!Physics2D.GetIgnoreCollision(item,controllerMovement.MainPhysicColComp))
			{
				ExcludeList.RemoveAt(i);
				i--;
			}
		}

		for (int i = 0; i < colliderToCheck.Count; i++)//boucle sur les colliders touchés au frame précédent
		{
			if (colliderToCheck[i] == null || colliderToCheck[i].col == null ||
				!colliderToCheck[i].col.gameObject.activeInHierarchy ||
				!colliderToCheck[i].col.enabled ||
				(1 << colliderToCheck[i].col.gameObject.layer & (int)allData.CurrentData.groundLayer) == 0)//au niveau du layer
			{
				RemoveColliderinfo(colliderToCheck, i);
				i--;
			}
		}
		#endregion

		// Clamp at exactly 0, because SendIsGrounded only calls OnGround when immunityTime == 0.
		if (immunityTime > 0)
		{
			immunityTime -= Time.fixedDeltaTime;
			if (immunityTime < 0)
			{
				immunityTime = 0;
			}
		}

		//cheapupdate to update colliding for physic frame using flags
		if (allData.CurrentData.cheapUpdate == false)
		{
			// With cheapUpdate set, only the pruning above runs: contacts are never demoted,
			// retried, re-measured or aged, and grounded state follows size changes alone.
			if (controllerMovement.MainPhysicColComp)
			{
				for (int i = 0; i < colList.Count; i++)
				{
					// An accepted collider is demoted to the retry list when its collision is
					// ignored, its timer is negative, or oneWayCol tracks it; nothing is demoted
					// while any accepted ground carries the MovingPlatform tag.
					var ignoreCol = Physics2D.GetIgnoreCollision(colList[i].col, controllerMovement.MainPhysicColComp);
					var timeIsUp = colList[i].lastCollidedTime < 0;
					var isOneWaySet = oneWayCol && oneWayCol.ContainsCol(colList[i].col);
					if (ignoreCol ||  //force le actuellement collidé à tj respecter les positions relatives avec le ignore pour l'amener dans update prevcollider qui le valide ou pas
						timeIsUp ||
						isOneWaySet)
					{
						if(!IsOnMovingPlatform())
						{
							AddColliderToCheck(colList[i].col);
							// Also removes the collider from ExcludeList so the exclusion stops
							// offsetting colList's count in SendIsGrounded.
							var excludeColCheck = ExcludeList.IndexOfCustom(colList[i].col);
							if(excludeColCheck >= 0)
							{
								ExcludeList.RemoveAt(excludeColCheck);
                            }
							RemoveColliderinfo(colList, i);
							i--;
						}
					}
				}
			}

			if (previousCount != colList.Count)
			{
				SendIsGrounded();
			}

			//on update aussi si je tiens a quelque chose qui est sur une plateform mvt
			IsOnPlatformMover = false;
			// True whenever any accepted collider has a RegisterControllers component.
			if (IsControllerOnPlatformMover())
			{
				IsOnPlatformMover = true;
				bool doUpdate = false;
				previousCount = colList.Count;
				for (int i = previousCount - 1; i >= 0; i--)
				{
					if (colList[i] == null || colList[i].col == null)
					{
						RemoveColliderinfo(colList, i);
					}
					else
					{
						doUpdate = doUpdate || ManageUnstablePlatforms(i);
					}
				}
			}
			// Parked contacts are retried before angles are refreshed and timers are aged, so
			// contacts accepted this step go through both; the final sort restores the nearest
			// entry at index 0 after the removals.
			CheckPreviousCollider();
			UpdateColliderAngles(controllerMovement.MainPhysicColComp);//we need to update angles when on moving platform, to avoid climb wall
			UpdateCollidedTime();
			SortClosestAtFirst();
		}
		else
		{
			if (previousCount != colList.Count)
			{
				SendIsGrounded();
			}
		}
	}

	/// <summary>
	/// Throttled: re-measures at most once per random interval between 0.75 and 1 times
	/// updateEvery, so updateEvery 0.2 gives 0.15 to 0.2 between passes, and the step that
	/// decrements the timer skips the check.
	/// </summary>
	void UpdateColliderAngles(Collider2D colliderPhys)
	{
		if (nextUpdate > 0)
		{
			nextUpdate -= Time.fixedDeltaTime;
			return;
		}
		else
		{
			nextUpdate = UnityEngine.Random.Range(.75f * allData.CurrentData.updateEvery, allData.CurrentData.updateEvery);
		}
		var deleteCount = 0;
		for (int i = 0; i < colList.Count; i++)
		{
			ClassicGroundAngleCheck(colliderPhys, ref deleteCount, ref i);
		}
		if (deleteCount > 0)
		{
			SendIsGrounded();
		}
	}

	/// <summary>
	/// Re-measures one accepted collider with both the ground circle and the main physics collider;
	/// i is passed by ref so a removal steps the caller's loop back. A contact that no longer
	/// overlaps the circle, or that is at or beyond MaxSlopeAngle, is parked; otherwise its normal,
	/// angle, distance and vertical gap are refreshed.
	/// </summary>
	void ClassicGroundAngleCheck(Collider2D colliderPhys, ref int deleteCount, ref int i)
	{
		var hit = colliderPhys.Distance(colList[i].col);
		var colliderHit = myCol.Distance(colList[i].col);
		if (hit.isValid && colliderHit.isValid)
		{
			// fromTransformUp chooses between the character's up and world up for orienting the
			// normal.
			var normaltest = (Vector2.Dot(colliderHit.normal, allData.CurrentData.fromTransformUp ? controller.Transform.up : Vector3.up) > 0) ? colliderHit.normal : -colliderHit.normal;
			var angle = normaltest.AngleBetweenVector2(VectorToTestAngleWith());
			if (Mathf.Abs(angle) > MaxSlopeAngle)
			{
				// A steep circle normal falls back to the physics collider's normal only when that
				// contact point is at or below the collider's center, meaning the surface lies
				// under the body.
				if (hit.pointB.y <= colliderPhys.bounds.center.y)//point B et celui du allcollider du char
				{
					normaltest = (Vector2.Dot(hit.normal, allData.CurrentData.fromTransformUp ? controller.Transform.up : Vector3.up) > 0) ? hit.normal : -hit.normal;
					angle = normaltest.AngleBetweenVector2(VectorToTestAngleWith());
				}
			}
			if (!colliderHit.isOverlapped || Mathf.Abs(angle) >= MaxSlopeAngle)
			{
				deleteCount++;
				AddColliderToCheck(colList[i].col);
				RemoveCollider(colList[i]);
				i--;
			}
			else
			{
				colList[i].normal = normaltest;
				colList[i].angle = angle;
				colList[i].colDist = colliderHit;
				colList[i].distanceToController = Mathf.Abs(colList[i].col.ClosestPoint(controller.Transform.position).y - controller.Transform.position.y);
			}
		}
	}

	/// <summary>
	/// Type label of the nearest ground's GroundFXInfo, or "Default" when none was found.
	/// </summary>
	public string GetGroundType()
	{
		if (!fxInfo)
		{
			return "Default";
		}
		return fxInfo.type;
	}

	/// <summary>
	/// Any accepted collider that has a RegisterControllers component counts.
	/// </summary>
	bool IsControllerOnPlatformMover()//flag par le registercontroller
	{
		bool ret = false;
		for (int j = colList.Count - 1; j >= 0; j--)
		{
			if (colList[j].register != null)
			{
				ret = true;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Tag test on accepted ground; while it holds, OnFixedUpdate keeps contacts from being
	/// demoted.
	/// </summary>
	bool IsOnMovingPlatform()
	{
		for (int i = 0; i < colList.Count; i++)
		{
			if (colList[i].col.gameObject.CompareTag("MovingPlatform"))
			{
				return true;
			}
		}
		return false;
	}

	bool ManageUnstablePlatforms(int i)
	{
		return false;
	}

	/// <summary>
	/// Disables the ground circle for one physics step, then re-enables it and casts at once, so
	/// grounding is rebuilt from a fresh cast rather than from enter callbacks.
	/// </summary>
	public void ResetMyCol()//When returing from bubble, force the char to avoid the ground colliding when taking off
	{
		myCol.enabled = false;
		//next frame
		MagicUtility.RunAfterOneFixedFrame(() =>
		{
			myCol.enabled = true;
			CheckOnceGrounded();
			return;
		});
	}

	/// <summary>
	/// Grounded means colList holds more entries than ExcludeList: 2 accepted and 1 excluded is
	/// grounded, 1 and 1 is not. While GrabCorner is active, a not-grounded result is discarded
	/// entirely, so isGrounded and the animator stay as they were.
	/// </summary>
	public void SendIsGrounded()
	{
		if (controller != null && colList != null)
		{
			var check = colList.Count - ExcludeList.Count > 0;
			if (stateMachine && stateMachine.IsStateActive("GrabCorner") && !check)
			{
				return;
			}
			var previous = isGrounded;
			isGrounded = check;
			if (isGrounded)
			{
				if (!previous)
				{
					OnTouchGround?.Invoke();
					// OnGround is skipped during immunity, while StickOnWall is active, or when no
					// state machine is linked.
					if (allData.CurrentData && immunityTime == 0 && stateMachine && !stateMachine.IsStateActive("StickOnWall"))
					{
						allData.CurrentData.OnGround(this);
					}
					// The landing animation is suppressed while a jump is in progress; isJumping
					// is cleared only when a JumpController exists.
					if ((!jumpManager || !jumpManager.IsJumping)  && anim)
					{
						if (jumpManager)
						{
							anim.SetBool(AnimToHashCode.isJumping, false);
						}
						if (TriggerLandingAnimOnGrounded)
						{
							anim.SetTriggerAndReset(AnimToHashCode.landing, Time.deltaTime * 2f);
						}
					}

				}
			}
			else if (!isGrounded && previous)
			{
				// The leave-ground side effects run only on the true-to-false transition.
				OnLeaveGround?.Invoke();
				if (jumpManager)
				{
					jumpManager.OnNotGroundedAnymore();
				}
				if (cornerTrigger)
				{
					cornerTrigger.OnNotGroundedAnymore();
				}
				if (anim && TriggerLandingAnimOnGrounded)
				{
					anim.ResetTrigger(AnimToHashCode.landing);
				}
			}
			if (anim)
			{
				anim.SetBool(AnimToHashCode.isGrounded, isGrounded);
			}
		}
	}

	/// <summary>
	/// Entry point for new contacts. While sticking on a wall without upward input, the collider is
	/// first force-ignored by the one-way handler for .3f. Unknown colliders on the ground layer
	/// are then either accepted or parked; known or off-layer ones only refresh a timer, which
	/// affects colliders already in colList.
	/// </summary>
	public void OnTriggerEnter2D(Collider2D coll)
	{
		if (myCol.enabled == false || coll.isTrigger) return;

		if (this.stateMachine != null &&
			this.stateMachine.IsStateActive("StickOnWall") &&
			inputHandler &&
			inputHandler.GenericData.Vertical <= 0)
		{
			oneWayCol.ForceIgnore(coll, .3f);
		}
		if (!ContainsCollider(coll) && (1 << coll.gameObject.layer & (int)allData.CurrentData.groundLayer) != 0)
		{
			if (AddColliderToList(coll))
			{
				SendIsGrounded();
			}
			else
			{
				AddColliderToCheck(coll);
			}
		}
		else
		{
			AddToCollideThisFrameIfNeeded(coll);
		}
	}
	/// <summary>
	/// Collisions reuse the trigger path with the other collider.
	/// </summary>
	public void OnCollisionEnter2D(Collision2D coll) => OnTriggerEnter2D(coll.collider);

	/// <summary>
	/// Exit removes the collider from every list and recomputes grounded state immediately.
	/// </summary>
	public void OnTriggerExit2D(Collider2D coll)
	{
		RemoveColliderFromAllLists(coll);
		SendIsGrounded();
	}
	public void OnCollisionExit2D(Collision2D coll) => OnTriggerExit2D(coll.collider);


	#endregion

	/// <summary>
	/// Pooled per-contact record shared by colList and colliderToCheck; lastCollidedTime is a
	/// countdown refreshed on touch, and lastCollidedAngle and lastCollidedNormal are filled only
	/// for parked contacts.
	/// </summary>
	public class ColliderInfo
	{
		public Collider2D col;
		public PlatformEffector2D effector;
		public float angle;
		public ColliderDistance2D colDist;
		public float distanceToController;
		public RegisterControllers register;
		public Vector2 normal;
		public float lastCollidedTime;
		public ApplySimilarForces similarForceComp;
		public float lastCollidedAngle;
		public Vector2 lastCollidedNormal = Vector2.zero;

		/// <summary>
		/// Called by GetColliderinfoInstance on every reuse; colDist is the one field left
		/// unchanged.
		/// </summary>
		public void Reset()
		{
			col = null;
			effector = null;
			angle = 0;
			distanceToController = 0;
			register = null;
			normal.x = 0;
			normal.y = 0;
			lastCollidedTime = 0;
			similarForceComp = null;
			lastCollidedNormal.x = 0;
			lastCollidedNormal.y = 0;
			lastCollidedAngle = 0;
		}
	}

	/// <summary>
	/// Non-generic subclasses give the generic flag containers concrete types that Unity can
	/// serialize.
	/// </summary>
	[Serializable]
	public class Couple : FlagDataCouple<GroundCheckData>
	{

	}
	[Serializable]
	public class CustomFlagToData : FlagToDataList<GroundCheckData, Couple>
	{

	}


	/// <summary>
	/// Fills each unassigned reference from the controller's children, except myCol, which comes
	/// from this object; values already assigned are kept.
	/// </summary>
	protected override void LinkAllDependencies()
	{
		if (controllerMovement == null)
		{
			controllerMovement = controller.GetComponentInChildren<BaseControllerMovement>();
		}
		if (myCol == null)
		{
			myCol = GetComponent<CircleCollider2D>();
		}
		if (jumpManager == null)
		{
			jumpManager = controller.GetComponentInChildren<JumpController>();
		}
		if (oneWayCol == null)
		{
			oneWayCol = controller.GetComponentInChildren<OneWayColliderHandler>();
		}
		if (stateMachine == null)
		{
			stateMachine = controller.GetComponentInChildren<Magic.StateMachine.StateMachine>();
		}
		if (anim == null)
		{
			anim = controller.GetComponentInChildren<ControllerAnimation>();
		}
		if (inputHandler == null)
		{
			inputHandler = controller.GetComponentInChildren<GenericInputHandler>();
		}
		if (pattern == null)
		{
			pattern = controller.GetComponentInChildren<PatternDetector>();
		}
		if (cornerTrigger == null)
		{
			cornerTrigger = controller.GetComponentInChildren<CornerTriggerHandler>();
		}
	}

	/// <summary>
	/// Switches CurrentData to match the flags, so the slope limit, ground layer and update mode
	/// change on the next check.
	/// </summary>
	public void SetThisFlags(List<Flag> flags)
	{
		allData.RefreshCurrentDataFromFlags(flags);
	}

	/// <summary>
	/// Drops accepted ground only; the retry list and ExcludeList persist, and isGrounded is not
	/// recomputed.
	/// </summary>
	public void OnDisableBehavior()
	{
		Clear();
	}

	#region UnityEvents

	/// <summary>
	/// Additive: two calls with 0.5 give 1 of immunity, counted down in OnFixedUpdate.
	/// </summary>
	public void AddImmunityTime(float addTime)
	{
		immunityTime += addTime;
	}

	#endregion

}

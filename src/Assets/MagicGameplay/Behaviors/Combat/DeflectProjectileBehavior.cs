/*
 * Deflects projectiles that touch this controller's collider. While the behaviour is enabled, it
 * listens to the colliding enumerator's collision and trigger events. Each event works out a
 * normal and passes it to Deflect. Deflect finds the touching controller's ProjectileBehavior and
 * turns it according to the data's deflect type. Afterwards the projectile's collider may be
 * switched off for a while, its speed scaled and its fight collider handed to this fight
 * component, and then the configured game actions run. When the data requires it, nothing happens
 * unless isDeflectActive is true.
 */
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Detect when this object is colliding on Player and projectiles
/// </summary>
public class DeflectProjectileBehavior : MagicBehavior, IOnEnable, IOnDisable
{
	public CollidingEnumerator collidingEnumerator;
	public FightComponent fight;
	public ControllerMovement move;

	public DeflectProjectileData data;

	/// <summary>
	/// Only consulted when data.deflectStatusNeedtoBeActivated is true; otherwise deflection is
	/// always on.
	/// </summary>
	public bool isDeflectActive { get; set; }

	public void OnEnableBehavior()
	{
		// These subscriptions must match the removals in OnDisableBehavior, or a disabled
		// behaviour would keep deflecting and handlers would stack up on each re-enable.
		collidingEnumerator.StartCollisionEvent += OnDetectionCollision;
		collidingEnumerator.StartCollidingEvent += OnDetectionTrigger;
	}

	public void OnDisableBehavior()
	{
		collidingEnumerator.StartCollisionEvent -= OnDetectionCollision;
		collidingEnumerator.StartCollidingEvent -= OnDetectionTrigger;
	}

	private void OnDetectionCollision(Collision2D collision)
	{
		if (data.deflectStatusNeedtoBeActivated && !isDeflectActive)
			return;

		// The collision may report either side as its collider, so the one that is not our own
		// collider is taken as the projectile.
		Collider2D otherCol = collision.collider == collidingEnumerator.MyCol ? collision.otherCollider : collision.collider;
		// The first contact is used both for the collider normal and as the point handed to the
		// deflect actions.
		Deflect(otherCol, GetNormalFromCollision(collision), collision.GetContact(0));
	}

	private void OnDetectionTrigger(GameObject obj, Collider2D collider)
	{
		if (data.deflectStatusNeedtoBeActivated && !isDeflectActive)
			return;
		// A contact of two solid colliders is a collision, deflected once by OnDetectionCollision
		if (collidingEnumerator.onCollision && !collider.isTrigger && !collidingEnumerator.MyCol.isTrigger)
			return;

		// Triggers carry no contact normal, so here the normal always comes from the two
		// controllers' centres whatever data.normalType says, and the contact point stays default.
		Vector2 normal = GetNormalFromControllerToController(obj.transform.position, obj.GetComponentInParent<MagicCustomController>());
		Deflect(collider, normal);
	}


	private void Deflect(Collider2D collider, Vector2 normal, ContactPoint2D contactPoint = default)
	{
		// A null collider yields a null controller and an early return.
		MagicCustomController otherController = collider?.gameObject.GetComponentInParent<MagicCustomController>();

		if (otherController == null)
			return;

		ProjectileBehavior projectile = null;
		// A controller counts as a projectile only if it has a ProjectileBehavior, and
		// canBeDeflected lets it opt out.
		otherController.TryGetSpecificBehavior(ref projectile);
		if (projectile == null || !projectile.canBeDeflected)
			return;

		switch (data.deflectType)
		{
			case DeflectProjectileData.DeflectType.ProjectileDecideNewDirection:
			// Any unlisted value falls back to letting the projectile pick its own new direction.
			default:
				LetProjectileDecideDeflect(otherController);
				break;
			case DeflectProjectileData.DeflectType.Reflect:
				ReflectProjectile(otherController, normal);
				break;
			case DeflectProjectileData.DeflectType.Random:
				RandomDeflect(otherController, normal);
				break;
			case DeflectProjectileData.DeflectType.ReflectAndRandom:
				RandomDeflect(otherController, normal, true);
				break;
		}

		// Disable bullet collider after deflect
		DisableColliderAfterDeflect(collider);
		// Change the speed of the deflected bullet
		AffectDeflectedElementSpeed(otherController);
		// Change owner of the fight component
		ChangeProjectileOwner(otherController);

		// The actions receive this fight component, the owning controller and the contact point,
		// which is default for trigger deflections.
		if (data.ToDoOnDeflect != null)
			GameActionExtensions.Execute(data.ToDoOnDeflect, null, null, fight, controller, contactPoint, null, null);
	}

	private void LetProjectileDecideDeflect(MagicCustomController projectile)
	{
		BaseControllerMovement move = null;
		if (projectile.TryGetSpecificBehavior(ref move))
		{
			// The projectile's own movement decides the new direction; the normal is ignored in
			// this mode.
			move.DeflectProjectile();
		}
	}

	private void ReflectProjectile(MagicCustomController projectile, Vector3 normal)
	{
		IDirectionChanger dirChanger = projectile.GetComponentInChildren<IDirectionChanger>();
		if (dirChanger != null)
		{
			// The direction is mirrored about the normal: moving (1,-1) against normal (0,1)
			// becomes (1,1).
			Vector3 reflectVect = Vector3.Reflect(dirChanger.GetDirection(), normal);
			dirChanger.ChangeDirection(reflectVect);
		}
	}

	private void RandomDeflect(MagicCustomController projectile, Vector3 normal, bool reflect = false)
	{
		IDirectionChanger dirChanger = projectile.GetComponentInChildren<IDirectionChanger>();
		if (dirChanger != null)
		{
			Vector3 dir = dirChanger.GetDirection();
			// The offset is drawn within ±angleRangeRandom, so 30 gives any value from -30 to 30.
			float angle = Random.Range(-data.angleRangeRandom, data.angleRangeRandom);

			if (reflect)
				dir = Vector3.Reflect(dir, normal);

			// Rebuilds the vector from its angle plus the offset, then rescales it by the old
			// magnitude, so only the heading changes.
			dir = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(dir, true) + angle) * dir.magnitude;
			dirChanger.ChangeDirection(dir);
		}
	}

	private Vector2 GetNormalFromCollision(Collision2D col)
	{
		Vector2 normal;

		switch (data.normalType)
		{
			case DeflectProjectileData.NormalType.ColliderNormal:
			default:
				normal = col.GetContact(0).normal;
				break;

			case DeflectProjectileData.NormalType.ControllerToController:
				normal = GetNormalFromControllerToController(col.gameObject.transform.position, col.gameObject.GetComponentInParent<MagicCustomController>());
				break;
		}

		return normal;
	}

	private Vector2 GetNormalFromControllerToController(Vector3 projCenter, MagicCustomController projController)
	{
		// Starts from this controller's transform; a ControllerMovement centre replaces it unless
		// that centre is Vector3.zero, which is treated as having no centre.
		Vector2 otherPosition = controller.Transform.position;
		if (move)
		{
			Vector3 otherController = move.GetControllerCenter();
			if (otherController != Vector3.zero)
			{
				otherPosition = otherController;
			}
		}

		// Likewise, the projectile's ControllerMovement centre overrides the transform position
		// when present.
		Vector2 projPosition = projCenter;
		ControllerMovement projCollider = null;
		projController?.TryGetSpecificBehavior(ref projCollider);
		if (projCollider != null)
		{
			projPosition = projCollider.GetControllerCenter();
		}

		// Points from this controller to the projectile: self at (0,0) and projectile at (3,4)
		// give (0.6,0.8). Equal positions give a zero vector.
		return (projPosition - otherPosition).normalized;
	}

	private void DisableColliderAfterDeflect(Collider2D collider)
	{
		// A zero or negative duration leaves the collider untouched; otherwise the collider is
		// re-enabled after disableProjColFor via RunAfter.
		if (data.disableProjColFor > 0)
		{
			collider.enabled = false;
			MagicUtility.RunAfter(() =>
			{
				collider.enabled = true;
			}, data.disableProjColFor, true, "");
		}
	}

	private void AffectDeflectedElementSpeed(MagicCustomController controllerCollider)
	{
		// A ratio of exactly 1 skips the lookup. A ratio of 0.5 halves GlobalMoveMultiplier, and
		// repeated deflections compound.
		if (data.speedRatioBulletAfterDeflect != 1)
		{
			BaseControllerMovement projMove = null;
			if (controllerCollider.TryGetSpecificBehavior(ref projMove))
			{
				projMove.GlobalMoveMultiplier *= data.speedRatioBulletAfterDeflect;
			}
		}
	}

	private void ChangeProjectileOwner(MagicCustomController controllerCollider)
	{
		if (data.changeFightColliderOwnerToPlayer)
		{
			FightCollider fCollider = null;
			if (controllerCollider.TryGetSpecificBehavior(ref fCollider))
				fCollider.ChangeFightComponent(fight);
		}
	}

	protected override void LinkAllDependencies()
	{
		// Fills only references left unassigned, searching the controller's children.
		if (move == null)
			move = controller.GetComponentInChildren<ControllerMovement>();
		if (fight == null)
			fight = controller.GetComponentInChildren<FightComponent>();
	}
}

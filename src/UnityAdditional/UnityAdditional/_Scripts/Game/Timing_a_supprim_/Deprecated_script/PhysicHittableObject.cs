/*
 * Pushes the Rigidbody2D on this object or a parent when a collider on a layer in mask enters this
 * trigger, optionally only for one tag. GetHitDir picks the push direction from hitForceType. The
 * push is either a single impulse passed to MagicUtility.RunNextFrame or a force shaped by
 * forceCurve over time through a MagicAnimation coroutine. Start must find both the rigidbody and
 * this object's collider, or hits are ignored.
 */
using System;
using System.Collections.Generic;

using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Events;

using Sirenix.OdinInspector;
using Magic.Visual;


[RequireComponent(typeof(Collider2D))]
[Obsolete]
public class PhysicHittableObject : MonoBehaviour
{
    public List<string> FxReferences
    {
        get
        {
            return new List<string> { "" };
        }
        set { }
    }
    
    /// <summary>
    /// How GetHitDir picks the direction; normalizedOffset bends the centre-based cases, and
    /// AbsoluteMove uses it alone.
    /// </summary>
    public enum HitForceType
    {
        ColliderCenter,
        PlayerCenter,
        ComputeContact,
        AbsoluteMove
    }
    public HitForceType hitForceType;

    public LayerMask mask;
    public float forceOnHit = 50.0f;
    public float time = 1.0f;

    public bool useCurveAndTime = false;
    public AnimationCurve forceCurve;
    public Rigidbody2D myRigid;

    public MagicAsset fxToSpawn = default;

	public Vector2 normalizedOffset = Vector2.zero;

	public bool removeKinematicOnHit = true;

	public bool resetVelocityOnHit = false;

	public bool onlyTag = false;

	public string tagToTest;

	Collider2D myCol = default;


    /// <summary>
    /// A rigidbody set in the inspector is kept; otherwise one is searched in parents.
    /// </summary>
    private void Start()
    {
        if(myRigid == null)
        {
            myRigid = GetComponentInParent<Rigidbody2D>();
        }
        myCol = GetComponent<Collider2D>();
    }
    public void OnTriggerEnter2D(Collider2D other)
    {
        // Layer test: layer 8 gives bit 256, which must be set in mask.value.
        if (myRigid && myCol && ((((1 << other.gameObject.layer) & mask.value) != 0)))
        {
			if(!onlyTag || other.CompareTag(tagToTest))
			{
				
				// Kinematic bodies ignore forces, so the body is made dynamic before the push.
				if (removeKinematicOnHit)
				{

					myRigid.isKinematic = false;
				}
				Vector2 hitDir = GetHitDir(other);
				// Clearing velocity first makes the push replace the current motion instead of
				// adding to it.
				if (resetVelocityOnHit)
				{
					myRigid.velocity = Vector2.zero;
				}
				if (useCurveAndTime)
				{
					StartCoroutine(MagicAnimation.ApplyForce(myRigid, forceOnHit * hitDir, time, forceCurve));
				}
				else
				{
					MagicUtility.RunNextFrame(() =>
					{
						myRigid.AddForce(forceOnHit * hitDir, ForceMode2D.Impulse);
					});
				}

				if (fxToSpawn != null)
				{
					Vector3 hit = myCol.GetCenter() - hitDir.normalized * myCol.bounds.extents.x;
				}
			}

		}
    }


    
    /// <summary>
    /// Returns a unit vector, except for AbsoluteMove, whose offset is returned as set, so its
    /// length scales forceOnHit.
    /// </summary>
    public Vector2 GetHitDir(Collider2D other)
    {
        Vector2 hitDir = Vector2.zero;
		
		switch (hitForceType)
        {
            case HitForceType.ColliderCenter:
                {

					// Points from the other collider's centre to this one, then bends by the
					// offset: (1,0) with offset (0,1) becomes about (0.707, 0.707).
					Vector2 dir = myCol.GetCenter() - other.GetCenter();
					dir = dir.normalized + normalizedOffset;
					hitDir = dir.normalized;
				}
                break;
            case HitForceType.PlayerCenter:
                {
                    FightCollider fdm = other.GetComponent<FightCollider>();

					ControllerMovement ctrlMove = null;

					// Uses the controller centre of the fighter that owns the entering collider;
					// any missing link falls back to collider centres.
					if (fdm != null && fdm.CurrentFightComponent != null && fdm.CurrentFightComponent.controller != null && fdm.CurrentFightComponent.controller.TryGetSpecificBehavior<ControllerMovement>(out ctrlMove))
                    {
                        Vector2 dir = myCol.GetCenter() - (Vector2)ctrlMove.GetControllerCenter();
						dir = dir.normalized + normalizedOffset;
						hitDir = dir.normalized;
                    }
                    else
                    {
						Vector2 dir = myCol.GetCenter() - other.GetCenter();
						dir = dir.normalized + normalizedOffset;
						hitDir = dir.normalized;
					}
                }
                break;
            case HitForceType.ComputeContact:
                {
                    ColliderDistance2D dist = myCol.Distance(other);
                    if(dist.isValid)
                    {
                        // From the nearest point on this collider toward the nearest point on the
                        // other; no offset is added on this path.
                        hitDir = dist.pointB - dist.pointA;
                    }
                    // Invalid or coincident points fall back to the centre-based direction.
                    if(hitDir == Vector2.zero)
                    {
						Vector2 dir = myCol.GetCenter() - other.GetCenter();
						dir = dir.normalized + normalizedOffset;
						hitDir = dir.normalized;
					}
					hitDir.Normalize();
                }
                break;

            case HitForceType.AbsoluteMove:
				{
					hitDir = normalizedOffset;
                }
				break;
			default:
				break;
		}
		
        return hitDir;

    }

}

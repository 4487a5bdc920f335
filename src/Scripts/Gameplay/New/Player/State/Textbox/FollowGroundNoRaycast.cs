/*
 * Each late update places this object on a ground-following mover. When the mover is grounded the
 * object goes to its position; when airborne it keeps the mover's x but takes the y of the nearest
 * ground point. Its rotation is smoothed towards the mover's average surface angle, and that angle
 * also becomes the start rotation of every child particle system.
 */
using CYVATRA;
using System.Collections.Generic;
using UnityEngine;

public class FollowGroundNoRaycast : MonoBehaviour, INeedTransform
{
    public GroundControllerMovement controllerToFollow;
    public bool followRotation = true;
    public Vector3 offset = Vector3.zero;
    public float smoothRotation = 15;
    private float normalZValue;
    private Vector2 closestPointOnCollider;

    List<ParticleSystem> emitters = new List<ParticleSystem> ();

    public void Awake()
    {
        // The initial local z is reused as the z position while the mover is airborne.
        normalZValue = transform.localPosition.z;
        this.GetComponentsInChildren<ParticleSystem>(emitters);
    }
    
    public void LateUpdate()
    {
        if (this.controllerToFollow == null)
        {
            return;
        }
        // NaN and -1 mean no usable angle, so the rotation is left as it is.
        if (this.followRotation && !float.IsNaN(this.controllerToFollow.LastAverageAngle) && this.controllerToFollow.LastAverageAngle != -1f)
        {
            float angle = this.controllerToFollow.LastAverageAngle;
            // Negative angles are wrapped into 0–360 before the conversion to radians for
            // particles, e.g. -30 becomes 330.
            if (angle < 0f)
            {
                angle = 360f + angle;
            }
            // The lerp covers a fixed fraction of the remaining turn each frame: a fixed step of
            // 0.02 with smoothRotation 15 gives 0.3.
            base.transform.rotation = Quaternion.Lerp(base.transform.rotation, Quaternion.Euler(0f, 0f, this.controllerToFollow.LastAverageAngle), Time.fixedDeltaTime * this.smoothRotation);

            // Apply rotation to all particle emitters
            ApplyRotationToParticleEmitters(angle * Mathf.Deg2Rad);  // Convert to radians
        }
        ColliderDistance2D groundDistance = this.controllerToFollow.LastHitToGround;
        if (groundDistance.isValid)
        {
            closestPointOnCollider = groundDistance.pointB;
            if (this.controllerToFollow.GetIsGrounded())
            {
                base.transform.position = controllerToFollow.GetPosition();
            }
            else
            {
                base.transform.position = new Vector3(controllerToFollow.GetPosition().x, this.closestPointOnCollider.y, normalZValue);
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(closestPointOnCollider , 0.5f);   
    }

    private void ApplyRotationToParticleEmitters(float rotation)
    {
        foreach (ParticleSystem emitter in emitters)
        {
            var main = emitter.main;
            main.startRotation = new ParticleSystem.MinMaxCurve(rotation);
        }
    }

    /// <summary>
    /// The mover is searched for among the given transform's children.
    /// </summary>
    void INeedTransform.SetNeededTransform(Transform t)
    {
        this.controllerToFollow = t.GetComponentInChildren<GroundControllerMovement>();
    }

    /// <summary>
    /// A zero offset is ignored, so the current offset is kept.
    /// </summary>
    void INeedTransform.SetOffset(Vector3 offset)
    {
        if (offset == Vector3.zero)
        {
            return;
        }
        this.offset = offset;
    }
}

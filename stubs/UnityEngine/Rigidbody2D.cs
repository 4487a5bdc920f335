// Stand-in for UnityEngine's Rigidbody2D, Joint2D, PlatformEffector2D, PhysicsMaterial2D and the 2D body enums (Unity engine, not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public sealed class PhysicsMaterial2D : Object
    {
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public class PlatformEffector2D : Behaviour
    {
        public bool useOneWay { get; set; } = true;
        public float rotationalOffset { get; set; }
    }

    public sealed class Rigidbody2D : Component
    {
        Vector2 force;
        float torque;
        Vector2? moveTo;
        float? rotateTo;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        public RigidbodyConstraints2D constraints { get; set; }
        /// <summary>
        /// Interpolation is only stored here: the transform is not smoothed between steps as Unity
        /// does.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        float Angle
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value - Angle) * transform.rotation;
        }

        // Both moves happen at the next simulation step, as Unity does.
        public void MovePosition(Vector2 position) => moveTo = position;

        public void MoveRotation(float angle) => rotateTo = angle;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                velocity += force / Mass;
            }
            else
            {
                this.force += force;
            }
        }

        // The body's inertia is taken as its mass.
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocity += torque / Mass * Mathf.Rad2Deg;
            }
            else
            {
                this.torque += torque;
            }
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - position;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-w * r.y, w * r.x);
        }

        public int GetContacts(ContactFilter2D contactFilter, List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (c.attachedRigidbody == this)
                {
                    Physics2D.ContactsOf(c, contacts, contactFilter);
                }
            }
            return contacts.Count;
        }

        float Mass => mass > 0f ? mass : 1f;

        internal void Step(float dt)
        {
            if (simulated && bodyType != RigidbodyType2D.Static)
            {
                if (bodyType == RigidbodyType2D.Dynamic)
                {
                    velocity = (velocity + (Physics2D.gravity * gravityScale + force / Mass) * dt) / (1f + drag * dt);
                    // Torque from AddTorque is divided by mass as if it were inertia here, whereas
                    // Unity divides by the body's rotational inertia.
                    angularVelocity += torque / Mass * Mathf.Rad2Deg * dt;
                }
                if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
                {
                    velocity = new Vector2(0f, velocity.y);
                }
                if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
                {
                    velocity = new Vector2(velocity.x, 0f);
                }
                if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0)
                {
                    angularVelocity = 0f;
                }
                position = moveTo ?? position + velocity * dt;
                if (rotateTo.HasValue || angularVelocity != 0f)
                {
                    Angle = rotateTo ?? Angle + angularVelocity * dt;
                }
            }
            force = Vector2.zero;
            torque = 0f;
            moveTo = null;
            rotateTo = null;
        }
    }
}

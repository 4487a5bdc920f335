// Stand-in for UnityEngine's Collider2D family: Collider2D, BoxCollider2D, CircleCollider2D, EdgeCollider2D (Unity engine, not rebuilt).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                GetBox(out Vector2 min, out Vector2 max);
                float z = transform.position.z;
                Bounds b = default;
                b.SetMinMax(new Vector3(min.x, min.y, z), new Vector3(max.x, max.y, z));
                return b;
            }
        }

        // The world axis-aligned box of the shape: every query and contact answers from it.
        internal virtual void GetBox(out Vector2 min, out Vector2 max) => Enclose(new[] { Vector2.zero }, out min, out max);

        internal void Enclose(Vector2[] localPoints, out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = -min;
            foreach (Vector2 p in localPoints)
            {
                Vector2 w = transform.TransformPoint(p + offset);
                min = new Vector2(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y));
                max = new Vector2(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y));
            }
        }

        /// <summary>
        /// The test uses the world axis-aligned box from GetBox, so for a circle or a rotated box a
        /// point in a box corner counts as inside, where Unity tests the real shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            GetBox(out Vector2 min, out Vector2 max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        public Vector2 ClosestPoint(Vector2 position) => Physics2D.ClosestPoint(position, this);

        public ColliderDistance2D Distance(Collider2D collider) => Physics2D.DistanceBetween(this, collider);

        public bool IsTouching(Collider2D collider) => Physics2D.Touching(this, collider);

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            GetBox(out Vector2 min, out Vector2 max);
            return Physics2D.Overlap(results, contactFilter, this, (a, b) => Physics2D.BoxesMeet(min, max, a, b));
        }

        public int GetContacts(ContactPoint2D[] contacts)
        {
            var found = new List<ContactPoint2D>();
            Physics2D.ContactsOf(this, found, null);
            return Physics2D.Fill(found, contacts);
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance, bool ignoreSiblingColliders)
        {
            GetBox(out Vector2 min, out Vector2 max);
            // The cast sweeps the axis-aligned box rather than the collider's shape as Unity does,
            // so a circle hits as a square.
            var hits = Physics2D.CastAll((min + max) * 0.5f, (max - min) * 0.5f, direction, distance, ContactFilter2D.Legacy(~0), this, ignoreSiblingColliders);
            return Physics2D.Fill(hits, results);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector2 h = size * 0.5f;
            Enclose(new[] { -h, h, new Vector2(h.x, -h.y), new Vector2(-h.x, h.y) }, out min, out max);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            Vector2 c = transform.TransformPoint(offset);
            min = c - new Vector2(r, r);
            max = c + new Vector2(r, r);
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override void GetBox(out Vector2 min, out Vector2 max) => Enclose(points, out min, out max);
    }
}

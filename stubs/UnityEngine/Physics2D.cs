// Stand-in for UnityEngine's Physics2D (Unity engine, not rebuilt): queries answer from the bounds of the enabled colliders, Simulate moves bodies and sends the contact messages, with no collision resolution.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)> touching = new Dictionary<(int, int), (Collider2D, Collider2D, bool)>();
        internal static Vector2 gravity = new Vector2(0f, -9.81f);

        public static bool queriesStartInColliders { get; set; } = true;

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            results.AddRange(CastAll(origin, Vector2.zero, direction, distance, contactFilter));
            return results.Count;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
            => Fill(CastAll(origin, Vector2.zero, direction, distance, ContactFilter2D.Legacy(layerMask)), results);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            // The circle is swept as a square with half size radius, so near a box's corners it
            // reports hits where Unity's round cast would pass by. CircleCastNonAlloc does the
            // same.
            List<RaycastHit2D> hits = CastAll(origin, new Vector2(radius, radius), direction, distance, ContactFilter2D.Legacy(layerMask));
            return hits.Count > 0 ? hits[0] : default;
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
            => Fill(CastAll(origin, new Vector2(radius, radius), direction, distance, ContactFilter2D.Legacy(layerMask)), results);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
            => Overlap(results, ContactFilter2D.Legacy(layerMask), null, (min, max) => (Clamp(point, min, max) - point).sqrMagnitude <= radius * radius);

        /// <summary>
        /// The angle argument is ignored and the box is always axis-aligned, whereas Unity rotates
        /// the box by angle degrees.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask)
            => Overlap(results, ContactFilter2D.Legacy(layerMask), null, (min, max) => BoxesMeet(point - size * 0.5f, point + size * 0.5f, min, max));

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask)
        {
            Vector2 lo = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
            Vector2 hi = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
            return Overlap(results, ContactFilter2D.Legacy(layerMask), null, (min, max) => BoxesMeet(lo, hi, min, max));
        }

        public static Vector2 ClosestPoint(Vector2 position, Collider2D collider)
        {
            collider.GetBox(out Vector2 min, out Vector2 max);
            return Clamp(position, min, max);
        }

        public static int GetContacts(Collider2D collider, List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            ContactsOf(collider, contacts, null);
            return contacts.Count;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Key(collider1, collider2));
            }
            else
            {
                ignored.Remove(Key(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignored.Contains(Key(collider1, collider2));

        // One fixed step: bodies move, then the pairs that begin, go on or stop overlapping get their messages.
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.Step(dt);
            }
            List<Collider2D> cols = Live();
            int n = cols.Count;
            var mins = new Vector2[n];
            var maxs = new Vector2[n];
            var bodies = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                cols[i].GetBox(out mins[i], out maxs[i]);
                bodies[i] = cols[i].attachedRigidbody;
            }
            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    (int, int) key = Key(cols[i], cols[j]);
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    // No contact without a body, between colliders of one body, or (for collisions) without a dynamic body.
                    if (bodies[i] == bodies[j] || ignored.Contains(key) || !BoxesMeet(mins[i], maxs[i], mins[j], maxs[j])
                        || !trigger && !IsDynamic(bodies[i]) && !IsDynamic(bodies[j]))
                    {
                        continue;
                    }
                    now[key] = (cols[i], cols[j], trigger);
                }
            }
            var before = touching;
            touching = now;
            foreach (var pair in now)
            {
                string phase = before.ContainsKey(pair.Key) ? "Stay" : "Enter";
                Send(pair.Value.a, pair.Value.b, phase, pair.Value.trigger);
                Send(pair.Value.b, pair.Value.a, phase, pair.Value.trigger);
            }
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key))
                {
                    Send(pair.Value.a, pair.Value.b, "Exit", pair.Value.trigger);
                    Send(pair.Value.b, pair.Value.a, "Exit", pair.Value.trigger);
                }
            }
        }

        internal static void ResetState()
        {
            ignored.Clear();
            touching.Clear();
            queriesStartInColliders = true;
            gravity = new Vector2(0f, -9.81f);
        }

        static void Send(Collider2D self, Collider2D other, string phase, bool trigger)
        {
            if (!self || !self.gameObject.activeInHierarchy || !other && phase != "Exit")
            {
                return;
            }
            object arg = other;
            if (!trigger)
            {
                var collision = new Collision2D { collider = other, otherCollider = self, relativeVelocity = Velocity(other) - Velocity(self) };
                if (phase != "Exit")
                {
                    collision.contactPoints = new[] { Contact(self, other) };
                }
                arg = collision;
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = self.attachedRigidbody;
            if (body && body.gameObject != self.gameObject)
            {
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        static bool IsDynamic(Rigidbody2D body) => body && body.bodyType == RigidbodyType2D.Dynamic;

        static Vector2 Velocity(Collider2D c)
        {
            Rigidbody2D body = c ? c.attachedRigidbody : null;
            return body ? body.velocity : Vector2.zero;
        }

        static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static bool Usable(Collider2D c)
        {
            if (!c || !c.isActiveAndEnabled)
            {
                return false;
            }
            Rigidbody2D body = c.attachedRigidbody;
            return !body || body.simulated;
        }

        static List<Collider2D> Live() => new List<Collider2D>(Array.FindAll(Object.FindObjectsOfType<Collider2D>(), Usable));

        static Vector2 Clamp(Vector2 p, Vector2 min, Vector2 max) => new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));

        internal static bool BoxesMeet(Vector2 aMin, Vector2 aMax, Vector2 bMin, Vector2 bMax)
            => aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y;

        internal static int Fill<T>(List<T> found, T[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }

        internal static int Overlap(Collider2D[] results, ContactFilter2D filter, Collider2D self, Func<Vector2, Vector2, bool> meets)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in Live())
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                if (!ReferenceEquals(c, self) && filter.Accepts(c) && meets(min, max))
                {
                    found.Add(c);
                }
            }
            return Fill(found, results);
        }

        // Casts a box of half size `extents` (zero for a ray) from origin, against each collider's box grown by it; nearest first.
        internal static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 extents, Vector2 direction, float distance, ContactFilter2D filter, Collider2D self = null, bool ignoreSiblings = false)
        {
            Vector2 d = direction.normalized;
            Rigidbody2D selfBody = self ? self.attachedRigidbody : null;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Live())
            {
                if (ReferenceEquals(c, self) || !filter.Accepts(c) || ignoreSiblings && selfBody && c.attachedRigidbody == selfBody)
                {
                    continue;
                }
                c.GetBox(out Vector2 min, out Vector2 max);
                Vector2 lo = min - extents, hi = max + extents;
                bool inside = origin.x > lo.x && origin.x < hi.x && origin.y > lo.y && origin.y < hi.y;
                float t = 0f;
                Vector2 normal = -d;
                if (inside ? !queriesStartInColliders : !RayBox(origin, d, distance, lo, hi, ref t, ref normal))
                {
                    continue;
                }
                hits.Add(new RaycastHit2D { point = Clamp(origin + d * t, min, max), normal = normal, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool RayBox(Vector2 o, Vector2 d, float maxT, Vector2 lo, Vector2 hi, ref float t, ref Vector2 normal)
        {
            float tMax = maxT;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float l = axis == 0 ? lo.x : lo.y, h = axis == 0 ? hi.x : hi.y;
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (oa < l || oa > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (l - oa) / da, t2 = (h - oa) / da;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > t)
                {
                    t = t1;
                    normal = axis == 0 ? new Vector2(-Mathf.Sign(da), 0f) : new Vector2(0f, -Mathf.Sign(da));
                }
                tMax = Mathf.Min(tMax, t2);
                if (t > tMax)
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool Touching(Collider2D a, Collider2D b)
            => touching.ContainsKey(Key(a, b)) && !ignored.Contains(Key(a, b)) && Usable(a) && Usable(b);

        // Contacts of `self` from the last step: collider is the other one, otherCollider is self, normal points from the other toward self.
        internal static void ContactsOf(Collider2D self, List<ContactPoint2D> into, ContactFilter2D? filter)
        {
            foreach (var pair in touching.Values)
            {
                Collider2D other = ReferenceEquals(pair.a, self) ? pair.b : ReferenceEquals(pair.b, self) ? pair.a : null;
                if (other is null || !Touching(self, other)
                    || filter.HasValue && (!filter.Value.Accepts(other) || self.isTrigger && !filter.Value.includeTriggers))
                {
                    continue;
                }
                into.Add(Contact(self, other));
            }
        }

        static ContactPoint2D Contact(Collider2D self, Collider2D other)
        {
            ColliderDistance2D d = DistanceBetween(self, other);
            return new ContactPoint2D { point = (d.pointA + d.pointB) * 0.5f, normal = d.normal, relativeVelocity = Velocity(other) - Velocity(self), collider = other, otherCollider = self };
        }

        // Between the boxes: pointA on a, pointB on b, normal from pointB's side toward a, distance negative when they overlap.
        internal static ColliderDistance2D DistanceBetween(Collider2D a, Collider2D b)
        {
            if (!Usable(a) || !Usable(b))
            {
                return default;
            }
            a.GetBox(out Vector2 aMin, out Vector2 aMax);
            b.GetBox(out Vector2 bMin, out Vector2 bMax);
            Axis(aMin.x, aMax.x, bMin.x, bMax.x, out float gx, out float ax, out float bx, out bool aLowX);
            Axis(aMin.y, aMax.y, bMin.y, bMax.y, out float gy, out float ay, out float by, out bool aLowY);
            var pa = new Vector2(ax, ay);
            var pb = new Vector2(bx, by);
            bool alongX = gx > gy;
            var axisNormal = alongX ? new Vector2(aLowX ? -1f : 1f, 0f) : new Vector2(0f, aLowY ? -1f : 1f);
            if (gx < 0f && gy < 0f)
            {
                // Overlapping: part them along the shallower axis.
                if (alongX)
                {
                    pa.x = aLowX ? aMax.x : aMin.x;
                    pb.x = aLowX ? bMin.x : bMax.x;
                }
                else
                {
                    pa.y = aLowY ? aMax.y : aMin.y;
                    pb.y = aLowY ? bMin.y : bMax.y;
                }
                return new ColliderDistance2D { pointA = pa, pointB = pb, normal = axisNormal, distance = Mathf.Max(gx, gy), isValid = true };
            }
            float dist = (pa - pb).magnitude;
            return new ColliderDistance2D { pointA = pa, pointB = pb, normal = dist > 0f ? (pa - pb) / dist : axisNormal, distance = dist, isValid = true };
        }

        // One axis: the gap (negative when the spans overlap) and the points on each span nearest the other.
        static void Axis(float aMin, float aMax, float bMin, float bMax, out float gap, out float pa, out float pb, out bool aLow)
        {
            gap = Mathf.Max(bMin - aMax, aMin - bMax);
            aLow = aMin + aMax < bMin + bMax;
            if (gap >= 0f)
            {
                pa = aLow ? aMax : aMin;
                pb = aLow ? bMin : bMax;
            }
            else
            {
                pa = pb = (Mathf.Max(aMin, bMin) + Mathf.Min(aMax, bMax)) * 0.5f;
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicGeometry
    {
        // Angle in degrees of a direction, in ]-180, 180] or in [0, 360[ when positive
        public static float AngleFromVector2(this Vector2 dir, bool positive = false)
        {
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (positive && angle < 0)
            {
                angle += 360f;
            }
            return angle;
        }

        public static Vector2 Vector2FromAngle(float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        }

        // Signed angle from a to b, counter-clockwise positive
        public static float AngleBetweenVector2(this Vector2 a, Vector2 b)
        {
            float angle = GetCounterClockWiseAngleBetween(b, a);
            return angle > 180f ? angle - 360f : angle;
        }

        // As the homing projectiles read it: the counter-clockwise angle is the one to turn by with a negative sign
        public static float GetCounterClockWiseAngleBetween(Vector2 from, Vector2 to)
        {
            float angle = AngleFromVector2(from) - AngleFromVector2(to);
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }

        public static float GetClockWiseAngleBetween(Vector2 from, Vector2 to)
        {
            float angle = GetCounterClockWiseAngleBetween(from, to);
            return angle == 0 ? 0 : 360f - angle;
        }

        public static Vector2 ClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point)
        {
            Vector2 ab = b - a;
            float sqrLength = ab.sqrMagnitude;
            if (sqrLength == 0)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector2.Dot(point - a, ab) / sqrLength);
            return a + ab * t;
        }

        public static int GetIndexOfClosestPoint2D(Vector2 point, List<Vector2> points)
        {
            int index = -1;
            float best = float.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                float sqrDist = (points[i] - point).sqrMagnitude;
                if (sqrDist < best)
                {
                    best = sqrDist;
                    index = i;
                }
            }
            return index;
        }

        // Distance from a point to a rectangle given by its bottom left corner and its size, 0 inside
        public static float DistancePointToRectangle(Vector2 point, Vector2 origin, Vector2 size)
        {
            float dx = Mathf.Max(Mathf.Max(origin.x - point.x, 0), point.x - (origin.x + size.x));
            float dy = Mathf.Max(Mathf.Max(origin.y - point.y, 0), point.y - (origin.y + size.y));
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        public static bool IsValid(this Vector3 v)
        {
            return !float.IsNaN(v.x) && !float.IsNaN(v.y) && !float.IsNaN(v.z)
                && !float.IsInfinity(v.x) && !float.IsInfinity(v.y) && !float.IsInfinity(v.z);
        }

        // Whether a point is inside the rectangle given by three of its corners
        public static bool isInsideSquareV2(Vector2 upRight, Vector2 upLeft, Vector2 bottomRight, Vector2 point)
        {
            Vector2 toLeft = upLeft - upRight;
            Vector2 toBottom = bottomRight - upRight;
            Vector2 p = point - upRight;
            float u = Vector2.Dot(p, toLeft);
            float v = Vector2.Dot(p, toBottom);
            return u >= 0 && u <= toLeft.sqrMagnitude && v >= 0 && v <= toBottom.sqrMagnitude;
        }

        // Whether two colliders overlap
        public static bool CollideWith(this Collider2D me, Collider2D other)
        {
            return me && other && me.Distance(other).isOverlapped;
        }
    }
}

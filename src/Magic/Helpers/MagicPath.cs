/*
 * Measures progress along a polyline. ClosestSegment projects a point onto each segment, keeps the
 * nearest one, and returns its index with the path length walked up to the projection. The public
 * methods compare those walked lengths, or use the segment index to pick the path point at the
 * segment's start.
 */
using UnityEngine;

namespace Magic.Helpers
{
    // Positions along a path of points: how far a point has gone on it
    public static class MagicPath
    {
        // Index of the segment closest to the point, and the distance walked on the path up to the point's projection
        private static int ClosestSegment(Vector2[] pathPoints, Vector2 point, out float walked)
        {
            walked = 0f;
            // Fewer than two points make no segment, so the index is 0 and the walked length is 0.
            if (pathPoints.Length < 2)
            {
                return 0;
            }

            int best = 0;
            float bestDistance = float.MaxValue;
            float before = 0f;
            for (int i = 0; i < pathPoints.Length - 1; i++)
            {
                Vector2 segment = pathPoints[i + 1] - pathPoints[i];
                float length = segment.magnitude;
                // The point is projected on the segment's unit direction and clamped to the
                // segment's length. For example, segment (0,0)-(10,0) and point (4,3) give along 4
                // and a squared distance of 9.
                float along = length > 0f ? Mathf.Clamp(Vector2.Dot(point - pathPoints[i], segment / length), 0f, length) : 0f;
                Vector2 projection = length > 0f ? pathPoints[i] + segment / length * along : pathPoints[i];
                float distance = (point - projection).sqrMagnitude;
                // The strict comparison keeps the earlier segment on a tie, such as at a corner
                // shared by two segments.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                    walked = before + along;
                }
                // The full length of each segment is added, so walked counts every segment before
                // the chosen one.
                before += length;
            }
            return best;
        }

        public static bool IsFartherOnPath(Vector2[] pathPoints, Vector2 first, Vector2 second)
        {
            ClosestSegment(pathPoints, first, out float firstWalked);
            ClosestSegment(pathPoints, second, out float secondWalked);
            return firstWalked > secondWalked;
        }

        public static int ClosestIndexBehind(Vector2[] pathPoints, Vector2 point)
        {
            return ClosestSegment(pathPoints, point, out _);
        }

        public static Vector2 ClosestPointBehind(Vector2[] pathPoints, Vector2 point)
        {
            // Returns the start point of the closest segment, which lies at or behind the
            // projection along the path.
            return pathPoints[ClosestIndexBehind(pathPoints, point)];
        }
    }
}

/*
 * Rotates 2D vectors.
 */
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicVectorExtensions
    {
        // Turned counter-clockwise by degrees
        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
            float rad = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            // Uses the rotation matrix: (1, 0) turned 90 degrees gives (cos 90, sin 90), about (0,
            // 1).
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }
    }
}

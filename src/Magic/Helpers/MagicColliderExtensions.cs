using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicColliderExtensions
    {
        // World position of the collider's shape center
        public static Vector2 GetCenter(this Collider2D col)
        {
            return col.transform.TransformPoint(col.offset);
        }

        // Radius in the world, scaled as the physics scales it
        public static float GetRadius(this CircleCollider2D col)
        {
            Vector3 scale = col.transform.lossyScale;
            return col.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
        }

        // How far the shape reaches from its center: the radius of a circle, else the larger half size of the bounds
        public static float GetRange(this Collider2D col)
        {
            if (col is CircleCollider2D circle)
            {
                return circle.GetRadius();
            }
            Vector3 extents = col.bounds.extents;
            return Mathf.Max(extents.x, extents.y);
        }

        public static void IgnoreCollisionBetweenColliders(this Collider2D[] colliders, Collider2D other, bool ignore)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] && other)
                {
                    Physics2D.IgnoreCollision(colliders[i], other, ignore);
                }
            }
        }
    }
}

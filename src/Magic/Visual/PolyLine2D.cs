using UnityEngine;

namespace Magic.Visual
{
    // A line through points kept in the object's local space, open or closed
    public class PolyLine2D : MonoBehaviour
    {
        public Vector2[] points = new Vector2[0];
        public bool closed;

        public void SetPointsLocalSpace2D(Vector2[] localPoints)
        {
            points = (Vector2[])localPoints.Clone();
        }

        public Vector2[] GetPointsWorldSpace2D()
        {
            Vector2[] world = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                world[i] = transform.TransformPoint(points[i]);
            }
            return world;
        }
    }
}

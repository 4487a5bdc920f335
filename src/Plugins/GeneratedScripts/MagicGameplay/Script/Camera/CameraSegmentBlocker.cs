using System.Collections.Generic;
using UnityEngine;

// A segment the camera's center may not cross: a point past it, within its length, is brought back onto it
public class CameraSegmentBlocker : MonoBehaviour
{
    public Transform start;
    public Transform end;

    private static readonly List<CameraSegmentBlocker> enabledBlockers = new List<CameraSegmentBlocker>();

    private void OnEnable()
    {
        enabledBlockers.Add(this);
    }

    private void OnDisable()
    {
        enabledBlockers.Remove(this);
    }

    // The allowed side is on the left of start -> end
    public static Vector3 CheckViewportInSegment(Vector2 position)
    {
        foreach (CameraSegmentBlocker blocker in enabledBlockers)
        {
            Vector2 a = blocker.start.position;
            Vector2 b = blocker.end.position;
            Vector2 along = b - a;
            float t = Vector2.Dot(position - a, along) / along.sqrMagnitude;
            Vector2 normal = new Vector2(-along.y, along.x);
            if (t >= 0f && t <= 1f && Vector2.Dot(position - a, normal) < 0f)
            {
                position = a + along * t;
            }
        }
        return position;
    }
}

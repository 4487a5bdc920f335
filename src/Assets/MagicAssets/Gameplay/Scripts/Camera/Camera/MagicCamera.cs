/*
 * Pairs a transform with a field-of-view value and holds no logic.
 */
using UnityEngine;

public class CameraTarget
{
    public Transform transform;
    public float fieldOfView;
}

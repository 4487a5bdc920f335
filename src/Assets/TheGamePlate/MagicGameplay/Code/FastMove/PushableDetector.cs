using UnityEngine;

// Finds what the controller can push (FastMoveBehavior imports its nested types)
public class PushableDetector : MonoBehaviour
{
}

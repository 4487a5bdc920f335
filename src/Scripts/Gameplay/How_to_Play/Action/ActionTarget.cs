/*
 * Declares an empty component type with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActionTarget : MonoBehaviour {
}

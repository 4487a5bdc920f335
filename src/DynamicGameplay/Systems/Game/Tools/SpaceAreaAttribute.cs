using UnityEngine;

// Leaves a space before the field in the inspector
public class SpaceAreaAttribute : PropertyAttribute
{
}

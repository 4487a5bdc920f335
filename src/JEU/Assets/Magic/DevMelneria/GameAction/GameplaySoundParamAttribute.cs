/*
 * Marker attribute with no members, placed on strings naming gameplay sound parameters.
 */
using UnityEngine;

public class GameplaySoundParamAttribute : PropertyAttribute
{
}

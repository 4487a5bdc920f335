using UnityEngine;

// A string that is the guid of an audio event
public class EventRefGuidAttribute : PropertyAttribute
{
}

using UnityEngine;

// An int that is an EventManager message index
public class EventAttribute : PropertyAttribute
{
}

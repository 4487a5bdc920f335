using UnityEngine;

// Shows the button of an input action as drawn for the device in use
public class ChangeImgDependingOnDevice : MonoBehaviour
{
    // The Rewired action shown
    public int ActionNeeded { get; set; } = -1;
}

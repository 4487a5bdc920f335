using UnityEngine;

// Marks an int as the style index of a status icon in the HUD
public class HudFeedbackStyleAttribute : PropertyAttribute
{
}

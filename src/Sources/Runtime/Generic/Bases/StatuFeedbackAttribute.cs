using UnityEngine;

// Marks an int as an index of StatusFeedbackDataList
public class StatuFeedbackAttribute : PropertyAttribute
{
}

/*
 * Input threshold and gravity multiplier for a downward fast fall.
 */
using Magic;
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

public class FastFallData : GameData
{
    [FoldoutGroup("Fast Fall")]
    public float yInputNeededToDo = -0.8f;

    [FoldoutGroup("Fast Fall")]
    [Range(0, 10)]
    public float gravityBoostRatio = 1.5f;
}

using UnityEngine;

/// <summary>
/// Serialized Data for StatusBehavior.
/// </summary>
public class StatuManagerData : GameData
{
    #region Fields

    /// <summary>
    /// Position offset of feedbacks.
    /// </summary>
    public Vector2 positionOffset;

    /// <summary>
    /// Distance between each feedbacks.
    /// </summary>
    public float offsetBetweenIcon = 5f;

    #endregion
}

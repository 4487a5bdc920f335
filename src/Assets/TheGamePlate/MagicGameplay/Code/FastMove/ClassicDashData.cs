/*
 * Holds the tunable settings for one dash variant, selected by flags in FastMoveBehavior, covering
 * how it moves, how long it lasts, how often it can repeat and what it plays.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class FastMoveData : GameData
{
    public bool canFastMove = false;
    public bool fastMoveUserCrushAttack = false;
    [Space]
    public FastMoveType moveType = FastMoveType.Physiqued;
    public enum FastMoveType
    {
        Physiqued = 0,
        LerpVector = 1,
    }
    /// <summary>
    /// LerpVector dashes also evaluate this curve, as the interpolation factor.
    /// </summary>
    [SerializeField, ShowIf("moveType", FastMoveType.Physiqued)]
    public AnimationCurve forceCurve;
    [ShowIf("moveType", FastMoveType.Physiqued)]
    public float strength = 1.0f;
    [ShowIf("moveType", FastMoveType.LerpVector)]
    public float length = 1.0f;

    public float durationTime = 1.0f;
    /// <summary>
    /// Dashes allowed in the air before touching ground resets the count.
    /// </summary>
    public int maxFastMoveBeforeReset = 1;

    public bool shouldBeInDoubleJump = true;

    /// <summary>
    /// Added to gravity when the dash starts and removed when it stops.
    /// </summary>
    public float gravityMod = 0;

    [Tooltip("Leave empty if u dont want an animation being played")]
    public string animToPlay;
    public string meleeAnimCollider;
    public string playerAnimInMelee;
    public List<GameAction> toDoOnStart = new List<GameAction>();
}

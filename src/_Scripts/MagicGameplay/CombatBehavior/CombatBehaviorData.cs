/*
 * Flag-selected settings that decide when a combat handler drops its target: which loss rule
 * applies, and whether a wall or cliff loss also needs the controller to face the target.
 */
using UnityEngine;

public class CombatBehaviorData : GameData
{
    #region LoosePlayerType
    public enum LoosePlayerType
    {
        None,
        NoPossibleAtk,
        NoPossibleAtkAndWallOrCliff,
        NoPossibleAtkAndCliff,
        NoPossibleAtkAndWall
    }
    #endregion

    public LoosePlayerType loosePlayerType = LoosePlayerType.None;

    [Tooltip("If true the controller loose target on wall/cliff only if the controller look at the target direction")]
    public bool checkLookAtForWallClif = false;
}

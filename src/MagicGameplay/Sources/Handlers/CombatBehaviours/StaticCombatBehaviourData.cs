/*
 * Flag-selected data with one switch: whether the static combat behavior turns to face the target.
 */
using UnityEngine;

public class StaticCombatBehaviourData : GameData
{
    public bool turnToPlayer;
}

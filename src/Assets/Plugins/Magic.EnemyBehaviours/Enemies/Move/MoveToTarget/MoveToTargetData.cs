/*
 * Empty GameData type used as the flag-selected data of MoveToTargetBehaviour.
 */
using UnityEngine;

public class MoveToTargetData : GameData
{
}

/*
 * Game data holding one input-type int, StopMoveInputValue, marked with GameplayInputName.
 */
using UnityEngine;

public class GameplayInputNameData : GameData
{
    [GameplayInputName] public int StopMoveInputValue;
}

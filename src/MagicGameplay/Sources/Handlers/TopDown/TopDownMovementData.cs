/*
 * Vertical speed used by top-down NormalMovement when no Y override is given.
 */
using UnityEngine;
public class TopDownMovementData : GameData
{
    public float speedY = 5f;

}

/*
 * In each Vector2, x and y are the lower and upper bounds of a random draw, in seconds for the
 * wait and degrees for the angle.
 */
using Magic;
using UnityEngine;

public class ErraticRotationData : GameData
{
    public Vector2 timeBetweenAngleChange;

    public Vector2 angleChange;

    public float initialTime = 0.1f;

    public bool changeSideEveryTime = true;
}

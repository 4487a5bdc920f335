/*
 * Lets other code read an object's direction and set a new one.
 */
using UnityEngine;

public interface IDirectionChanger
{
    Vector2 GetDirection();
    void ChangeDirection(Vector2 newDir);
}

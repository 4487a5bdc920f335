/*
 * Tuning values for eye movement: the approach rate and the offset from center.
 */
using MagicGameplay;

public class EyeMoveData : GameData
{
    public float speed = 2f;
    public float distance = 1f;
    
}

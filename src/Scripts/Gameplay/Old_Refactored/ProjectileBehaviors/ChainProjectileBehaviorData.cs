/*
 * Chain projectile settings: the wait mode and time between jumps, the jump cap, and the actions
 * run on each target.
 */
using UnityEngine;

public class ChainProjectileBehaviorData : GameData
{
    public enum ChainProjectileType: uint
    {
        InstantChain,
        WaitChain
    }
    
    public ChainProjectileType type;
    
    public float waitTime;
    public int maxNbRebound;

    public GameAction[] actionOnHit;
}

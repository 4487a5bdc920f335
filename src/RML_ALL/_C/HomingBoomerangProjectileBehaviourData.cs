/*
 * Settings chosen by flags: whether a block destroys the projectile, and which actions run on the
 * outgoing hit and on the return hit.
 */
using System.Collections.Generic;
using Magic;

public class HomingBoomerangProjectileBehaviourData : GameData
{
    public bool destroyOnBlock;

    public List<GameAction> onFirstHitActions = new List<GameAction>();

    public List<GameAction> onSecondHitActions = new List<GameAction>();
}

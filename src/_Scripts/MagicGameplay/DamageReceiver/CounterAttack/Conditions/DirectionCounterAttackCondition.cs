/*
 * Passes when the attacker is on the required side of the receiver, judged by comparing horizontal
 * positions against the receiver's sprite facing.
 */
using System;
using UnityEngine;

[Serializable]
public class DirectionCounterAttackCondition : CounterAttackCondition
{
    [Serializable]
    [Flags]
    public enum EDirection
    {
        FRONT,
        BACK,
    }

    public EDirection shouldComeFrom;

    public override bool Check(CounterAttackBehavior ownerBehavior, DamageReceiver receiver, FightCollider atkCollider)
    {
        receiver.controller.TryGetSpecificBehavior<UturnHandler>(out UturnHandler uturnHandler);
        EDirection receiverDir = ConvertVectorToDirection(atkCollider.controller.Transform.position, receiver.controller.Transform.position, uturnHandler.GetSpriteDirection() >= 0);

        // FRONT is 0, and HasFlag with 0 is always true. A front hit is therefore tested by
        // shouldComeFrom not being BACK, while a back hit needs the BACK bit.
        return receiverDir == EDirection.FRONT ? shouldComeFrom != EDirection.BACK : shouldComeFrom.HasFlag(receiverDir);
    }

    private EDirection ConvertVectorToDirection(Vector2 atkPosition, Vector2 receiverPos, bool isFacingRight)
    {
        // An attacker at x=5 and a receiver at x=2 facing right give FRONT. Equal x values count
        // as the left side.
        if(atkPosition.x > receiverPos.x)
        {
            return isFacingRight ? EDirection.FRONT : EDirection.BACK;
        }
        return isFacingRight ? EDirection.BACK : EDirection.FRONT;
    }
}

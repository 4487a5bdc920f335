/*
 * A game action that triggers one LootBehavior on the calling behaviour's controller, picked by
 * index. Each overload with a receiver passes it on to Action(MonoBehaviour), and the
 * direction-only overload does nothing. When OnlyDoItIfFlag is set, the controller must carry that
 * flag. PerformActionAtEnd reuses the list filled by the last Action call.
 */
using Magic.Helpers;
using UnityEngine;
using System.Collections.Generic;
public class SpecialDoLootAction : OnHitAction, IDelayable
{
    public Flag OnlyDoItIfFlag;
    public int index;

    public override void Action(MonoBehaviour actionCaller)
    {
        // Callers that are not a MagicBehavior have no controller to search, so nothing happens.
        if (!(actionCaller is MagicBehavior caller))
            return;
        
        if (OnlyDoItIfFlag != null)
        {
            if (!caller.controller.ContainsFlag(OnlyDoItIfFlag))
            {
                return;
            }
        }

        // The reused buffer is cleared so that only the current controller's behaviours are
        // indexed.
        lootBehaviors.Clear();
        if (caller.controller.TryGetAllSpecificBehaviors(lootBehaviors))
        {
            DoLoot();
        }
    }

    private List<LootBehavior> lootBehaviors = new List<LootBehavior>();


    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        Action(receiver);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        Action(receiver);
    }

    public override void Action(Vector2 direction)
    {
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver);
    }


    public void PerformActionAtEnd(object param, float totalTime)
    {
        DoLoot();
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    { }

    private void DoLoot()
    {
        // The index must fall inside the list; index 2 needs at least three loot behaviours,
        // otherwise nothing is looted.
        if (lootBehaviors.Count > 0 && lootBehaviors.Count > index)
        {
            LootBehavior lootBehavior = lootBehaviors[index];
            if (lootBehavior != null)
            {
                lootBehavior.DoLoot();
            }
        }
    }
}

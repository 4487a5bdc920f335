/*
 * Triggers loot on the caller's controller when a hit action fires. It finds the controller's
 * ILootable, preferring a LootBehavior, and loots either immediately or after a delay through
 * DelayableManager. Pending lootables wait in a list, and each DoLoot consumes the oldest one, so
 * delayed loots resolve in the order they were queued. Every hit overload forwards its receiver to
 * the single-argument Action, and the direction overload does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class DoLootAction : OnHitAction, IDelayable
{
    /// <summary>
    /// FIFO of lootables awaiting DoLoot, with one entry added per call that finds a lootable.
    /// </summary>
    private List<ILootable> lootables = new List<ILootable>(2);
    public float delay = 0f;
  

    public override void Action(MonoBehaviour actionCaller)
    {
        if (actionCaller is MagicBehavior actor)
        {
            LootBehavior loot = null;
            ILootable lootable = null;
            if (actor.controller.TryGetSpecificBehavior(out loot))
            {
                lootable = loot;
            }
            else
            {
                lootable = actor.controller.GetComponentInChildren<ILootable>();
            }

            if (lootable != null)
            {
                lootables.Add(lootable);
                // Only a delay of exactly zero loots at once; any other value is handed to
                // DelayableManager.
                if (delay == 0)
                {
                    DoLoot();
                }
                else
                {
                    DelayableManager.AddDelayable(this, delay);
                }
            }
        }
    }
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
    {
    }

    private void DoLoot()
    {
        if (lootables.Count > 0)
        {
            var lootable = lootables[0];
            if(lootable!=null)
                lootable.DoLoot();
            // The head is removed even when it is null, so the queue keeps advancing.
            lootables.RemoveAt(0);
        }
    }
}

/*
 * Picks one of two lists of game actions by testing status conditions against the controllers
 * involved in the call. Each Action overload builds an ExecuteContext with the acting controller
 * as self and, when there is one, the hit controller as target. It then asks GetActions, which
 * runs IsFullfilled over the conditions, for the list to run, and passes its own arguments to that
 * list's Execute. The Vector2 overload does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

// Does its actions when all its status conditions are fullfilled, the other ones else
public class ConditionalStatusGameAction : OnHitAction
{
    public List<ConditionStatusData> conditions = new List<ConditionStatusData>();

    public List<GameAction> actionsIfFullfilled = new List<GameAction>();
    public List<GameAction> actionsIfNotFullfilled = new List<GameAction>();

    public class ExecuteContext
    {
        public MagicCustomController self;
        public MagicCustomController target;
    }

    public override void Action(MonoBehaviour actionCaller)
    {
        // With a single caller there is no target, so TARGET conditions see a null controller.
        ExecuteContext context = new ExecuteContext { self = GetController(actionCaller) };
        GetActions(context).Execute(actionCaller, this);
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        // The giver is self and the receiver is target.
        ExecuteContext context = new ExecuteContext { self = GetController(giver), target = GetController(receiver) };
        GetActions(context).Execute(receiver, giver, this);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // The attack component's controller takes precedence over originalAttacker, and self falls
        // back to originalAttacker only when atkCpt is null.
        ExecuteContext context = new ExecuteContext
        {
            self = atkCpt != null ? atkCpt.controller : originalAttacker,
            target = receiver != null ? receiver.controller : null
        };
        GetActions(context).Execute(null, receiver, atkCpt, originalAttacker, collision2D, null, this);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        // The contact point is not used; the call goes to the overload without it.
        Action(receiver, atkCpt, originalAttacker, collision2D);
    }

    public override void Action(Vector2 direction)
    {
    }

    /// <summary>
    /// An empty list, or one holding only null entries, counts as fullfilled and so runs
    /// actionsIfFullfilled. Checking stops at the first false condition.
    /// </summary>
    public bool IsFullfilled(ExecuteContext context)
    {
        foreach (ConditionStatusData condition in conditions)
        {
            if (condition != null && !condition.IsConditionFullfilled(context))
            {
                return false;
            }
        }
        return true;
    }

    private List<GameAction> GetActions(ExecuteContext context)
    {
        return IsFullfilled(context) ? actionsIfFullfilled : actionsIfNotFullfilled;
    }

    /// <summary>
    /// A controller is returned as itself and a behavior gives its controller; any other caller, or
    /// null, gives null.
    /// </summary>
    private static MagicCustomController GetController(MonoBehaviour caller)
    {
        if (caller is MagicCustomController controller)
        {
            return controller;
        }
        return caller is MagicBehavior behavior ? behavior.controller : null;
    }
}

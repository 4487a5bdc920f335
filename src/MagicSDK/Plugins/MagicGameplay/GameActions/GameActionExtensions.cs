/*
 * Runs, inspects and null-checks lists of GameAction objects. Each Execute overload returns at
 * once on a null or empty list and logs and skips null entries against debugObj. It wraps every
 * action call in a try/catch, so a throwing action is logged and the rest still run. The
 * hit-context overload picks which Action overload to call from which context objects are present,
 * and FillGameActionValues gathers display strings from actions that expose values.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public static class GameActionExtensions
{
    /// <summary>
    /// Appends to the caller's list, which must be non-null. An action that implements both value
    /// interfaces adds its single value first, then its multiple values.
    /// </summary>
    public static void FillGameActionValues(this IList<GameAction> actions, ref List<string> values, UnityEngine.Object debugObj = null)
    {
        if (actions == null || actions.Count == 0)
        {
            return;
        }

        foreach (GameAction action in actions)
        {
            if (action == null)
            {
                MagicDebug.DebugLogError("Null action in list ! ", debugObj);
                continue;
            }

            if (action is IGameActionWithValue actionWithValue)
            {
                values.Add(actionWithValue.GetValueAsString());
            }

            if (action is IGameActionWithValues actionWithValues)
            {
                actionWithValues.FillValuesAsString(ref values);
            }
        }
    }

    public static void Execute(this IList<GameAction> actions, MonoBehaviour actionCaller, UnityEngine.Object debugObj = null)
    {
        if (actions == null || actions.Count == 0)
        {
            return;
        }

        foreach (GameAction action in actions)
        {
            if (action == null)
            {
                MagicDebug.DebugLogError("Null action in list ! ", debugObj);
                continue;
            }

            try
            {
                action.Action(actionCaller);
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLogException(ex);
            }
        }
    }
    
    /// <summary>
    /// Same loop as the single-caller overload, with giver passed through to each action.
    /// </summary>
    public static void Execute(this IList<GameAction> actions, MonoBehaviour actionCaller, MonoBehaviour giver, UnityEngine.Object debugObj = null)
    {
        if (actions == null || actions.Count == 0)
        {
            return;
        }

        foreach (GameAction action in actions)
        {
            if (action == null)
            {
                MagicDebug.DebugLogError("Null action in list ! ", debugObj);
                continue;
            }

            try
            {
                action.Action(actionCaller, giver);
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLogException(ex);
            }
        }
    }


    public static void Execute(this IList<GameAction> actions, FightCollider atkCol, DamageReceiver dmgReceiver, FightComponent fightComp, MagicCustomController originalAttacker,
        ContactPoint2D contactPoint, FightCollider lastGiver, UnityEngine.Object debugObj = null)
    {
        if (actions == null || actions.Count == 0)
        {
            return;
        }

        foreach (GameAction action in actions)
        {
            if (action == null)
            {
                MagicDebug.DebugLogError("Null action in list ! ", debugObj);
                continue;
            }

            try
            {
                // OnHit actions get the receiver and contact point, plus the fighter and original
                // attacker only when fightComp exists; atkCol and lastGiver are not used on this
                // branch.
                if (action is OnHitAction onHitAction)
                {
                    if (fightComp != null)
                    {
                        onHitAction.Action(dmgReceiver, fightComp, originalAttacker, contactPoint);
                    }
                    else
                    {
                        onHitAction.Action(dmgReceiver, contactPoint);
                    }
                }
                else
                {
                    // Prefers the attacking collider and falls back to lastGiver, else null; for
                    // example, a null atkCol with lastGiver set gives lastGiver.
                    MonoBehaviour giver = atkCol != null ? atkCol : lastGiver != null ? lastGiver : null;
                    if (giver != null)
                    {
                        action.Action(dmgReceiver, giver);
                    }
                    else
                    {
                        action.Action(dmgReceiver);
                    }
                }
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLogException(ex);
            }
        }
    }

    /// <summary>
    /// A null list counts as having no null entries, so optional lists can be tested directly.
    /// </summary>
    public static bool ContainsNull(this IList<GameAction> actions)
    {
        if (actions == null)
        {
            return false;
        }

        foreach (GameAction action in actions)
        {
            if (action == null)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// A null group returns false, but the group's own list must be non-null or the foreach throws.
    /// </summary>
    public static bool ContainsNull(this UpdatableGameActionGroup updatableActions)
    {
        if (updatableActions == null)
        {
            return false;
        }

        foreach (UpdatableGameAction action in updatableActions.updatableGameAction)
        {
            if (action == null)
            {
                return true;
            }
        }

        return false;
    }

}

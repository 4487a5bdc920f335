using System;
using Magic;
using Magic.Helpers;
using UnityEngine;


/// <summary>
/// Removes each listed status from either the caller's side (SELF) or the other side (TARGET) of
/// the call.
/// </summary>
public class RemoveStatuGameAction : OnHitAction
{
    public enum ETarget { SELF, TARGET }
    #region Public Fields

    public ETarget target;
    public float timeDelay;
    public GenericStatusData[] effect;

    #endregion

    #region MagicBehavior Functions

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="actionCaller"></param>
    public override void Action(MonoBehaviour actionCaller)
    {
        // A delay of exactly 0 removes within this call. Any other value defers the removal
        // through MagicUtility.RunAfter.
        if (timeDelay == 0f)
        {
            // This overload has no other side, so targetComp is null here. Only SELF can find a
            // manager.
            RemoveStatus(actionCaller, null);
            return;
        }

        MagicUtility.RunAfter(() =>
        {
            RemoveStatus(actionCaller, null);
        }, timeDelay);
    }

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="receiver"></param>
    /// <param name="giver"></param>
    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        // For now, only the giver is able to reduce the status on his own or the target.
        RemoveStatus(giver, receiver);
    }
    #endregion

    #region OnHitAction Functions

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="receiver"></param>
    /// <param name="atkCpt"></param>
    /// <param name="originalAttacker"></param>
    /// <param name="collision2D"></param>
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // The fight component is the SELF side and the receiver is the TARGET side.
        RemoveStatus(atkCpt, receiver);
    }

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="receiver"></param>
    /// <param name="atkCpt"></param>
    /// <param name="originalAttacker"></param>
    /// <param name="collision2D"></param>
    /// <param name="contactPoint"></param>
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        RemoveStatus(atkCpt, receiver);
    }

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="direction"></param>
    public override void Action(Vector2 direction)
    {
    }

    private void RemoveStatus(MonoBehaviour selfComp, MonoBehaviour targetComp)
    {
        StatusBehavior statusManager;
        if (target == ETarget.SELF)
        {
            // The `as` cast gives null for a caller that is not a MagicBehavior. That path ends in
            // the logged error and removes nothing.
            statusManager = GetStatusManager(selfComp as MagicBehavior);
        }
        else
        {
            statusManager = GetStatusManager(targetComp as MagicBehavior);
        }


        RemoveStatus(statusManager);
    }

    private void RemoveStatus(StatusBehavior statusManager)
    {
        if (statusManager == null)
        {
            // A call to GetStatusManager should have already logged a warning.
            return;
        }

        foreach (GenericStatusData data in effect)
        {
            // Data whose status is not active resolves to null, which Unregister ignores. Only the
            // first active instance with a matching guid is removed for each entry.
            statusManager.Unregister(statusManager.GetBehaviorAssociatedWithData(data));
        }
    }

    /// <summary>
    /// Uses the behaviour itself when it is a StatusBehavior, otherwise looks one up on its
    /// controller. Logs an error and returns null when neither yields one.
    /// </summary>
    private StatusBehavior GetStatusManager(MagicBehavior magicBehavior)
    {
        StatusBehavior statusManager = null;
        // Either we use the status manager directly.
        if (magicBehavior is StatusBehavior)
        {
            statusManager = (StatusBehavior)magicBehavior;
        }
        else
        {
            // Else we find the StatusBehavior on the hit attacker.
            if (magicBehavior != null)
            {
                magicBehavior.controller.TryGetSpecificBehavior(out statusManager);
            }
        }

        if (statusManager == null)
        {
            MagicDebug.DebugLogError($"[STATUS]There is no StatusManager on given object {(magicBehavior != null ? magicBehavior.name : "")}! Can't remove status.", magicBehavior);
        }

        return statusManager;
    }


    #endregion
}

/*
 * Makes a MagicBehavior's damage receiver invincible in one of three modes, optionally after
 * launchDelay seconds. Timed mode adds a self-expiring invincibility with optional flashing.
 * Enable and Disable add or remove an open-ended invincibility. In all modes the caller itself is
 * the invincibility source.
 */
using Magic.Helpers;
using UnityEngine;
using static DamageReceiver;

public class InvincibleGameAction : GameAction
{
    /// <summary>
    /// Read through the handle with the receiver's controller, so the duration can differ per
    /// controller.
    /// </summary>
    public HandleFloat duration = new HandleFloat(0, nameof(duration), typeof(InvincibleGameAction));
    public bool doFlash = true;
    public float flashEvery = 0.1f;
    public float launchDelay = 0;
    public ActionType actionType = ActionType.Timed;

    public UpdatableGameActionGroup toDoDuringInvincible;

    public class InvincibleData
    {
        public float nextFlash;
        public ControllerAnimation anim;
        public DamageReceiver dmgR;
    }

    public enum ActionType
    {
        Timed, Enable, Disable
    }

    public override void Action(MonoBehaviour actionCaller)
    {
        // Callers that are not a MagicBehavior are ignored, including null; the later casts rely
        // on this check.
        if (!(actionCaller is MagicBehavior))
            return;

        switch (actionType)
        {
            case ActionType.Timed:
                {
                    if (launchDelay > 0)
                        MagicUtility.RunAfter(() => RunTimedInvincible(actionCaller), launchDelay);
                    else
                        RunTimedInvincible(actionCaller);
                    break;
                }
            case ActionType.Enable:
                {
                    if (launchDelay > 0)
                        MagicUtility.RunAfter(() => SetInvincible(actionCaller, true), launchDelay);
                    else
                        SetInvincible(actionCaller, true);
                    break;
                }
            case ActionType.Disable:
                {
                    if (launchDelay > 0)
                        MagicUtility.RunAfter(() => SetInvincible(actionCaller, false), launchDelay);
                    else
                        SetInvincible(actionCaller, false);
                    break;
                }
        }
    }

    /// <summary>
    /// The caller is used as the source key, so invincibility added by Enable is only removed by a
    /// Disable call made with the same caller.
    /// </summary>
    private void SetInvincible(MonoBehaviour actionCaller, bool invincible)
    {
        DamageReceiver dmgR = null;
        if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out dmgR))
        {
            if (invincible)
                dmgR.AddInvincibleSource(actionCaller, true, false, 0, 0);
            else
                dmgR.RemoveInvincibleSource(actionCaller, true);
        }
    }

    private void RunTimedInvincible(MonoBehaviour actionCaller)
    {
        // Finds the receiver with a different lookup than SetInvincible, and passes the flash
        // settings and the resolved duration to the receiver, which handles the expiry.
        DamageReceiver dmgR = actionCaller?.GetSpecificMagicBehavior<DamageReceiver>();

        if (dmgR != null)
        {
            dmgR.AddInvincibleSource(actionCaller, false, doFlash, duration.GetValue(dmgR.controller), flashEvery);
        }
    }
}

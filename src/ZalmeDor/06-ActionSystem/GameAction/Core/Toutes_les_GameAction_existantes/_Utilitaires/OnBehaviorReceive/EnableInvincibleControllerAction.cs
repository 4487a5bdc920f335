/*
 * Sets CanLooseLife to !willBeInvicible on the GenericControllerHealthManager of a controller
 * chosen by target. SELF uses the giver, TARGET the receiver and PLAYER the first player. When no
 * controller or no health manager is found, an error is logged and nothing changes.
 */
using System;
using UnityEngine;

[Serializable]
/// <summary>
/// To work, this Action needs a HealthManager on the controller.
/// </summary>
public class EnableInvincibleControllerAction : GameAction
{
    public enum EBehavior
    {
        SELF,
        TARGET,
        PLAYER,
    }
    public bool willBeInvicible = true;
    public EBehavior target = EBehavior.SELF;

    public override void Action(MonoBehaviour actionCaller)
    {
        // The receiver is null here, so with TARGET no controller is found and the error is
        // logged.
        Action(null, actionCaller);
    }
    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        switch(target)
        {
            case EBehavior.SELF:
                EnableInvicibleOnController(giver);
                break;
            case EBehavior.TARGET:
                EnableInvicibleOnController(receiver);
                break;
            case EBehavior.PLAYER:
                // The player's controller is a MagicCustomController, so it is resolved by the
                // second cast below.
                EnableInvicibleOnController(PlayerSpawner.GetFirstPlayer().controller);
                break;
        }
    }

    private void EnableInvicibleOnController(MonoBehaviour caller)
    {
        MagicCustomController controller = null;

        var asMagicBehavior = caller as MagicBehavior;
        if(asMagicBehavior != null)
        {
            controller = asMagicBehavior.controller;
        }
        else
        {
            var asMagicCustomController = caller as MagicCustomController;
            if(asMagicCustomController != null)
            {
                controller = asMagicCustomController;
            }
        }

        if(controller != null)
        {
            GenericControllerHealthManager healthManager = null;
            controller.TryGetSpecificBehavior<GenericControllerHealthManager>(out healthManager);
            if(healthManager != null)
            {
                // willBeInvicible true gives CanLooseLife false.
                healthManager.CanLooseLife = !willBeInvicible;
            }
            else
            {
                Magic.Helpers.MagicDebug.DebugLogError("There is no HealthManager on this controller.", controller);
            }
        }
        else
        {
            Magic.Helpers.MagicDebug.DebugLogError("Can't retreive controller to make it invincible.", caller);
        }
    }
}

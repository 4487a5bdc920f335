/*
 * Runs a list of GameActions once, a set delay after the caller's controller first reports being
 * grounded. GetParam builds one state object per launch that holds the GroundCheck and the landing
 * flags. EveryFrame returns true, so PerformActionEveryFrame is polled with that object and a
 * remainingTime that counts down. The sub-actions fire when enough time has passed since landing,
 * and actionsDone then blocks any further work for that launch.
 */
using System;
using UnityEngine;

[Serializable]
public class ApplyGameActionsOnTouchingGround : UpdatableGameAction
{
    public GameAction[] actions;
    public float delay = 0f;
    public override object GetParam( MonoBehaviour actionCaller )
    {
        // When actionCaller is not a MagicBehavior, the param is returned with groundCheck left
        // null and both flags at false.
        ApplyGameActionsOnHittingGroundParams param = new ApplyGameActionsOnHittingGroundParams();
        if ( actionCaller is MagicBehavior magicBehavior )
        {
            magicBehavior.controller.TryGetSpecificBehavior<GroundCheck>( out param.groundCheck );
            param.isAlreadyGrounded = false;
            param.actionsDone = false;
        }
        return param;
    }

    public override bool EveryFrame()
    {
        return true;
    }
    public override void PerformActionEveryFrame( object param, float remainingTime, float totalTime )
    {
        ApplyGameActionsOnHittingGroundParams data = param as ApplyGameActionsOnHittingGroundParams;
        if ( data != null && !data.actionsDone )
        {
            if ( data.groundCheck.IsGrounded && !data.isAlreadyGrounded )
            {
                data.isAlreadyGrounded = true;
                // Stores remainingTime at the moment of landing. Because remainingTime decreases,
                // timer - remainingTime is the time spent grounded. For example, landing at 3.0
                // with delay 0.5 fires once remainingTime is 2.5 or lower.
                data.timer = remainingTime;
            }

            // With delay 0 this fires on the landing frame itself, because the difference is then
            // 0.
            if ( !data.actionsDone && data.isAlreadyGrounded && data.timer - remainingTime >= delay )
            {
                for ( int i = 0; i < actions.Length; i++ )
                {
                    // Each sub-action receives the GroundCheck as its caller, not the original
                    // actionCaller.
                    actions[i].Action( data.groundCheck );
                }
                data.actionsDone = true;
            }
        }
    }

    public override DelayableManager.DelayableData Launch(MonoBehaviour actionCaller)
    {
        return base.Launch(actionCaller);
    }

    public override void PerformActionAtEnd( object param, float totalTime )
    {
        base.PerformActionAtEnd(param, totalTime);
    }

    public class ApplyGameActionsOnHittingGroundParams
    {
        public GroundCheck groundCheck;
        public bool isAlreadyGrounded;
        public bool actionsDone;
        public float timer;
    }
}

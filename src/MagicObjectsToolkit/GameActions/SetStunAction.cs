/*
 * With probability chanceToApply, stuns the caller's controller through its StunHandler for
 * duration seconds, either at once or after delay seconds. Callers that are not MagicBehaviours,
 * or whose controller has no stun handler, are ignored.
 */
using Magic.Helpers;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/GameActions/Physics/SetStun", fileName = "SetStun")]
public class SetStunAction : GameAction
{
    [Range(0, 1)] 
    public float chanceToApply = 1f;
    public float duration = 2f;
    public float delay;

    public override void Action(MonoBehaviour actionCaller)
    {
        // The roll happens at call time, before any delay; for example, 0.25 stuns on about a
        // quarter of calls and 0 never stuns.
        if (Random.value < chanceToApply)
        {
            if (actionCaller is MagicBehavior magicCaller)
            {
                StunHandler stunHandler;
                if (magicCaller.controller.TryGetSpecificBehavior(out stunHandler))
                {
                    if (delay == 0f)
                    {
                        DoEffectiveStun(stunHandler);
                    }
                    else
                    {
                        MagicUtility.RunAfter(() =>
                        {
                            DoEffectiveStun(stunHandler);
                        }, delay);
                    }
                }
            }
        }
    }

    private void DoEffectiveStun(StunHandler stunHandler)
    {
        // duration is read when the stun is actually applied, so after a delay the current field
        // value is used.
        stunHandler.StunTime = duration;
        stunHandler.ApplyEffectiveStun();
    }
}

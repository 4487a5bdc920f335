/*
 * Adds a camera shake when triggered, either at once or after delay seconds through
 * MagicUtility.RunAfter. Each overload picks the shake direction: forceDirection when
 * enableDirection is set, otherwise a fallback taken from the trigger. That fallback is zero for a
 * plain call, the contact normal for a hit, or the normalized direction passed in.
 */
using Magic.Helpers;
using UnityEngine;

public class ShakeCamAction : OnHitAction
{
    public bool enableDirection = false;
    public Vector3 forceDirection;
    public float delay = 0;
    public ShakeCamData shakeParameters;


    public override void Action(MonoBehaviour actionCaller)
    {
        // Only exactly zero shakes now; any other value, negative included, goes through RunAfter.
        if (delay == 0)
            ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? forceDirection : Vector3.zero);
        else
            MagicUtility.RunAfter(() =>
                ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? forceDirection : Vector3.zero), delay);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        if (delay == 0)
            ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? (Vector2)forceDirection : collision2D.normal);
        else
            MagicUtility.RunAfter(() =>
                ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? (Vector2)forceDirection : collision2D.normal), delay);
    }
    
    public override void Action(Vector2 direction)
    {
        if (delay == 0)
            ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? (Vector2)forceDirection : direction.normalized);
        else
            MagicUtility.RunAfter(() =>
                ShakeCam.ShakeCamInstance.AddShake(shakeParameters, enableDirection ? (Vector2)forceDirection : direction.normalized), delay);
    }

    /// <summary>
    /// The contactPoint argument is ignored, and the collision normal path is reused.
    /// </summary>
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver, atkCpt, originalAttacker, collision2D);
    }
}

/*
 * Triggers a camera zoom centred on a transform through FightZoom.PerformZoom. Hit callbacks use
 * the receiver's transform and plain calls use the caller's. Direction-only calls do nothing,
 * since they carry no transform.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ZoomOnHit : OnHitAction
{
    [FormerlySerializedAs("speed")] public float zoomSpeed = 1;
    [FormerlySerializedAs("speed")] public float zoomOutSpeed = 1;
    public float zoomVal = 30;
    public float duration = 0.2f;

    public bool unscaled = true;
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision)
    {
        // The offset is zero, so the zoom targets the receiver's own position; contact data is
        // unused.
        FightZoom.PerformZoom(receiver.transform, Vector3.zero, zoomSpeed, zoomOutSpeed, zoomVal, duration, unscaled:unscaled);
    }
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver, atkCpt, originalAttacker, collision2D);
    }
    
    public override void Action(Vector2 direction){}

    public override void Action(MonoBehaviour actionCaller)
    {
        FightZoom.PerformZoom(actionCaller.transform, Vector3.zero, zoomSpeed, zoomOutSpeed, zoomVal, duration, unscaled:unscaled);
    }
}

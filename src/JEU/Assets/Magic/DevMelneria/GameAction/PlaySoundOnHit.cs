/*
 * Hit reaction that plays an FMOD event when a damage contact occurs, attached to either the
 * receiver's or the attacker's controller, or played globally. The damage overloads can also set
 * the event's "Attacker" and "Receiver" parameters from SoundEmitter behaviors on each side,
 * translated to list indices through GameplaySoundParamsManager. The overload with an extra
 * contact point forwards to the main one, the direction overload does nothing, and the
 * caller-and-collision overload plays the same event without parameters.
 */
using UnityEngine;

public class PlaySoundOnHit : OnHitAction
{
    [EventRefGuid]
    public string evtRefGuid;
    public bool attach = true;
    public bool onlySpawnAtPosNoAttach;
    public bool addToStoppableList = false;
    public bool touchAttacker = false;
    public bool addParamOfAttackerReceiver;

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision)
    {
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        if (attach)
        {
            // touchAttacker switches the sound from the hit object to the attacking controller.
            Transform toAttach = touchAttacker ? atkCpt.controller.transform : receiver.controller.transform;
            FMOD.Studio.EventInstance instance;
            if (addToStoppableList)
            {
                // Started as a stoppable event; the parameters are then applied to that live
                // instance.
                instance = MagicAudio.StartEventOnTarget(evtRefGuid, toAttach, null, true, onlySpawnAtPosNoAttach);
                ApplyParamFromAtkReceiver(receiver, atkCpt, instance);
            }
            else if (onlySpawnAtPosNoAttach)
            {
                instance = MagicAudio.PlayOneshotAtPosition(evtRefGuid, toAttach.transform.position, null);
                ApplyParamFromAtkReceiver(receiver, atkCpt, instance);
            }
            else
            {
                instance = MagicAudio.SendEventOneShot(evtRefGuid, toAttach);
                ApplyParamFromAtkReceiver(receiver, atkCpt, instance);
            }
        }
        else
        {
            FMOD.Studio.EventInstance instance;
            if (addToStoppableList)
            {
                instance = MagicAudio.StartGlobalEvent(evtRefGuid, true);
                ApplyParamFromAtkReceiver(receiver, atkCpt, instance);
            }
            else
            {
                instance = MagicAudio.SendGlobalEventOneShot(evtRefGuid);
                ApplyParamFromAtkReceiver(receiver, atkCpt, instance);
            }
        }
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver, atkCpt, originalAttacker, collision2D);
    }

    /// <summary>
    /// For example, an attacker whose SoundEmitter has emitterType "Material" and emitter "Metal",
    /// listed third, sets "Attacker" to 2.
    /// </summary>
    private void ApplyParamFromAtkReceiver(DamageReceiver receiver, FightComponent atkCpt, FMOD.Studio.EventInstance evtInstance)
    {
        if (addParamOfAttackerReceiver)
        {
            SoundEmitter soundEmitter = null;
            // A side with no SoundEmitter leaves its parameter unchanged.
            if (atkCpt && atkCpt.controller.TryGetSpecificBehavior(ref soundEmitter))
            {
                var value = GameplaySoundParamsManager.GetCustomParamValue(soundEmitter.emitterType, soundEmitter.emitter);
                evtInstance.setParameterByName("Attacker", value);
            }
            // Reset so that a failed lookup on the receiver cannot reuse the attacker's emitter.
            soundEmitter = null;
            if (receiver && receiver.controller.TryGetSpecificBehavior(ref soundEmitter))
            {
                var value = GameplaySoundParamsManager.GetCustomParamValue(soundEmitter.emitterType, soundEmitter.emitter);
                evtInstance.setParameterByName("Receiver", value);
            }
        }
    }

    public override void Action(Vector2 direction)
    {
    }

    /// <summary>
    /// Attaches to the calling object itself rather than to a controller.
    /// </summary>
    public override void Action(MonoBehaviour caller, ContactPoint2D collision2D)
    {
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        if (attach)
        {
            
            Transform toAttach = caller.gameObject.transform;
            if (addToStoppableList)
            {
                MagicAudio.StartEventOnTarget(evtRefGuid, toAttach, null, true, onlySpawnAtPosNoAttach);
            }
            else
            {
                // Spawns at the collision contact point instead of the caller's transform.
                if (onlySpawnAtPosNoAttach)
                    MagicAudio.PlayOneshotAtPosition(evtRefGuid, collision2D.point, null);
                else
                    MagicAudio.SendEventOneShot(evtRefGuid, toAttach);
            }
        }
        else
        {
            if (addToStoppableList)
            {
                MagicAudio.StartGlobalEvent(evtRefGuid, true);
            }
            else
            {
                MagicAudio.SendGlobalEventOneShot(evtRefGuid);
            }
        }
    }
}

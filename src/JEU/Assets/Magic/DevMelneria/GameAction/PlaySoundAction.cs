/*
 * Game action that plays one FMOD event when triggered, either attached to the receiver or as a
 * global sound. Flags choose between a stoppable started event, a one-shot with a local parameter,
 * or a plain one-shot at a position, on a 2D rigidbody or on a transform. The local parameter
 * value is the index of ValueToSet in the parameter's possible values. The resulting instance is
 * kept in the instance field and may be registered with the controller's
 * ControllerAudioEventHandler so it can be paused with it.
 */
using FMOD.Studio;
using UnityEngine;

public class PlaySoundAction : GameAction
{
    [EventRefGuid]
    public string eventRefGuid;

    public bool attachToReceiver = true;
    [Tooltip("Force the sound to attach to the action emitter transform and not the controller")]
    public bool dontAttachToController;
    public bool onlySpawnAtPosNoAttach;
    public bool useRigidBody;
    public bool addToStoppableList = false;
    public bool setLocalParam = false;
    [Tooltip("Register the sound instance to the controller who call the action. The controller need to have a ControllerAudioEventHandler to be registered.")]
    public bool registerToController = false;
    [GameplaySoundParam]
    public string paramToChange;
    public string ValueToSet;

    [System.NonSerialized] [HideInInspector]
    public EventInstance instance;

    public override void Action(MonoBehaviour receiver)
    {
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        if (attachToReceiver)
        {
            MagicBehavior magicBehavior = receiver as MagicBehavior;
            // Attaches to the controller's transform unless dontAttachToController is set or the
            // receiver has no controller, in which case the receiver's own transform is used.
            Transform toAttach = !dontAttachToController && magicBehavior != null && magicBehavior.controller != null ? magicBehavior.controller.Transform : receiver.transform;

            BaseControllerMovement movement = null;
            if(magicBehavior && magicBehavior.controller)
            {
                magicBehavior.controller.TryGetSpecificBehavior(ref movement);
            }

            // A rigidbody is only passed when useRigidBody is set and the controller has a
            // movement behavior.
            Rigidbody2D rb = useRigidBody && movement != null ? movement.rigidB2D : null;

            if (addToStoppableList)
            {
                // Stores the instance both locally and in the field so the parameter and the later
                // registration use the same instance.
                var inst = instance = MagicAudio.StartEventOnTarget(eventRefGuid, toAttach, rb, true, onlySpawnAtPosNoAttach);
                if(setLocalParam)
                    inst.setParameterByName(paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet));
                CheckHandle(inst);
            }
            else if(setLocalParam)
            {
                // This one-shot path does not assign the instance field.
                MagicAudio.SendEventOneShotAndChangeParam(eventRefGuid, toAttach, paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet), onlySpawnAtPosNoAttach, rb);
            }
            else
            {
                if (onlySpawnAtPosNoAttach)
                    instance = MagicAudio.PlayOneshotAtPosition(eventRefGuid, toAttach.transform.position, rb);
                else if (useRigidBody)
                    instance = MagicAudio.SendEventOneShot2D(eventRefGuid, toAttach, rb);
                else
                    instance = MagicAudio.SendEventOneShot(eventRefGuid, toAttach);
                CheckHandle(instance);
            }
        }
        else
        {
            // Without attachment the event plays globally, with no position.
            if (addToStoppableList)
            {
                var inst = instance = MagicAudio.StartGlobalEvent(eventRefGuid, true);
                if (setLocalParam)
                    inst.setParameterByName(paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet));
                CheckHandle(inst);
            }
            else if (setLocalParam)
            {
                MagicAudio.SendGlobalEventOneShotAndChangeParam(eventRefGuid, paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet));
            }
            else
            {
                instance = MagicAudio.SendGlobalEventOneShot(eventRefGuid);
                CheckHandle(instance);
            }
        }

        if (registerToController && receiver != null)
        {
            MagicCustomController myController = null;
            // The receiver may itself be the controller, or a behavior belonging to one.
            var custControl = receiver as MagicCustomController;
            if (custControl != null)
                myController = custControl;
            else
            {
                var magicBehav = receiver as MagicBehavior;
                if(magicBehav != null)
                    myController = magicBehav.controller;
            }

            ControllerAudioEventHandler audioHand = null;
            // Registration only happens when the controller has a ControllerAudioEventHandler
            // behavior.
            if (myController && myController.TryGetSpecificBehavior(ref audioHand))
            {
                audioHand.RegisterAudioInstance(instance);
            }

        }
    }


    private void CheckHandle(EventInstance evtInstance)
    {
        if (evtInstance.hasHandle()) { }
    }


    /// <summary>
    /// "None" counts as no parameter chosen.
    /// </summary>
    bool ParamIsSet { get => !string.IsNullOrEmpty(paramToChange) && paramToChange != "None"; }

    string[] PossibleValues
    {
        get
        {
            var param = GameplaySoundParamsList.Instance.GetParam(paramToChange);
            if (param != null)
            {
                return param.possibleValues;
            }
            return new string[0];
        }
    }
}

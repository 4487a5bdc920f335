/*
 * Updatable game action that starts an FMOD event when launched and optionally stops it and plays
 * a second event when the action ends. GetParam runs at launch and builds a
 * PlayUpdatableSoundParams holding the target, its movement behavior and the started instance;
 * that object is handed back to PerformActionAtEnd, and to PerformActionEveryFrame in subclasses.
 * Only when stopStartEventOnExit is set is a held instance kept; otherwise a one-shot is fired and
 * nothing is left to stop.
 */
using FMOD.Studio;
using UnityEngine;

public class PlayUpdatableSoundAction : UpdatableGameAction
{
    [EventRefGuid]
    public string startEventGUID;

    [Space]
    public bool playOtherEventOnExit;
    [EventRefGuid]
    public string exitEventGuid;
    public bool stopStartEventOnExit = true;
    public bool setLocalParam;
    [GameplaySoundParam]public string paramToChange;
    public string ValueToSet;

    public bool useRigidBody;

    [Tooltip("Register the sound instance to the controller who call the action. The controller need to have a ControllerAudioEventHandler to be registered.")]
    public bool registerToController = false;

    /// <summary>
    /// Per-launch state shared between the start, per-frame and end callbacks.
    /// </summary>
    public class PlayUpdatableSoundParams
    {
        public GameObject target;
        public BaseControllerMovement movement;
        public EventInstance evtInstance;
    }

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

    public override object GetParam(MonoBehaviour actionCaller)
    {
        var myParam = new PlayUpdatableSoundParams();

        var magicCpt = actionCaller as MagicBehavior;
        BaseControllerMovement controllerMovement = null;
        if (magicCpt != null)
        {
            magicCpt.controller?.TryGetSpecificBehavior(ref controllerMovement);
        }

        // A rigidbody is used only when requested and a movement behavior was found.
        Rigidbody2D rb = useRigidBody && controllerMovement ? controllerMovement.rigidB2D : null;

        myParam.target = actionCaller.gameObject;
        myParam.movement = controllerMovement;

        if (stopStartEventOnExit)
        {
            // Kept in the launch state so that PerformActionAtEnd can stop this exact instance.
            myParam.evtInstance = MagicAudio.StartEventOnTarget(startEventGUID, myParam.target.transform, rb, false, false);
            if(setLocalParam)
                myParam.evtInstance.setParameterByName(paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet));
        }
        else
        {
            // One-shot path: evtInstance stays at its default value.
            if(setLocalParam)
                MagicAudio.SendEventOneShotAndChangeParam(startEventGUID, myParam.target.transform, paramToChange, GameplaySoundParamsManager.GetCustomParamValue(paramToChange, ValueToSet), false, rb);
            else
            {
                EventInstance instance;
                if(useRigidBody)
                    instance = MagicAudio.SendEventOneShot2D(startEventGUID, myParam.target.transform, rb);
                else
                    instance = MagicAudio.SendEventOneShot(startEventGUID, myParam.target.transform);
                if (instance.hasHandle()) { }
            }
        }

        // When no held instance was started, the default instance is passed and
        // RegisterAudioInstance discards it if it is not valid.
        if (registerToController && magicCpt != null)
        {
            RegisterAudioEvent(magicCpt.controller, myParam.evtInstance);
        }

        return myParam;
    }

    void RegisterAudioEvent(MagicCustomController myController, EventInstance instance)
    {
        if (myController == null) return;
        ControllerAudioEventHandler audioHand = null;
        if (myController && myController.TryGetSpecificBehavior(ref audioHand))
        {
            audioHand.RegisterAudioInstance(instance);
        }
    }


    /// <summary>
    /// No per-frame work in this class.
    /// </summary>
    public override bool EveryFrame()
    {
        return false;
    }

    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);

        var target = param as PlayUpdatableSoundParams;

        if (target != null)
        {
            if (stopStartEventOnExit)
            {
                // Stops with fade-out allowed, so the sound tails off instead of cutting.
                MagicAudio.StopEvent(target.evtInstance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT, true);
            }

            if (playOtherEventOnExit)
            {
                // The exit sound is a one-shot on the same target.
                var instance = MagicAudio.SendEventOneShot(exitEventGuid, target.target.transform);
                if (instance.hasHandle()) { }
            }
        }
    }
}

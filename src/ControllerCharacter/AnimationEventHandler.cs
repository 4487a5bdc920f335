/*
 * Plays FMOD sounds requested by animation events, and the "StopAtEndAnim" variants stop their
 * sounds when the animation moves on. Those variants record the sound instance and take a snapshot
 * of the current state: either the state machine's lowest active tag or the Animator's layer 0
 * state. While any recorded sound exists, OnUpdate compares the current state with that snapshot.
 * On a change it stops every recorded sound with fade-out and clears the list.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationEventHandler : MagicBehavior , IOnUpdate
{
    public bool useStateMachineInstead;
    public ControllerAnimation anim;
    public StateMachine states;

    protected string currentStateS = "";
    protected string previousStateS = "";

    protected AnimatorStateInfo currentState;
    protected AnimatorStateInfo previousState;
    protected List<FMOD.Studio.EventInstance> soundEvents = new List<FMOD.Studio.EventInstance>();

    public void OnEnable()
    {
        // Seeding both states from the live Animator keeps the first comparison in OnUpdate from
        // seeing a change that didn't happen.
        if (anim && anim.Animator)
        {
            currentState = anim.Animator.GetCurrentAnimatorStateInfo(0);
            previousState = currentState;
        }
    }


    public void PlayEventStringStopAtEndAnim(string evtPath)
    {
        soundEvents.Add(MagicAudio.SendEventOneShot(evtPath, transform, ""));
        if (useStateMachineInstead)
        {
            previousStateS = states.GetLowestActiveStateTag();
        }
        else if (anim && anim.Animator)
        {
            previousState = anim.Animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    public void PlayEventString(string evtPath)
    { 
        MagicAudio.SendEventOneShot(evtPath, transform, "");
    }
    public void PlayEventStringObj(PlaySoundAction evt)
    {
        if (evt == null)
        {
            if (controller == null)
            {
                // Without a controller, the message names this object and its root so the failing
                // object can still be found.
                MagicDebug.DebugLogError("Received null PlaySoundAction event for " + gameObject.name + " ( " + transform.root.name + ")");
            }
            else
                MagicDebug.DebugLogError("Received null PlaySoundAction event for " + controller?.name, controller);
        }
        else
        {
            evt.Action(this);
        }
    }
    public void PlayEventStringObjStopAtEndAnim(PlaySoundAction evt)
    {
        // Returns silently when no action is given, unlike PlayEventStringObj, which logs an
        // error.
        if (!evt)
        {
            return;
        }

        evt.Action(this);
        // evt.instance is read after Action has run, so it holds whatever instance Action left
        // there.
        soundEvents.Add(evt.instance);
        if (useStateMachineInstead)
        {
            previousStateS = states.GetLowestActiveStateTag();
        }
        else if (anim && anim.Animator)
        {
            previousState = anim.Animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    protected override void LinkAllDependencies()
    {
        if (anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();

        }
        if (states == null)
        {
            states = controller.GetComponentInChildren<StateMachine>();
        }
    }

    public void OnUpdate()
    {
        if (soundEvents.Count > 0)
        {
            if (useStateMachineInstead)
            {
                currentStateS = states.GetLowestActiveStateTag();
                if (!currentStateS.Equals(previousStateS))
                {
                    ClearSoundAtEndAnim();
                    previousStateS = currentStateS;
                }
            }
            else if (anim && anim.Animator)
            {
                currentState = anim.Animator.GetCurrentAnimatorStateInfo(0);
                // Only short name hashes are compared, so only a move to a differently named state
                // stops the sounds.
                if (currentState.shortNameHash != previousState.shortNameHash)
                {
                    ClearSoundAtEndAnim();
                    previousState = currentState;
                }
            }
        }
    }
    protected void ClearSoundAtEndAnim()
    {
        foreach (var item in soundEvents)
        {
            // Every tracked instance is stopped with FMOD's fade-out mode, then the list is
            // emptied so the next state starts with none.
            MagicAudio.StopEvent(item, FMOD.Studio.STOP_MODE.ALLOWFADEOUT, true);
        }
        soundEvents.Clear();
    }
}

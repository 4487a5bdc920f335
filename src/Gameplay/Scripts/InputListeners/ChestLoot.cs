/*
 * A chest that loots when a player activates it, and can save whether it was opened. With
 * playerAnim set, it plays an open animation on the player. If spineEvent is set, it freezes the
 * player's movement and turning and waits for that Spine event before looting. EffectiveActivate
 * does the actual loot: it runs the base trigger activation, hides the map icon and raises a
 * one-shot "Activate" link event. Linked objects poll SendEvent, and UseEvent clears it. Saved
 * data holds only isLooted; restoring it disables input and puts the animator in the opened state.
 */
using Magic.GPE.Link;
using Magic.Helpers;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.Events;
using static SaveIdentifierHolder;

public class ChestLoot : InputListenerTrigger, ILinkedObject, ILevelSaved
{
    public MapIconOwner mapIconOwner;
    public bool saveSpawnerStatus = true;

    /// <summary>
    /// Raised on loot and cleared by UseEvent, OnEnable or OnDisable, so a later enable does not
    /// resend an old event.
    /// </summary>
    bool shouldSendEvt;

    protected bool isLooted;

    protected ChestLootSaveData loadedData;

    [BoxGroup("Player Open Anim", true, false, 0)]
    public bool playerAnim;
    [BoxGroup("Player Open Anim", true, false, 0)]
    public string openAnimName = "";
    [BoxGroup("Player Open Anim", true, false, 0)]
    public string spineEvent = "";

    UserControllableSimple controllerPlayer = null;
    ControllerAnimation anim = null;
    SkeletonAnimation skelanim = null;
    BaseControllerMovement mov = null;
    UturnHandler uturn = null;
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (mapIconOwner == null)
            mapIconOwner = controller.GetComponentInChildren<MapIconOwner>();
    }

    /// <summary>
    /// The player's animation, skeleton, movement and turn components are cached so
    /// HandleAnimationStateEvent can restore them later.
    /// </summary>
    protected override void Activate(UserControllableSimple obj)
    {
        if(playerAnim)
        {
            controllerPlayer = obj;
            anim = controllerPlayer.controller.GetComponentInChildren<ControllerAnimation>();
            skelanim = controllerPlayer.controller.GetComponentInChildren<SkeletonAnimation>();
            mov = controllerPlayer.controller.GetComponentInChildren<BaseControllerMovement>();
            uturn = controllerPlayer.controller.GetComponentInChildren<UturnHandler>();

            // Looting is deferred to the Spine event. Without a spineEvent or a skeleton, looting
            // happens immediately, and the open animation is still played either way.
            if (spineEvent != "" && skelanim != null)
            {
                skelanim.AnimationState.Event += HandleAnimationStateEvent;
                mov.SetCanMoveOverride(false);
                uturn.CanFlipCharacter = false;
            }
            else
                EffectiveActivate(obj);
            if (anim)
            {
                anim.PlayAnim(openAnimName);
                return;
            }
        }
        else
        {
            EffectiveActivate(obj);
        }
    }

    protected void EffectiveActivate(UserControllableSimple obj)
    {
        base.Activate(obj);
        if (mapIconOwner)
            mapIconOwner.Hide();

        isLooted = true;
        shouldSendEvt = true;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        shouldSendEvt = false;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        shouldSendEvt = false;
    }


    MagicEvent evt = new MagicEvent();

    /// <summary>
    /// The same MagicEvent instance is reused. A null result means there is nothing to send.
    /// </summary>
    public MagicEvent SendEvent()
    {
        if (shouldSendEvt)
        {
            evt.canSendEvent = true;
            evt.eventName = "Activate";
            return evt;
        }

        return null;
    }

    public void ReceiveEvent(MagicEvent magicEvent)
    {
    }

    public void Connect(ILinkedObject receiverLinkedObject)
    {
    }

    public void UseEvent()
    {
        shouldSendEvt = false;
        evt.canSendEvent = false;
    }

    /// <summary>
    /// Only the named event loots. The handler removes itself afterwards, so later occurrences of
    /// that event do not loot again.
    /// </summary>
    public void HandleAnimationStateEvent(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.data.name == spineEvent)
        {
            mov.SetCanMoveOverride(true);
            uturn.CanFlipCharacter = true;
            EffectiveActivate(controllerPlayer);
            skelanim.AnimationState.Event -= HandleAnimationStateEvent;
        }
    }

    /// <summary>
    /// A null result means nothing is saved. Otherwise the loaded object is reused, or created on
    /// first save, and updated.
    /// </summary>
    public virtual GPESaveData FillSavableData()
    {
        if (!saveSpawnerStatus)
            return null;

        if (loadedData == null)
            loadedData = new ChestLootSaveData();

        loadedData.isLooted = isLooted;
        return loadedData;
    }

    public virtual void ApplySavableData(GPESaveData saveData)
    {
        if (!saveSpawnerStatus)
            return;

        // Data of any other type is ignored and the chest keeps its current state.
        if (!(saveData is ChestLootSaveData))
            return;

        loadedData = saveData as ChestLootSaveData;
        if (loadedData.isLooted)
        {
            isLooted = true;
            // A looted chest can no longer be triggered. The animator is forced into the
            // near-and-activated state, so it shows as opened without replaying the loot.
            inputListerner.enabled = false;
            animator.SetBool(data.isNearAnimParam, true);
            animator.SetTrigger(data.onActivateAnimTrigger);
        }
    }

    [System.Serializable]
    public class ChestLootSaveData : GPESaveData
    {
        public bool isLooted;
    }
}

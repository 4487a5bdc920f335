/*
 * Runs a list of GameActions on one chosen Unity event: trigger enter, trigger exit, Start,
 * OnEnable or OnDisable. Trigger events must pass a collider tag filter and can also be filtered
 * by the collider's controller type. After a trigger, the GameObject can deactivate itself. `None`
 * matches no event, so the list never runs from here.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections.Generic;
using UnityEngine;


public class TriggerActionList : MagicBehavior, IDeepReferencer
{
    public enum TriggerType
    {
        OnTriggerEnter,
        OnStart,
        OnEnable,
        OnDisable,
        OnTriggerExit,
        None
    }

    public TriggerType triggerType;

    public bool disableAfterTrigger;

    public List<string> tagToReact;
    [Space]
    public bool checkTag = true;
    [Space]
    public bool checkControllerType;
    public bool getControllerInParent;
    [ControllerTypes]
    public List<string> acceptedControllerType;
    [Space]
    public List<GameAction> actions;

    /// <summary>
    /// Exposes this component as the holder object.
    /// </summary>
    public Object Holder
    {
        get
        {
            return this;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (triggerType != TriggerType.OnTriggerEnter)
            return;

        // Skipping the tag check lets any collider through. It still has to pass the
        // controller-type filter.
        if (!checkTag || tagToReact.Contains(collision.tag))
        {
            if (IsControllerTypeValid(collision))
            {
                DoActions();
                DisableIfNeeded();
            }
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (triggerType != TriggerType.OnTriggerExit)
            return;

        if (!checkTag || tagToReact.Contains(collision.tag))
        {
            if (IsControllerTypeValid(collision))
            {
                DoActions();
                DisableIfNeeded();
            }
        }
    }

    /// <summary>
    /// Null entries are skipped, and each action gets this component as its caller. Subclasses
    /// override this method to change what a trigger does.
    /// </summary>
    protected virtual void DoActions()
    {
        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i] != null)
                actions[i].Action(this);
        }
    }

    /// <summary>
    /// Deactivating the object also ends its trigger callbacks, so `disableAfterTrigger` makes the
    /// list fire at most once per activation.
    /// </summary>
    protected void DisableIfNeeded()
    {
        if (disableAfterTrigger)
            gameObject.SetActive(false);
    }

    void Start()
    {
        if (triggerType != TriggerType.OnStart)
            return;

        DoActions();
        DisableIfNeeded();
    }

    private void OnEnable()
    {
        if (triggerType != TriggerType.OnEnable)
            return;

        DoActions();
        DisableIfNeeded();
    }

    private void OnDisable()
    {
        if (triggerType != TriggerType.OnDisable)
            return;

        DoActions();
        DisableIfNeeded();
    }

    protected override void LinkAllDependencies()
    {
    }

    /// <summary>
    /// Passes when the filter is off. Fails when no controller is found on the collider, or on its
    /// parents when `getControllerInParent` is set. Otherwise the controller's type must be in the
    /// accepted list.
    /// </summary>
    protected bool IsControllerTypeValid(Collider2D col)
    {
        if (!checkControllerType)
            return true;

        MagicCustomController controller = null;

        if (getControllerInParent)
            controller = col.GetComponentInParent<MagicCustomController>();
        else
            controller = col.GetComponent<MagicCustomController>();

        if (controller == null)
            return false;

        return acceptedControllerType.Contains(controller.controllerType);
    }
}

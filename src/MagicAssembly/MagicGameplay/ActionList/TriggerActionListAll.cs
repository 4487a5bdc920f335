/*
 * Toggles between a start set and a stop set of actions. The first trigger starts the
 * UpdatableGameActionGroup and runs `actions`, and the next trigger stops the group and runs
 * `stopActions`. An event fires the toggle when it matches either `triggerType` or
 * `triggerTypeExit`. For example, OnTriggerEnter and OnTriggerExit start on enter and stop on
 * exit. OnRelease marks a pool release so that the following OnDisable resets the toggle, which
 * makes a reused instance start fresh.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections.Generic;
using UnityEngine;

public class TriggerActionListAll : TriggerActionList, IPooled
{

    public TriggerType triggerTypeExit;
    public bool triggerExitOnDestroy;

    /// <summary>
    /// Tells whether the next DoActions starts (false) or stops (true).
    /// </summary>
    private bool isStarted;

    public GameAction[] stopActions;
    public UpdatableGameActionGroup UpdatableGameAction;

    /// <summary>
    /// Set by OnRelease and read once by the next OnDisable or OnDestroy, which then clears it.
    /// </summary>
    bool justeRelease = false;


    /// <summary>
    /// The same call starts or stops depending on `isStarted`. This means which event fired does
    /// not matter, only how many toggles have happened.
    /// </summary>
    protected override void DoActions()
    {
        if (isStarted == false)
        {
            isStarted = true;
            UpdatableGameAction.StartAll(this);

            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i] != null)
                    actions[i].Action(this);
            }

        }
        else
        {
            isStarted = false;
            UpdatableGameAction.StopAll(this);

            for (int i = 0; i < stopActions.Length; i++)
            {
                if (stopActions[i] != null)
                {
                    stopActions[i].Action(this);
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Both types are checked. If both are OnTriggerEnter, each entry toggles, so entries
        // alternate between start and stop.
        if (triggerType != TriggerType.OnTriggerEnter && triggerTypeExit != TriggerType.OnTriggerEnter)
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

    void OnTriggerExit2D(Collider2D collision)
    {
        if (triggerType != TriggerType.OnTriggerExit && triggerTypeExit != TriggerType.OnTriggerExit)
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

    void Start()
    {
        if (triggerType != TriggerType.OnStart && triggerTypeExit != TriggerType.OnStart)
            return;

        DoActions();
        DisableIfNeeded();
    }

    private void OnEnable()
    {
        if (triggerType != TriggerType.OnEnable && triggerTypeExit != TriggerType.OnEnable)
            return;

        DoActions();
        DisableIfNeeded();
    }

    private void OnDisable()
    {
        // When OnDisable is not a trigger event, it only resets the toggle after a pool release,
        // so the instance starts again when reused.
        if (triggerType != TriggerType.OnDisable && triggerTypeExit != TriggerType.OnDisable)
        {
            if (justeRelease == true)
            {
                isStarted = false;
                justeRelease = false;
            }
            return;
        }

        DoActions();
        DisableIfNeeded();

        // With no exit type there is no stop event, so the toggle is reset and the next event
        // starts again instead of stopping.
        if (triggerTypeExit == TriggerType.None || justeRelease == true)
        {
            isStarted = false;
            justeRelease = false;
        }
    }

    private void OnDestroy()
    {
        // Runs only when `triggerExitOnDestroy` is set and a start is pending. Because `isStarted`
        // is true, DoActions takes the stop branch.
        if (triggerExitOnDestroy == false || isStarted == false)
            return;
        DoActions();
        DisableIfNeeded();
        if (triggerTypeExit == TriggerType.None || justeRelease == true)
        {
            isStarted = false;
            justeRelease = false;
        }
    }

    /// <summary>
    /// Needs no preparation before pooling and yields at once.
    /// </summary>
    public System.Collections.IEnumerator OnPrePool()
    {
        yield return MagicSlicer.ReturnInstant;
    }

    public void OnInstantiate()
    {

    }

    /// <summary>
    /// Only marks the release. The reset happens in OnDisable.
    /// </summary>
    public void OnRelease()
    {
        justeRelease = true;
    }
}

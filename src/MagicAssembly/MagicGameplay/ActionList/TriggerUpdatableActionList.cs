/*
 * Starts an UpdatableGameActionGroup when a collider with a listed tag enters. It stops the group
 * either when a tagged collider exits, or `duration` seconds after entry, depending on
 * `triggerType`. `done` blocks new starts until the end step runs or the object is enabled again.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;


public class TriggerUpdatableActionList : MonoBehaviour
{
    public enum TriggerType
    {
        OnTriggerEnterThenExit,
        OnTriggerEnterThenDuration
    }

    public TriggerType triggerType = TriggerType.OnTriggerEnterThenDuration;
    public bool disableAfterUse = true;
    [Space]
    [Min(0.01f)]
    public float duration = 5;
    [Space]
    public UpdatableGameActionGroup actions;
    [Space]
    public List<string> tagToReact;


    bool done = false;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (done) return;

        if (tagToReact.Contains(collision.tag))
        {
            done = true;

            actions.StartAll(this);

            if (triggerType == TriggerType.OnTriggerEnterThenDuration)
                MagicUtility.RunAfter(ToDoAtEnd, duration, false);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        // Exits only matter in enter-then-exit mode, and only after a start.
        if (done == false || triggerType != TriggerType.OnTriggerEnterThenExit)
            return;

        if (tagToReact.Contains(collision.tag))
        {
            ToDoAtEnd();

            if (disableAfterUse)
                gameObject.SetActive(false);
        }
    }

    void ToDoAtEnd()
    {
        done = false;

        actions.StopAll(this);

        // A destroyed component or GameObject compares as false here, so a late timer callback
        // stops the actions without touching the object.
        if (this && gameObject && disableAfterUse)
            gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        // Re-enabling lets a used, deactivated trigger fire again.
        done = false;
    }
}

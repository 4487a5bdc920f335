/*
 * Applies the inherited flag list when a collider whose tag is listed in tagToReact enters this 2D
 * trigger. startTime records the activation and, while it is non-zero, blocks further activations.
 * With timeLimit on, Update removes the flags once timerForTimeLimit real seconds have passed and
 * resets startTime. Otherwise disableAfterUse deactivates the object right away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class AddGlobalFlagTrigger : AddGlobalFlag
{
    public List<string> tagToReact;
     
    [Tooltip("Enable to remove flag after time")]
    [FormerlySerializedAs("timeLimite")]
    public bool timeLimit = false;
    
    [Tooltip("Time limite to remove flag")]
    [FormerlySerializedAs("timerForTimeLimite")]
    public float timerForTimeLimit;
    
    [Tooltip("Disable the trigger after use")]
    public bool disableAfterUse = true;


    public void Update()
    {
        if (timeLimit)
        {
            CheckTimeLimit();
        }
    }

    /// <summary>
    /// Realtime of activation, where zero means ready. Without timeLimit nothing resets it, so with
    /// disableAfterUse off the trigger fires only once.
    /// </summary>
    private float startTime;
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if(tagToReact.Contains(collision.tag) && startTime==0)
        {
            
            AddFlagListToGlobalFlags();

            startTime = Time.realtimeSinceStartup;
            
            //if we do not need to check time, we suppose that we disable when we use
            if (!timeLimit)
            {
                // With timeLimit on, deactivation is left to RemoveAddedFlag, since an inactive
                // object gets no Update to run the timer.
                if (disableAfterUse)
                {
                    this.gameObject.SetActive(false);

                }
            }
        }

    }

    private void CheckTimeLimit()
    {
        if (startTime > 0)
        {
            // Uses unscaled real time, so slowing the game through timeScale does not delay
            // removal. Example: timer 5 and activation at 12.0 s remove the flags on the first
            // Update after 17.0 s.
            if (Time.realtimeSinceStartup - startTime > timerForTimeLimit)
            {
                RemoveAddedFlag();
            }
        }
    }

    private void RemoveAddedFlag()
    {
        RemoveFlagListToGlobalFlags();

        if (disableAfterUse)
        {
            this.gameObject.SetActive(false);

        }

        startTime = 0;
    }
}

/*
 * Keeps a pool of status-effect icons under feedbackHolder and shows one icon per registered
 * status behavior. Registration takes an icon from the queue of free ones, creating pooled
 * instances when the queue is empty or holds a broken icon, and activates it one fixed frame
 * later. During that frame the status sits in waitingOneFrameFeedbacks, so a repeated registration
 * is ignored. Init then moves the icon into actualsFeedbacks. Icons hand themselves back through
 * UnRegisterEffet, which returns them to the free queue.
 */
using Magic.Collectionnable;
using Magic.Game.Blockable.Status.Behavior.Generic;
using Magic.Game.Blockable.Status.Behavior.Generic.Datas;
using Magic.Game.Collectionnable.Keys;
using Magic.Game.Puzzle.Windmill;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Player;
using Magic.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Script to manage the "EffectFeedbackIconUI" used to display temporary effect on the player
/// </summary>
public class EffectFeedbackUIManager : UIModule
{
    public MagicAsset module;
    public int preInstantiateFeebackCount = 10;
    public Transform feedbackHolder;
    List<EffectFeedbackIconUI> actualsFeedbacks = new List<EffectFeedbackIconUI>();
    Queue<EffectFeedbackIconUI> avalaibleFeedback = new Queue<EffectFeedbackIconUI>();
    List<GenericStatusBehavior> waitingOneFrameFeedbacks = new List<GenericStatusBehavior>();

    /// <summary>
    /// Register the effectFeedback on the player.
    /// </summary>
    public void RegisterStatuEffect(GenericStatusData data, GenericStatusBehavior statuBhv)
    {
        // A status gets at most one icon, whether it is already shown or still pending.
        if (FeedbackForStatusExists(statuBhv) || StatusIsWaitingOneFrame(statuBhv))
            return;

        EffectFeedbackIconUI feedback = avalaibleFeedback.Count == 0 ? null : avalaibleFeedback.Dequeue();

        // Up to 20 attempts are made. Each one creates a pooled icon at the back of the queue and
        // dequeues the front, so free icons that fail IsValid are dropped and replaced.
        for (int i = 0; (feedback == null || !IsValid(feedback)) && i < 20; i++)
        {
            InstantiateNewEffectFeedback();
            feedback = avalaibleFeedback.Dequeue();
        }

        waitingOneFrameFeedbacks.Add(statuBhv);

        // The icon only becomes visible one fixed frame later, using the captured data, status and
        // icon.
        MagicUtility.RunAfterOneFixedFrame(()=> { Init(data, statuBhv,feedback); });
    }

    bool FeedbackForStatusExists(GenericStatusBehavior status)
    {
        foreach (EffectFeedbackIconUI feedback in actualsFeedbacks)
            if (feedback.AssociatedStatuBehaviour == status)
                return true;
        return false;
    }

    bool StatusIsWaitingOneFrame(GenericStatusBehavior status) => waitingOneFrameFeedbacks.Contains(status);
    bool IsValid(EffectFeedbackIconUI toTest)
    {
        try
        {
            if (toTest.backgroundImage != null &&
                toTest.cooldownImage != null &&
                toTest.timerImage != null)
            {
                // Writing the color back to itself touches the image, so an image that throws on
                // access counts as invalid and does not stop registration.
                toTest.backgroundImage.color = toTest.backgroundImage.color;
                return true;
            }
        }
        catch
        {
            return false;
        }
        return false;
    }

    void Init(GenericStatusData data, GenericStatusBehavior statuBhv, EffectFeedbackIconUI feedback)
    {
        feedback.InitStatu(data, statuBhv);
        feedback.gameObject.SetActive(true);
        // Being the last sibling puts the newest icon at the end of the holder's layout order.
        feedback.transform.SetAsLastSibling();
        actualsFeedbacks.Add(feedback);
        waitingOneFrameFeedbacks.Remove(statuBhv);
    }

    void InstantiateNewEffectFeedback()
    {
        (GameObject obj, PooledObject pool) = PoolManager.Instantiate(module, feedbackHolder);

        if (pool != null && obj != null)
        {
            EffectFeedbackIconUI cur = obj.GetComponent<EffectFeedbackIconUI>();
            avalaibleFeedback.Enqueue(cur);
            cur.transform.localScale = Vector3.one;
            // Pooled icons start hidden at unit scale. Manager lets the icon call UnRegisterEffet
            // later.
            cur.gameObject.SetActive(false);
            cur.Manager = this;
        }
    }

    internal void UnRegisterEffet(EffectFeedbackIconUI effectFeedbackIconUI)
    {
        // The Contains check stops an icon from being queued twice when it is unregistered more
        // than once.
        if (!avalaibleFeedback.Contains(effectFeedbackIconUI))
        {
            avalaibleFeedback.Enqueue(effectFeedbackIconUI);
            actualsFeedbacks.Remove(effectFeedbackIconUI);
        }
    }
}

/*
 * Keeps at most one of a set of effect objects shown at a time, picking the one whose GameObject
 * name equals the given animation name and otherwise showing defaultGO.
 */
using MagicGameplay;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class CustomEffectEnabler : MagicBehavior, IOnAwake
{
    public List<GameObject> toActivateOnPlayAnim = new List<GameObject>();
    public GameObject defaultGO;
    private GameObject currentEnable;

    protected override void LinkAllDependencies()
    {

    }
    public void OnAwake()
    {
        // Starts tracking defaultGO so the first EnableObject call has something to hide.
        if (currentEnable == null)
            currentEnable = defaultGO;
    }

    public void EnableObject(string animName)
    {
        if (toActivateOnPlayAnim.Count > 0)
        {
            // For example, "Attack" selects a child object named exactly "Attack"; otherwise the
            // lookup returns null.
            var toActivate = toActivateOnPlayAnim.Find(p => p.name == animName);

            // Hiding comes before showing, so re-selecting the current object leaves it visible.
            currentEnable.SetActive(false);
            if (toActivate == null)
            {
                toActivate = defaultGO;
            }
            toActivate.SetActive(true);
            currentEnable = toActivate;

        }
    }
    private void DisableAllGameObject()
    {
        for (int i = 0; i < toActivateOnPlayAnim.Count; i++)
        {
            toActivateOnPlayAnim[i].SetActive(false);
        }
    }
}

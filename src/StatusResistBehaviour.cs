/*
 * Decides whether an incoming status is blocked for this unit. Each StatusResistData is matched to
 * the status by name. Full immunity always blocks. Otherwise a per-status resist gauge gains a
 * percentage on each attempt and blocks until it reaches 100; then the status goes through and an
 * optional temporary immunity window starts. Update drains the gauges, counts down the immunity
 * windows and advances the cooldown that limits floating resist or immune text to one per 0.15 s.
 * timesProc picks the percentage when it varies with times applied, and the onResist and onImmune
 * actions run with the controller.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Magic.Helpers;
using UnityEngine;

public class StatusResistBehaviour : MagicBehavior, IOnAwake
{
    public StatusResistData[] resistances;
    [Space]
    public GameAction[] onResist;
    public GameAction[] onImmune;
    [Space]
    public Vector3 feedbackOffset;
    public float textSize = 0.65f;
    public bool showDebug;
    
    /// <summary>
    /// Gauges still filling, at most one per status name, because IsBeingResisted finds an existing
    /// gauge before a new one is added.
    /// </summary>
    List<ResistingStatus> currentlyResisting;
    /// <summary>
    /// Gauges that reached 100 and are in their immunity window, moved here from
    /// currentlyResisting.
    /// </summary>
    List<ResistingStatus> tempImmunity;

    /// <summary>
    /// Shared by all resisted statuses: incremented when no resistance matches and when a gauge
    /// fills; this class never resets it.
    /// </summary>
    private int timesProc;

    /// <summary>
    /// Starts at 0, so no feedback text can spawn until 0.15 s of Update time have passed.
    /// </summary>
    private float currentFeedbackCooldown;
    private float feedbackDelay = 0.15f;
    
    public void OnAwake()
    {
        currentlyResisting = new List<ResistingStatus>();
        tempImmunity = new List<ResistingStatus>();
    }

    /// <summary>
    /// Returns true when the status is blocked and false when it may apply; the first matching
    /// resistance decides.
    /// </summary>
    public bool CheckResistances(GenericStatusData status, StatusBehavior beh)
    {
        if (status == null)
        {
            return false;
        }

        // Matches by asset name, not by reference.
        foreach (StatusResistData data in resistances)
        {
            if (data.resistedStatus.name == status.name)
            {
                if (data.isImmune)
                {
                    SpawnFeedback(data, Color.white, data.immune_term);
                    
                    foreach (GameAction action in onImmune)
                    {
                        action.Action(controller);
                    }
                    
                    return true;
                }

                if (IsInTempImmunity(status))
                {
                    //check si le status qui tente d'apply a déjà reçu une instance
                    bool shouldDisplay = false;
                    // The text is shown only when the unit does not already carry this status; the
                    // immune actions run either way.
                    foreach (GenericStatusBehavior currentStatuses in beh.AllEffects)
                    {
                        if (currentStatuses.MyStatuData.name == data.resistedStatus.name)
                        {
                            shouldDisplay = true;
                            break;
                        }
                    }

                    if (!shouldDisplay)
                    {
                        SpawnFeedback(data, Color.white, data.immune_term);
                    }

                    foreach (GameAction action in onImmune)
                    {
                        action.Action(controller);
                    }
                    
                    return true;
                }

                ResistingStatus resist = null;

                if (IsBeingResisted(status, ref resist))
                {
                    return IncreaseResistingCap(resist, data);
                }
                else
                {
                    ResistingStatus newResist = new ResistingStatus(data);
                    currentlyResisting.Add(newResist);
                    return IncreaseResistingCap(newResist, data);
                }
            }
        }
        
        // Reached only when no resistance matched the status.
        timesProc++;
        
        return false;
    }

    void SpawnFeedback(StatusResistData data, Color color, string term)
    {
        if (currentFeedbackCooldown >= feedbackDelay)
        {
            var defaultFeedbackSetting =
                SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetFeedbackSettings(data.resistedStatus.statuFeedback);
            Color selectedColor = color;
            if (defaultFeedbackSetting.damageVisualSettings.changeColor)
            {
                selectedColor = defaultFeedbackSetting.damageVisualSettings.color;
            }
            FeedbackTextSpawner.SpawnTextFeedback(SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.defaultDamageAsset, controller.transform.position + feedbackOffset, LocalizationManager.GetTermTranslation(term), false, textSize, true,
                selectedColor);
            currentFeedbackCooldown = 0;
        }
    }

    public bool IsInTempImmunity(GenericStatusData status)
    {
        foreach (ResistingStatus resist in tempImmunity)
        {
            if (resist.resistData.resistedStatus.name == status.name)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsBeingResisted(GenericStatusData status, ref ResistingStatus resist)
    {
        foreach (ResistingStatus currentResist in currentlyResisting)
        {
            if (currentResist.resistData.resistedStatus.name == status.name)
            {
                resist = currentResist;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true (blocked) while the gauge stays below 100 and false once it reaches 100; e.g.
    /// 30 per apply with no decay gives 30, 60, 90 blocked, then 120 lets the status through and
    /// drops the gauge.
    /// </summary>
    public bool IncreaseResistingCap(ResistingStatus resist, StatusResistData data)
    {
        resist.currentResistCap += GetCorrectResistAmount(resist);

        // Rounded up, so a gauge of 99.2 already counts as full.
        int currentCap = Mathf.CeilToInt(resist.currentResistCap);

        if (currentCap >= 100)
        {
            currentlyResisting.Remove(resist);

            // A negative delay skips the immunity window; 0 adds one that the next countdown
            // removes at once.
            if (resist.resistData.immuneDelayAfterApply >= 0)
            {
                resist.immunityTime = resist.resistData.immuneDelayAfterApply;
                tempImmunity.Add(resist);
            }
            
            timesProc++;
            
            return false;
        }
        else
        {
            SpawnFeedback(data, Color.white, data.resist_term); //message resist
            
            foreach (GameAction action in onResist)
            {
                action.Action(controller);
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the fixed percentage, or looks up timesProc in the dictionary, clamped to its highest
    /// key; e.g. keys 0 to 2 with timesProc 5 read the value at key 2.
    /// </summary>
    public float GetCorrectResistAmount(ResistingStatus resist)
    {
        float amount = 0;
        if (!resist.resistData.percentageVariesWithTimesApplied)
        {
            amount = resist.resistData.percentageGivenPerApply;
        }
        else
        {
            int highestKey = GetHighestKey(resist);
            
            if (timesProc > highestKey)
            {
                amount = resist.resistData.percentagePerTimesApplied[highestKey];
            }
            else
            {
                amount = resist.resistData.percentagePerTimesApplied[timesProc];
            }
        }

        return amount;
    }

    public int GetHighestKey(ResistingStatus resist)
    {
        // Starts at 0, so negative keys are ignored and an empty dictionary gives 0.
        int highestInt = 0;
        
        foreach (int key in resist.resistData.percentagePerTimesApplied.Keys)
        {
            if (key > highestInt)
            {
                highestInt = key;
            }
        }

        return highestInt;
    }

    void Update()
    {
        UpdateCurrentResistances();
        UpdateTempImmunities();
        currentFeedbackCooldown += Time.deltaTime;
    }
    
    void UpdateCurrentResistances()
    {
        // Iterates a copy so entries can be removed during the loop.
        foreach (ResistingStatus resist in new List<ResistingStatus>(currentlyResisting))
        {
            // E.g. a rate of 10 empties a gauge at 25 in 2.5 s; the next attempt then starts a
            // fresh gauge from 0.
            resist.currentResistCap -= resist.resistData.naturalDecreaseRate * Time.deltaTime;

            if (resist.currentResistCap <= 0)
            {
                currentlyResisting.Remove(resist);
            }
        }
    }

    void UpdateTempImmunities()
    {
        foreach (ResistingStatus resist in new List<ResistingStatus>(tempImmunity))
        {
            resist.immunityTime -= Time.deltaTime;
            
            // Once removed, the status meets the resist gauge again on its next attempt.
            if (resist.immunityTime <= 0)
            {
                tempImmunity.Remove(resist);
            }

        }
    }

    protected override void LinkAllDependencies() {
    }

    public class ResistingStatus
    {
        public StatusResistData resistData;
        public float currentResistCap;
        public float immunityTime;
        public StatusFeedbackDataList.StatuFeedbackSettings feedbackSettings;
        public ResistingStatus(StatusResistData data)
        {
            resistData = data;
            currentResistCap = 0;
            immunityTime = 0;
            feedbackSettings = SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetFeedbackSettings(data.resistedStatus.statuFeedback);
        }
    }
}

/*
 * Defines a temporary health buffer and its runtime state. TemporaryHealthData is the shared
 * asset, and CreateInstance builds a TemporaryHealthInstance for one ClassicHealthManager. The
 * manager calls OnStart, then OnUpdate each frame, sends incoming damage through ApplyDamage, and
 * finally calls OnEnd, which returns max life to its baseline. The link to the asset is saved as a
 * database ID and resolved after loading.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Magic.Gameplay;
using Magic.Helpers;
using Rewired;
using Sirenix.Serialization;
using static Magic.Gameplay.GameRunEvents.GameRunManager;
using Magic.StateMachine;
using Magic.Gameplay.GameRunEvents;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;

public class TemporaryHealthData : GameData, IDatabaseSaved
{
    public float tempHealthValue = 100;
    public float timeToDecay = 5;
    public bool unregisterOnNohealth = true;
    public bool alsoLooseMaxHp = true;
    public bool healthDecay = true;

    /// <summary>
    /// Maps elapsed time divided by timeToDecay, from 0 to 1, to a multiplier of tempHealthValue;
    /// the default curve falls linearly from 1 to 0.
    /// </summary>
    public AnimationCurve decayCurve = AnimationCurve.Linear(0, 1, 1, 0);

    public List<GameAction> OnStartActions = new List<GameAction>();

    public List<GameAction> OnStopActions = new List<GameAction>();

    /// <summary>
    /// Identifier returned by GetGuid for the save database.
    /// </summary>
    [HideInInspector, SerializeField] private string guid;

    public string GetGuid()
    {
        return guid;
    }

    public TemporaryHealthInstance CreateInstance(ClassicHealthManager healthManager)
    {
        return new TemporaryHealthInstance(this, healthManager);
    }
}

[System.Serializable]
public class TemporaryHealthInstance : ISaveCallbackReceiver
{
    [SerializeField] float elapsedTime;
    [SerializeField] float currentTempHealthValue;
    [SerializeField] float currentTempMaxHealthValue;
    /// <summary>
    /// Max life before the buffer began; UpdateMaxHealth restores max life to it, and
    /// OnIncreaseMaxLife moves it along with permanent gains.
    /// </summary>
    [SerializeField] float maxLifeAtBegining;
    /// <summary>
    /// Database ID of data, written before saving because data itself is not serialized.
    /// </summary>
    [SerializeField] string save_data;
    [NonSerialized] TemporaryHealthData data;
    public float MaxLifeAtBegining => maxLifeAtBegining;
    public float CurrentMaxLife => currentTempMaxHealthValue;
    public float CurrentTempHealth => currentTempHealthValue;


    public TemporaryHealthInstance(TemporaryHealthData data, ClassicHealthManager healthManager)
    {
        this.data = data;
        maxLifeAtBegining = healthManager.CurrentMaxLife;
        currentTempMaxHealthValue = data.tempHealthValue;
    }

    /// <summary>
    /// If life already exceeds max life, max life is raised by the excess: life 120 with max 100
    /// adds 20.
    /// </summary>
    public void OnStart(ClassicHealthManager healthManager)
    {
        elapsedTime = 0;
        currentTempHealthValue = data.tempHealthValue;

        var cpt = healthManager.CurrentLife - healthManager.CurrentMaxLife;
        if (cpt > 0)
        {
            healthManager.IncreaseMaxLife(cpt);
        }

        data.OnStartActions?.Execute(healthManager);
    }

    /// <summary>
    /// Until timeToDecay has elapsed, the value follows the curve: 100 with a linear 5-second curve
    /// gives 50 at 2.5 seconds. Time only advances while GameRunManager reports that status updates
    /// should run.
    /// </summary>
    public void OnUpdate(ClassicHealthManager healthManager)
    {
        if (data && elapsedTime < data.timeToDecay)
        {
            if (data.healthDecay)
            {
                currentTempHealthValue = data.tempHealthValue * data.decayCurve.Evaluate(elapsedTime / data.timeToDecay);
                if (data.alsoLooseMaxHp)
                    currentTempMaxHealthValue = currentTempHealthValue;
                healthManager.RefreshLifeBar();
            }
        }
        else
            OnEnd(healthManager);

        if (GameRunManager.singleton.ShouldUpdateStatus())
            elapsedTime += Time.deltaTime;
    }


    /// <summary>
    /// Returns the damage left after the buffer absorbs what it can. With 30 temporary health, 50
    /// damage returns 20 and ends the buffer if either end flag is set, or otherwise drops it to 0;
    /// 10 damage returns 0.
    /// </summary>
    public float ApplyDamage(ClassicHealthManager healthManager, float damages)
    {
        var returnedValue = damages;
        if (data == null)
        {
            MagicDebug.DebugLogError("data is null in TemporaryHealthData, should not happen! Maybe a load data issue?", null);
        }

        try
        {
            if (damages >= currentTempHealthValue)
            {
                returnedValue = damages - currentTempHealthValue;
                if (data)
                {
                    if (data.unregisterOnNohealth || data.alsoLooseMaxHp)
                    {
                        OnEnd(healthManager);
                        return returnedValue;
                    }
                }

                currentTempHealthValue = 0;
            }
            else
            {
                returnedValue = 0;
                if (data && data.healthDecay)
                {
                    // With decay on, absorbing damage moves time forward in 0.02-second steps
                    // until the curve reaches the lower value, so hits shorten the buffer. For 100
                    // over 5 seconds linear, each step lowers the value by 0.4, so 10 damage takes
                    // 25 steps, or 0.5 seconds.
                    var goalLife = currentTempHealthValue - damages;
                    while (currentTempHealthValue > goalLife)
                    {
                        elapsedTime += 0.02f;
                        currentTempHealthValue =
                            data.tempHealthValue * data.decayCurve.Evaluate(elapsedTime / data.timeToDecay);
                    }
                }
                else
                    currentTempHealthValue -= damages;

                if (data && data.alsoLooseMaxHp)
                    currentTempMaxHealthValue = currentTempHealthValue;
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, null);
        }

        return returnedValue;
    }

    public void OnEnd(ClassicHealthManager healthManager)
    {
        data.OnStopActions?.Execute(healthManager);
        currentTempHealthValue = 0;
        healthManager.RemoveTemporaryHealth(this);
        // Temporary health is already 0 here, so max life drops back to maxLifeAtBegining whenever
        // it sits above it: 120 becomes 100.
        UpdateMaxHealth(healthManager);
        healthManager.RefreshLifeBar();
    }

    void UpdateMaxHealth(ClassicHealthManager healthManager)
    {
        if (healthManager.CurrentLife > maxLifeAtBegining && currentTempHealthValue > 0)
            healthManager.SetMaxLifeTo(healthManager.CurrentLife);
        else if (healthManager.CurrentMaxLife > maxLifeAtBegining)
            healthManager.SetMaxLifeTo(maxLifeAtBegining);
    }

    public void OnIncreaseMaxLife(float toAdd)
    {
        maxLifeAtBegining += toAdd;
    }

    public void OnBeforeSave()
    {
        save_data = ScriptableSaveDatabase.Instance.GetSavableIDFromScriptable(typeof(TemporaryHealthData), data);
    }

    /// <summary>
    /// Resolves the data asset from the saved ID.
    /// </summary>
    public void OnAfterLoad()
    {
        data = (TemporaryHealthData)ScriptableSaveDatabase.Instance
            .GetScriptableReferenceFromSavableID(typeof(TemporaryHealthData),
                save_data);
    }
}

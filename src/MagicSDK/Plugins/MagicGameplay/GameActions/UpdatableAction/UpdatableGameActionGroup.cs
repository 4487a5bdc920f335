/*
 * Starts and stops a list of updatable actions per caller. The delayable data returned at launch
 * is kept in a dictionary keyed by caller, so StopAll ends what StartAll launched for that caller.
 * Both methods are gated by an optional flag that the caller's controller must currently hold.
 * ForceStopAll ends everything for every caller without that check, and GetFirstParam reads back a
 * running action's param.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class UpdatableGameActionGroup
{
    public Flag onlyDoableIfFlag;

    [FormerlySerializedAs("actions")]
    public List<UpdatableGameAction> updatableGameAction;

    /// <summary>
    /// Emptied lists stay in the dictionary, so a caller's entry is reused on its next StartAll.
    /// </summary>
    Dictionary<MonoBehaviour, List<DelayableManager.DelayableData>> delayableDatas = new Dictionary<MonoBehaviour, List<DelayableManager.DelayableData>>();

    public void StartAll(MonoBehaviour actionCaller)
    {
        if (!FlagCheck(actionCaller))
        {
            return;
        }
        
        if (updatableGameAction == null)
        {
            return;
        }
        for (int i = 0; i < updatableGameAction.Count; i++)
        {
            if (updatableGameAction[i] == null)
            {
                continue;
            }
            // Each call launches again, so two StartAll calls without a StopAll run two copies and
            // record both.
            var data = updatableGameAction[i].Launch(actionCaller);

            if (delayableDatas.TryGetValue(actionCaller, out List<DelayableManager.DelayableData> datalist))
            {
                datalist.Add(data);
            }
            else
            {
                datalist = new List<DelayableManager.DelayableData>();
                datalist.Add(data);

                delayableDatas[actionCaller] = datalist;
            }
        }
    }
    /// <summary>
    /// If the flag is no longer held, this returns early and the recorded delayables keep running.
    /// </summary>
    public void StopAll(MonoBehaviour actionCaller)
    {
        if (!FlagCheck(actionCaller))
        {
            return;
        }
        
        List<DelayableManager.DelayableData> dataList;

        if (delayableDatas.TryGetValue(actionCaller, out dataList))
        {
            int i = 0;
            // Index 0 is removed every time, so the loop ends when the list is empty.
            while (i < dataList.Count)
            {
                DelayableManager.EndThis(dataList[i].id);
                dataList.RemoveAt(i);
            }
        }
    }

    public void ForceStopAll()
    {
        foreach (List<DelayableManager.DelayableData> dataList in delayableDatas.Values)
        {
            int i = 0;
            while (i < dataList.Count)
            {
                DelayableManager.EndThis(dataList[i].id);
                dataList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Passes when no flag is set or the caller is not a MagicBehavior; only a MagicBehavior whose
    /// controller lacks the flag fails.
    /// </summary>
    public bool FlagCheck(MonoBehaviour actionCaller)
    {
        if (onlyDoableIfFlag)
        {
            if (actionCaller is MagicBehavior magicBehavior)
            {
                if (!onlyDoableIfFlag.ExistInList(magicBehavior.controller.CurrentActiveFlags))
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Returns the first recorded param of type T for this caller in launch order, or null.
    /// </summary>
    public T GetFirstParam<T>(MonoBehaviour actionCaller) 
        where T : class
    {
        List<DelayableManager.DelayableData> dataList = new List<DelayableManager.DelayableData>();

        if (delayableDatas.TryGetValue(actionCaller, out dataList))
        {
            foreach (var data in dataList)
            {
                T param = data.param as T;

                if (param != null)
                {
                    return param;
                }
            }
        }

        return null;
    }
}

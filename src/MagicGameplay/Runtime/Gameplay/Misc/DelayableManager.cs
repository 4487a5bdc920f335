/*
 * Runs timed callbacks from one manager in the scene. AddDelayable and AddInfiniteDelayable put a
 * DelayableData in the running list. Update counts each entry down and calls its end action when
 * its time runs out, and FixedUpdate calls the fixed action of entries that implement
 * IFixedDelayable. EndThis and RemoveDelayable reach an entry only by its id.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IDelayable
{
    void PerformActionAtEnd(object param, float totalTime);
    void PerformActionEveryFrame(object param, float remainingTime, float totalTime);
}

public interface IFixedDelayable : IDelayable
{
    void PerformActionEveryFixedFrame(object param, float remainingTime, float totalTime);
}

// Runs delayables: each frame (or fixed frame) until its duration is over, then its end action
public class DelayableManager : SingletonMagic<DelayableManager>
{
    public class DelayableData
    {
        public string id;
        public IDelayable delayable;
        public object param;
        public float totalTime;
        public float remainingTime;
        public bool everyFrame;
        public bool unscaled;
        public bool infinite;
    }

    private readonly List<DelayableData> running = new List<DelayableData>();

    /// <summary>
    /// Needs a DelayableManager in the scene, since singleton finds it. With the default empty id,
    /// EndThis and RemoveDelayable cannot find the entry, so it ends only when its time runs out.
    /// </summary>
    public static DelayableData AddDelayable(IDelayable delayable, float duration, object param = null, bool everyFrame = false, bool unscaled = false, string id = "")
    {
        DelayableData data = new DelayableData
        {
            id = id,
            delayable = delayable,
            param = param,
            totalTime = duration,
            remainingTime = duration,
            everyFrame = everyFrame,
            unscaled = unscaled
        };
        singleton.running.Add(data);
        return data;
    }

    // It has no end: its remaining time counts down from zero, as long as it runs
    public static DelayableData AddInfiniteDelayable(IDelayable delayable, object param, bool everyFrame, string id)
    {
        DelayableData data = AddDelayable(delayable, 0f, param, everyFrame, false, id);
        data.infinite = true;
        return data;
    }

    // Ends it now, with its end action
    public static void EndThis(string id)
    {
        DelayableData data = Find(id);
        if (data != null)
        {
            singleton.running.Remove(data);
            data.delayable.PerformActionAtEnd(data.param, data.totalTime);
        }
    }

    // Takes it away without its end action
    public static void RemoveDelayable(string id)
    {
        DelayableData data = Find(id);
        if (data != null)
        {
            singleton.running.Remove(data);
        }
    }

    private static DelayableData Find(string id)
    {
        // Checks singletonNoGet, so a lookup never searches the scene; with no manager set up, or
        // with an empty id, nothing is found.
        if (string.IsNullOrEmpty(id) || !singletonNoGet)
        {
            return null;
        }
        return singleton.running.Find(d => d.id == id);
    }

    private void Update()
    {
        // Walks a copy so that end and frame actions may add and remove entries; the Contains
        // check skips any entry removed earlier in the same pass.
        foreach (DelayableData data in running.ToArray())
        {
            if (!running.Contains(data))
            {
                continue;
            }
            data.remainingTime -= data.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            // A duration of 1 with 0.4 s frames gives 0.6, then 0.2, with the frame action each
            // time, then -0.2, which ends it with only the end action. An infinite entry keeps
            // going negative and never ends here.
            if (data.remainingTime <= 0 && !data.infinite)
            {
                // Removed before its end action runs, so that action can no longer find this entry
                // by its id.
                running.Remove(data);
                data.delayable.PerformActionAtEnd(data.param, data.totalTime);
            }
            else if (data.everyFrame)
            {
                data.delayable.PerformActionEveryFrame(data.param, data.remainingTime, data.totalTime);
            }
        }
    }

    private void FixedUpdate()
    {
        foreach (DelayableData data in running.ToArray())
        {
            // Runs whether or not everyFrame is set, and passes the remaining time Update last
            // left, since FixedUpdate counts nothing down.
            if (data.delayable is IFixedDelayable fixedDelayable && running.Contains(data))
            {
                fixedDelayable.PerformActionEveryFixedFrame(data.param, data.remainingTime, data.totalTime);
            }
        }
    }
}

/*
 * Base for actions run by DelayableManager as infinite delayables. Launch registers the action
 * with a param built from the caller, and Stop ends it by the id in the returned data.
 */
using UnityEngine;

public abstract class UpdatableGameAction : GameData, IDelayable
{
    public abstract object GetParam(MonoBehaviour actionCaller);
    public abstract bool EveryFrame();

    public virtual void PerformActionAtEnd(object param, float totalTime) { }
    public virtual void PerformActionEveryFrame(object param, float remainingTime, float totalTime) { }
    
    public virtual DelayableManager.DelayableData Launch(MonoBehaviour actionCaller)
    {
        // The delayable key is a random float turned into a string.
        return DelayableManager.AddInfiniteDelayable(this, GetParam(actionCaller), EveryFrame(), Random.Range(float.MinValue, float.MaxValue).ToString());
    }

    public void Stop(DelayableManager.DelayableData data)
    {
        DelayableManager.EndThis(data.id);
    }
}

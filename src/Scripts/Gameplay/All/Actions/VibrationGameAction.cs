/*
 * Shakes the caller's graphic object for duration seconds at strength through ObjectCurveMover.
 * When the controller has no ControllerAnimation, the controller transform is shaken instead. A
 * pool of ReceiverDelayCouple records which caller owns which running move and under which delay
 * id. A new call on the same caller therefore first ends the earlier moves it recorded for it
 * before starting a new one.
 */
using System;
using UnityEngine;

public class VibrationGameAction : GameAction, IDelayable
{
    public float strength = 1;
    [Tooltip("Override settings from the default ObjectCurveMover")]
    public bool overrideObjectCurveMoverSettings;
    public ObjectCurveMoverData overrideSettings;
    
    public float duration = 0.2f;
    private ClassPool<ReceiverDelayCouple> pool = new ClassPool<ReceiverDelayCouple>(5, true);
    
    public override void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
        {
            return;
        }
        
        //Remove before if sent again to only launch the last one on object
        for (int i = 0; i < pool.used.Count; i++)
        {
            if (pool.used[i].receiver == actionCaller)
            {
                // Only moves started through ObjectCurveMover are ended here, but the couple is
                // returned to the pool either way.
                if (pool.used[i].delay.param != null && pool.used[i].delay.param is ObjectCurveMover.AllParams)
                {
                    DelayableManager.EndThis(pool.used[i].delayId);
                }
                
                pool.PutBackAvailable(pool.used[i]);
            }
        }
        
        ReceiverDelayCouple c = pool.GetNextAvailable();
        
        ControllerAnimation anim = null;
        if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out anim))
        {
            // A random numeric suffix gives this move its own id, which EndThis later uses to
            // target it.
            c.delayId = "ObjectCurveMover" + UnityEngine.Random.Range(float.MinValue, float.MaxValue).ToString();
            // Null settings are passed unless the override flag is set, leaving ObjectCurveMover's
            // defaults in effect.
            c.delay = ObjectCurveMover.MoveObject(anim.GetGraphicObject().transform, duration, strength, false, c.delayId, overrideObjectCurveMoverSettings ? overrideSettings : null);
            c.receiver = actionCaller;
        }
        else
        {
            c.delayId = "ObjectCurveMover" + UnityEngine.Random.Range(float.MinValue, float.MaxValue).ToString();
            c.delay = ObjectCurveMover.MoveObject((actionCaller as MagicBehavior).controller.transform, duration, strength, false, c.delayId, overrideObjectCurveMoverSettings ? overrideSettings : null);
            c.receiver = actionCaller;
        }
    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        ReceiverDelayCouple d = param as ReceiverDelayCouple;
        // Returns to the pool a couple that arrives as the delayable param.
        pool.PutBackAvailable(d);
    }
    
    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime) {}

    public class ReceiverDelayCouple
    {
        public MonoBehaviour receiver;
        public DelayableManager.DelayableData delay;
        public string delayId;
    }
}

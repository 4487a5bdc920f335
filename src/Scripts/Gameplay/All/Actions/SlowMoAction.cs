/*
 * Starts slow motion at ratio for duration seconds through TimeManager. It starts at once, or
 * after delay seconds when delay is positive.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;

public class SlowMoAction : GameAction
{
    public float ratio = 0.5f;
    public float duration = 0.2f;

    public float delay = 0;
    
    public override void Action(MonoBehaviour actionCaller)
    {
        if (delay > 0)
        {
            MagicUtility.RunAfter(() => TimeManager.SlowMotion(ratio, duration), delay);
        }
        else
            TimeManager.SlowMotion(ratio, duration);
    }

    public class FreezeTimeOnHitData
    {
    }
}

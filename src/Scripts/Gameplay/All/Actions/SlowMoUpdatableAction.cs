/*
 * Holds slow motion for as long as the updatable action runs. Starting clears any current slow
 * motion and sets ratio with a long duration, and ending stops slow motion.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;

public class SlowMoUpdatableAction : UpdatableGameAction
{
    public float ratio = 0.5f;

    public override object GetParam(MonoBehaviour actionCaller)
    {
        TimeManager.StopSlowMotion();
        TimeManager.SlowMotion(ratio, 99);
        return null;
    }

    public override bool EveryFrame()
    {
        return false;
    }
    
    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);
        TimeManager.StopSlowMotion();
    }
}

/*
 * Repeats camera shakes at random intervals for as long as the updatable action runs. Launch
 * shakes once, each frame checks whether the drawn interval has passed, and the end stops all
 * camera shake.
 */
using UnityEngine;

public class UpdatableShakeCamAction : UpdatableGameAction
{
    public float everyMin = 0.3f;
    public float everyMax = 0.6f;
    
    public ShakeCamData shakeParameters;

    /// <summary>
    /// Time of the last shake; nextTime is the gap in seconds to the next one, drawn between
    /// everyMin and everyMax.
    /// </summary>
    private float lastTime;
    private float nextTime;
    
    public override object GetParam(MonoBehaviour actionCaller)
    {
        return null;
    }

    public override bool EveryFrame()
    {
        return true;
    }

    public override void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
        base.PerformActionEveryFrame(param, remainingTime, totalTime);

        // For example, a shake at 10.0 s that draws 0.4 fires again on the first frame after 10.4
        // s.
        if (Time.time - lastTime > nextTime)
        {
            DoShake();
        }
    }

    public override DelayableManager.DelayableData Launch(MonoBehaviour actionCaller)
    {
        DoShake();
        
        return base.Launch(actionCaller);
    }

    private void DoShake()
    {
        lastTime = Time.time;
        nextTime = Random.Range(everyMin, everyMax);
        
        ShakeCam.ShakeCamInstance.AddShake(shakeParameters, new Vector2(Random.value, Random.value));
    }

    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);
        ShakeCam.ShakeCamInstance.StopCamShake();
    }
}

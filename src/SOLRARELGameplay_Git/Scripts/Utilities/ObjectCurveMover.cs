/*
 * Shakes a Transform around its starting local position for a set duration by sampling per-axis
 * AnimationCurves in DelayableManager callbacks on the shared singleton. MoveObject fills pooled
 * parameters and registers them. PerformActionEveryFrame offsets the object each frame.
 * PerformActionAtEnd restores the start position and returns the parameters to the pool.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using FMODUnity;

public class ObjectCurveMover : SingletonMagic<ObjectCurveMover>, IDelayable
{
    /// <summary>
    /// Instances are reused once PerformActionAtEnd returns them, so MoveObject overwrites every
    /// field.
    /// </summary>
    private static ClassPool<AllParams> paramsPool = new ClassPool<AllParams>(3, false);
    public ObjectCurveMoverData defaultData;

    public class AllParams
    {
        public Transform toMove;
        public float speed;
        public bool moveZ = true;
        public Vector3 initialPos;
        public Vector3 initialOffset;
        public ObjectCurveMoverData settings;
    }



    public static DelayableManager.DelayableData MoveObject(Transform toMove, float duration, float speed, bool moveZ = true, string id = "", ObjectCurveMoverData overrideSetting = null, bool unscaled = false)
    {
        // A zero or negative duration registers nothing, and the caller receives null.
        if (duration <= 0f)
            return null;

        AllParams newParams = paramsPool.GetNextAvailable();
        newParams.toMove = toMove;
        newParams.speed = speed;
        newParams.moveZ = moveZ;
        newParams.initialPos = toMove.localPosition;
        // A random phase of up to 100 per axis makes each axis, and each call, sample a different
        // part of its curve.
        newParams.initialOffset = new Vector3(UnityEngine.Random.value * 100f, UnityEngine.Random.value * 100f, UnityEngine.Random.value * 100f);
        newParams.settings = overrideSetting != null ? overrideSetting : null;
        return DelayableManager.AddDelayable(singleton, duration, newParams,true, unscaled, id);
    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        AllParams trueParam = param as AllParams;

        if (trueParam.toMove)
            trueParam.toMove.localPosition = trueParam.initialPos;

        paramsPool.PutBackAvailable(trueParam);
    }


    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
        var trueParam = param as AllParams;

        // Without per-call settings, the component's defaultData supplies the curves.
        var settings = trueParam.settings == null ? defaultData : trueParam.settings;

        Vector3 speedAll = new Vector3(trueParam.speed, trueParam.speed, trueParam.speed);
        // zRatioIntensity splits the amplitude: with 0.3, x and y get 0.7 of it and z gets 0.3.
        float zMult = 1 - settings.zRatioIntensity;
        Vector3 initialOffset = trueParam.initialOffset;

        float progress = 1 - remainingTime / totalTime;
        // With totalTime 2, remainingTime 1.5 and speed 4, progress is 0.25 and val is 2, so the
        // curves are read at 2 plus the offset while the envelope is read at 0.25.
        float val = progress * trueParam.speed * totalTime;
        Vector3 evalVal = new Vector3(val + initialOffset.x, val + initialOffset.y, val + initialOffset.z);

        Vector3 finalPos = Vector3.zero;
        finalPos = new Vector3(
            speedAll.x * settings.xChange.Evaluate(evalVal.x) * settings.envelope.Evaluate(progress) * zMult,
            speedAll.y * settings.yChange.Evaluate(evalVal.y) * settings.envelope.Evaluate(progress) * zMult,
            speedAll.z * settings.zChange.Evaluate(evalVal.z) * settings.envelope.Evaluate(progress) * settings.zRatioIntensity);

        if (!trueParam.moveZ)
        {
            finalPos.z = 0;
        }

        // If any component is NaN, the object stays where it is for this frame.
        if (trueParam.toMove && !float.IsNaN(finalPos.x) && !float.IsNaN(finalPos.y) && !float.IsNaN(finalPos.z))
            trueParam.toMove.localPosition = trueParam.initialPos + finalPos;
    }
}

[Serializable]
public class ObjectCurveMoverData : GameData
{
    public AnimationCurve xChange;
    public AnimationCurve yChange;
    public AnimationCurve zChange;
    public AnimationCurve envelope;
    public float zRatioIntensity;
}

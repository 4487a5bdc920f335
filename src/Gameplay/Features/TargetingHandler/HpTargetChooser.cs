/*
 * Picks the candidate with the lowest or highest life ratio. Ties can be broken by distance from
 * the handler's center. Candidates without a health manager are skipped, so if none has one, the
 * target stays reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class HpTargetChooser : TargetChooser
{
    [System.Serializable]
    public enum EChooseMethod
    {
        LOWEST,
        HIGHEST,
    }

    [System.Serializable]
    public enum EEqualityBehaviour
    {
        FIRST,
        CLOSER,
        FAREST,
    }

    public EChooseMethod chooseMethod;
    public EEqualityBehaviour equalityBehaviour;

    public override void ChooseTarget(TargetingHandler targetingHandler, List<TargetingHandler.Target> potentialTargets, ref TargetingHandler.Target target)
    {
        // These start at zero but are compared only after the first valid candidate overwrites
        // them, so the zero start never decides a pick.
        float bestTargetHP = 0;
        float bestTargetDistance = 0;

        target.Reset();

        foreach (TargetingHandler.Target potentialTarget in potentialTargets)
        {
            GenericControllerHealthManager hpManager = null;
            // Each candidate must have a non-null controllerTarget, because it is dereferenced
            // here without a check.
            potentialTarget.controllerTarget.TryGetSpecificBehavior(ref hpManager);

            if (hpManager != null)
            {
                bool setTarget = false;

                if (target.controllerTarget == null)
                {
                    setTarget = true;
                }
                else if ((chooseMethod == EChooseMethod.HIGHEST && hpManager.LifeRatio > bestTargetHP)
                         || (chooseMethod == EChooseMethod.LOWEST && hpManager.LifeRatio < bestTargetHP))
                {
                    setTarget = true;
                }
                else if (hpManager.LifeRatio == bestTargetHP && equalityBehaviour != EEqualityBehaviour.FIRST)
                {
                    float potentialTargetDistance
                        = Vector3.Distance(potentialTarget.objectTarget.transform.position, targetingHandler.GetCenter());

                    if ((equalityBehaviour == EEqualityBehaviour.CLOSER && potentialTargetDistance < bestTargetDistance) ||
                         equalityBehaviour == EEqualityBehaviour.FAREST && potentialTargetDistance > bestTargetDistance)
                    {
                        setTarget = true;
                    }
                }

                if (setTarget)
                {
                    target = potentialTarget;
                    bestTargetHP = hpManager.LifeRatio;
                    // The distance is recomputed on every replacement so later ties compare
                    // against the current best. It uses objectTarget's transform, which must be
                    // non-null.
                    bestTargetDistance = Vector3.Distance(potentialTarget.objectTarget.transform.position, targetingHandler.GetCenter());
                }
            }
        }
    }
}

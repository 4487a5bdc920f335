/*
 * Damages controllers found in a circle after an optional delay. Action resolves the attacking
 * FightComponent, either directly or through a projectile's fight collider. It fills a pooled data
 * object with the circle centre and collider, then schedules PerformAction after timeOffset.
 * PerformAction gathers controllers on the Receiver layer, filters them by type and forbidden tags
 * and passes each one's DamageReceiver to the base ApplyDamage. Finally it returns the data to the
 * pool.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ApplyDamageInRadiusAction : ApplyDamageInZoneAction
{
    public Vector2 centerOffset = Vector2.zero;
    public float radius;
    public enum CenterType
    {
        fightCol,
        controller
    }

    public CenterType centerType;

    /// <summary>
    /// Only membership is checked in PerformAction; the order of entries does not change which
    /// targets are hit.
    /// </summary>
    [RegisterControllerCategory]
    [Tooltip("Target type by priority")]
    public string[] targetType;
    public bool targetAll = true;
    public bool forbiddenControllerTag;
    [ControllerTags]
    public List<string> forbbidenTags = new List<string>();

    public bool useFightColFromFightComp;

    public float timeOffset;

    public class ApplyDamageData
    {
        public Vector2 center;
        public FightComponent fightC;
        public FightCollider fightCol;
    };

    /// <summary>
    /// Pooled so that each scheduled strike keeps its own centre and attacker even when several
    /// delays overlap; each object goes back at the end of PerformAction.
    /// </summary>
    ClassPool<ApplyDamageData> damageDataPool = new ClassPool<ApplyDamageData>(10);

    Collider2D[] buffer = new Collider2D[32];

    /// <summary>
    /// Shared across calls and cleared at the start of each PerformAction.
    /// </summary>
    List<MagicCustomController> allTargets = new List<MagicCustomController>();

    override public void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
            return;

        MagicBehavior behavior = actionCaller as MagicBehavior;
        FightComponent fightC = null;
        ProjectileBehavior projectileBehavior = null;
        FightCollider fightCol = null;

        bool correctlyFetched = true;
        // Without a FightComponent, a ProjectileBehavior with a fight collider is accepted and
        // supplies that collider's current fight component; anything else aborts the action.
        if (!behavior.controller.TryGetSpecificBehavior(out fightC))
        {
            if (!behavior.controller.TryGetSpecificBehavior(out projectileBehavior))
                correctlyFetched = false;
            else
            {
                if (projectileBehavior.fightCollider)
                    fightC = projectileBehavior.fightCollider.CurrentFightComponent;
                else
                    correctlyFetched = false;
            }
        }

        if (projectileBehavior)
            fightCol = projectileBehavior.fightCollider;

        // A projectile's own collider takes precedence over the fight component's collider.
        if (fightC && !fightCol)
            fightCol = fightC.fightCol;

        if (correctlyFetched)
        {
            var data = damageDataPool.GetNextAvailable();
            // A controller exposing IGameActionTarget centres the circle on its target, and
            // centerOffset and centerType are then ignored.
            if (behavior.controller.TryGetSpecificInterface(out IGameActionTarget target))
            {
                data.center = target.GetTarget().position;
            }
            else
            {
                // E.g. a controller at (10,2) with offset (1,0) gives (11,2). In fightCol mode, a
                // collider at (12,3) moves this to (13,3); without a collider it stays (11,2).
                data.center = (Vector2)behavior.controller.Transform.position + centerOffset;
                switch (centerType)
                {
                    case CenterType.controller:
                        break;

                    case CenterType.fightCol:
                    default:

                        if (fightCol)
                        {
                            data.center = (Vector2)fightCol.transform.position + centerOffset;
                        }
                        break;
                }
            }


            data.fightC = fightC;
            data.fightCol = fightCol;
            // The centre is fixed now, so the circle stays where it was computed even if the
            // caller moves during timeOffset.
            MagicUtility.RunAfter(() => PerformAction(data), timeOffset);
        }
    }

    public void PerformAction(ApplyDamageData data)
    {
        // Stops when the fight component is gone, including one destroyed during the delay, since
        // destroyed Unity objects compare equal to null.
        if (data == null || data.fightC == null)
            return;

        allTargets.Clear();
        int count = Physics2D.OverlapCircleNonAlloc(data.center, radius, buffer, (1 << LayerMask.NameToLayer("Receiver")));

        for (int i = 0; i < count; i++)
        {
            // Several colliders can belong to the same controller, so allTargets can hold repeats
            // until DistinctList is applied below.
            MagicCustomController mC = buffer[i].GetComponentInParent<MagicCustomController>();
            if (mC)
            {
                if (targetAll)
                    allTargets.Add(mC);
                else if (targetType.ContainsCustom(mC.controllerType))
                    allTargets.Add(mC);
            }
        }

        RemoveForbiddenTags(allTargets);

        // The resolved collider is passed only when useFightColFromFightComp is set. Otherwise
        // null goes in, which in ApplyDamage skips the same-target cooldown and CanApplyDamage
        // checks.
        ApplyDamageToControllerList(data.fightC, useFightColFromFightComp ? data.fightCol : null, allTargets.DistinctList());

        damageDataPool.PutBackAvailableSimple(data);
    }

    void RemoveForbiddenTags(List<MagicCustomController> allTarget)
    {
        if (allTarget == null)
            return;

        if (forbiddenControllerTag)
        {
            for (int i = 0; i < allTarget.Count; i++)
            {
                if (allTarget[i].controllerTags.ContainsOneOf(forbbidenTags))
                {
                    allTarget.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the scan on the element that shifted into
                    // slot i.
                    i--;
                }
            }
        }
    }

    void ApplyDamageToControllerList(FightComponent fight, FightCollider fightCollider, List<MagicCustomController> controllers)
    {
        if (controllers == null)
            return;

        DamageReceiver receiver = null;
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].TryGetSpecificBehavior(out receiver))
            {
                ApplyDamage(fight, fightCollider, receiver);
            }
        }
    }

}

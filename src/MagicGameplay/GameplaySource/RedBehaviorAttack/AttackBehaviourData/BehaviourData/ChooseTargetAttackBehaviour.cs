/*
 * One-time attack behavior that makes the targeting handler collect targets when it executes. It
 * passes the target settings from ChooseTargetAttackBehaviourData when the data has that type, and
 * calls the handler's parameterless overload otherwise.
 */
using UnityEngine;

public class ChooseTargetAttackBehaviour : OneTimeAttackBehavior
{
    public TargetingHandler targetingHandler;

    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);
        ChooseTargetAttackBehaviourData d = data as ChooseTargetAttackBehaviourData;

        if (d == null)
        {
            targetingHandler.CollectTargets();
        }
        else
        {
            targetingHandler.CollectTargets(d.targetData);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // The handler is searched from the hierarchy root, so it may sit outside the controller's
        // own children.
        if (targetingHandler == null)
            targetingHandler = controller.transform.root.GetComponentInChildren<TargetingHandler>();
    }
}

/*
 * Turns the controller's FightCollider on when the one-time sub behavior executes and off once the
 * attack leaves that timing or exits.
 */
using UnityEngine;


public class ActivateFightColliderBehaviour : OneTimeAttackBehavior
{
    public FightCollider fightCollider;
    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);

        fightCollider.gameObject.SetActive(true);
    }

    // The hitbox is on during the sub behavior's timing only
    public override void OnAtkUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdateOutTiming(atkTime, duration, data);
        fightCollider.gameObject.SetActive(false);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f = null)
    {
        base.OnAtkExit(data, f);
        fightCollider.gameObject.SetActive(false);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (fightCollider == null)
        {
            // The true argument also searches inactive objects, which matters because this
            // behavior keeps the collider switched off between uses.
            fightCollider = controller.transform.GetComponentInChildren<FightCollider>(true);
        }
    }
}

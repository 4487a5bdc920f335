using UnityEngine;


public class ActivateFightColliderBehaviour : OneTimeAttackBehavior
{
    public FightCollider fightCollider;
    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);

        fightCollider.gameObject.SetActive(true);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (fightCollider == null)
        {
            fightCollider = controller.transform.GetComponentInChildren<FightCollider>(true);
        }
    }
}

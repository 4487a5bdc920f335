/*
 * When executed, damages the controller itself through its DamageReceiver, using its own fight
 * collider as the source. With inflictEnoughToKill set, the amount equals the current life,
 * otherwise it is the configured flat value.
 */
using UnityEngine;

public class InflictDamageToSelfAttackBehaviour : OneTimeAttackBehavior
{
    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);

        var selfDamageData = data as InflictDamageToSelfAttackBehaviourData;
        DamageReceiver damageReceiver = controller.GetSpecificBehaviorOrNull<DamageReceiver>();
        FightComponent fightComponent = controller.GetSpecificBehaviorOrNull<FightComponent>();

        float damages = selfDamageData.inflictEnoughToKill ? damageReceiver.healthManager.CurrentLife : selfDamageData.damages;
        damageReceiver.OnTouch(fightComponent.fightCol, damages, default(ContactPoint2D), fightComponent, fightComponent.fightCol.allData.CurrentData, true, selfDamageData.ignoreArmor, false);
    }

}

/*
 * Attack-set group add-on that, when the group is chosen, swaps the weapon sprite and sets the
 * shooter's extra spawn offset. Each change is skipped if the controller lacks that behavior. It
 * is always usable, and using it does nothing.
 */
using UnityEngine;
using Magic.Gameplay;

[System.Serializable]
public class ChangeWeaponVisualAsset_ASG_Data : AttackSetGroupAdditionalData
{
    public Sprite newSprite;
    public Vector2 offsetSpawn;

    public override bool CanUse(MagicCustomController c)
    {
        return true;
    }

    public override void OnChoose(MagicCustomController controller)
    {
        WeaponAssetVisualChanger w = null;
        if (controller.TryGetSpecificBehavior(out w))
        {
            w.ChangeAsset(newSprite);
        }
        BasicShootTargetManager s = null;
        if (controller.TryGetSpecificBehavior(out s))
        {
            s.AdditionnalSpawnOffset = offsetSpawn;
        }
    }

    public override void OnUse(MagicCustomController c)
    {
        
    }
}

/*
 * Lets an attack set group be used only while the player holds at least price of one collectible,
 * and spends that price when it is used.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class ConsumeCollectible_ASG_Data : AttackSetGroupAdditionalData
{
    [Collectible]
    public int collectible;
    public int price = 1;
    public GameAction[] toDoOnNotEnoughCollectible;

    public override bool CanUse(MagicCustomController c)
    {
        bool canUse = PlayerData.instance.GetCollectibleCount(0, collectible) >= price;
        // The fallback actions run on each failed check, so repeated checks repeat them.
        if (!canUse)
        {
            for (int i = 0; i < toDoOnNotEnoughCollectible.Length; i++)
            {
                toDoOnNotEnoughCollectible[i].Action(c);
            }
        }
        return canUse;
    }

    public override void OnChoose(MagicCustomController controller)
    {
    }

    public override void OnUse(MagicCustomController c)
    {
		PlayerData.instance.SpendCollectible(0, collectible, price);
    }
}

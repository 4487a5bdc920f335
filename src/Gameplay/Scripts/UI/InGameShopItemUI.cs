/*
 * Fills the shop item panel. Every ChangeCollectibleAction with change type Add on the item
 * becomes an extra price line, using its collectible type as currency and its value as cost. The
 * localized description is formatted with the item's values only when the count of {n}
 * placeholders matches the count of values. For example, "Deals {0} for {1}s" with two values is
 * formatted; with one value, the error is logged and the raw text is shown.
 */
using I2.Loc;
using Magic.Helpers;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class InGameShopItemUI : InGameBuyableItemUI
{
    public BuyableItem associatedItem;
    public virtual void InitUI(InGameShopItemTrigger trigger, BuyableItem item)
    {
        associatedItem = item;

        List<BuyableItem.ItemPrice> itemPrices = null;
        if (itemPrices == null)
        {
            for (int i = 0; i < item.behaviourList.Length; i++)
            {
                if (item.behaviourList[i] is ChangeCollectibleAction a)
                {
                    if (a.changeType == ChangeCollectibleAction.ChangeType.Add)
                    {
                        if (itemPrices == null)
                            itemPrices = new List<BuyableItem.ItemPrice>();

                        BuyableItem.ItemPrice p = new BuyableItem.ItemPrice();
                        p.currencyType = a.collectibleType;
                        p.costHandle.defaultValue = a.value;
                        itemPrices.Add(p);
                    }
                }
            }
        }

        string description = LocalizationManager.GetTermTranslation(item.descriptionTerm);
        // The buffer is shared across calls, so it is cleared before FillValuesAsString appends to
        // it.
        bufferArray.Clear();
        associatedItem.FillValuesAsString(ref bufferArray);

        string[] paramsArray = bufferArray.ToArray();
        string finalDescription = description;
        // Each placeholder occurrence is counted, so "{0} and {0}" needs two values.
        if (Regex.Matches(description, @"{\d*}").Count != paramsArray.Length)
            MagicDebug.DebugLogError("Format params is not the same size of the array. Display description with no values.", item);
        else
            finalDescription = string.Format(description, paramsArray);

        InitUI(trigger, item.icon, item.nameTerm, finalDescription, item.price, itemPrices);
    }

    List<string> bufferArray = new List<string>();

}

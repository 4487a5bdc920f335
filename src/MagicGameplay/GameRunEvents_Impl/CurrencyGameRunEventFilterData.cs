/*
 * Accepts a currency event when its currency type clears checkCollectibleType and its quantity
 * meets every entry in quantityChecks. Unlike IntValueCheckList, this list is combined with AND
 * and has no on/off switch. An empty list accepts any quantity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class CurrencyGameRunEventFilterData : GameRunEventFilterData
    {
        public CheckCollectibleType checkCollectibleType = new CheckCollectibleType();
        public List<IntValueCheck> quantityChecks = new List<IntValueCheck>();
        
        protected override Type EventType => typeof(CurrencyGameRunEvent);
        
        public override bool IsEventValid(GameRunEvent evt)
        {
            CurrencyGameRunEvent currencyGameRunEvent = evt as CurrencyGameRunEvent;
            return checkCollectibleType.IsValid(currencyGameRunEvent.currencyType) && QuantityChecks(currencyGameRunEvent.quantity);
        }

        bool QuantityChecks(int quantity)
        {
            foreach (IntValueCheck check in quantityChecks)
            {
                if (check.IsFullfilled(quantity) == false)
                    return false;
            }
            return true;
        }
    }
}

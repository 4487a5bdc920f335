/*
 * Currency events carry a currency type and a quantity, where the quantity equals the base event
 * value. The collected and spent variants add nothing beyond their type, so a filter whose
 * EventType is the abstract base accepts either one.
 */
using System;

namespace Magic.Gameplay.GameRunEvents
{
    [Serializable]
    public abstract class CurrencyGameRunEvent : GameRunEvent
    {
        public int currencyType;
        public int quantity;

        public CurrencyGameRunEvent(int value, int currencyType) : base(value)
        {
            this.currencyType = currencyType;
            quantity = value;
        }
    }

    [Serializable]
    public class CurrencyCollectedGameRunEvent : CurrencyGameRunEvent
    {
        public CurrencyCollectedGameRunEvent(int value, int currencyType) : base(value, currencyType)
        {
        }
    }

    [Serializable]
    public class SpendCurrencyGameRunEvent : CurrencyGameRunEvent
    {
        public SpendCurrencyGameRunEvent(int value, int currencyType) : base(value, currencyType)
        {
        }
    }
}

/*
 * Describes an item that can be bought or looted, and carries out its purchase. Prices are checked
 * against, and spent from, the buying player's collectibles; then the item's behaviours and
 * actions run, and the item may be added to the inventory. Each price is read through a handle
 * evaluated on the first spawned player's controller, so CanBuyItem and BuyItem see the same cost
 * at the same moment. The text helpers find the first global data modifier among the on-take
 * actions and inject its values into localized strings: ChangeColorValueModifier colours the
 * placeholders before GetValueModifier formats them.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using Sirenix.OdinInspector;

#pragma warning disable 612
[System.Serializable]
public class BuyableItem : GameData, IDatabaseSaved
{
	#region Db
	[HideInInspector,SerializeField] string guid;
	#endregion

	#region FlagStructure
	/// <summary>
	/// One cost line. An item with several entries needs every currency to be affordable.
	/// </summary>
	[System.Serializable] public class ItemPrice
	{
		[Collectible]
		public int currencyType;

		[HideInInspector][System.Obsolete]
		public int cost;

		public HandleInt costHandle = new HandleInt(
	 value: 0,
	 variableName: "ShopPrice",
	 localClass: typeof(ItemPrice)
	);
	}
    #endregion

    public Sprite icon;

    [I2Term]
    public string nameTerm;

    [I2Term]
    public string descriptionTerm;

    public enum InGameObjectDisplay { Sprite, Prefab }

    public InGameObjectDisplay inGameDisplayType = InGameObjectDisplay.Sprite;

    public GameObject itemVisualPrefab;
    public bool remainInInventory = true;
    public bool canBuySeveralTimes = false;
    public List<ItemPrice> price = new List<ItemPrice>();
    public int canBuyThisAmount = -1;
    public PlayerDataAction[] behaviourList;
    public GameAction[] toDoOnTake;
    public GameAction[] toDoOnTakeOnlyFirstTime;
    public GameAction[] toDoOnSpawned;

    /// <summary>
    /// Set by BuyItem before any spending or action runs, so it already points to this item while
    /// the take actions execute.
    /// </summary>
    public static BuyableItem lastTakenBuyableItem;

    public override bool ShouldAutoGetMagicAssetsDependencies
    {
        get
        {
            return true;
        }
    }

    #region DatabaseSaved
    public string GetGuid()
    {
        return guid;
    }
    #endregion

    /// <summary>
    /// Returns false only when checkPrice is set and the player cannot afford every price.
    /// Otherwise the order is: spend, apply behaviours, run on-take actions, run first-time actions
    /// when justLooted, then store in the inventory when remainInInventory. Passing checkPrice
    /// false skips both the check and the spending, so the item is given for free.
    /// </summary>
    public virtual bool BuyItem( UserControllableSimple user, bool checkPrice = true, bool justLooted = true)
    {
        if (checkPrice && !CanBuyItem( user))
            return false;

        lastTakenBuyableItem = this;
        
        if (checkPrice)
        {
            for (int i = 0; i < price.Count; i++)
            {
                PlayerData.instance.SpendCollectible(user.PlayerIdInputs, price[i].currencyType, price[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller));
            }
        }

        for (int i = 0; i < behaviourList.Length; i++)
        {
            // Null slots in the behaviour list are skipped.
            if (behaviourList[i])
                behaviourList[i].Apply(user.controller);
        }
#pragma warning disable 618
        toDoOnTake?.Execute( user);
        if (justLooted)
            toDoOnTakeOnlyFirstTime?.Execute(user);

        if (remainInInventory)
        {
            PlayerData.instance.AddNewItemInInventory( user.PlayerIdInputs, this);
        }
        #pragma warning restore 618

        return true;
    }

    public virtual GameObject GetVisualPrefabInstance(Transform parent)
    {
        return GameObject.Instantiate(itemVisualPrefab, parent);
    }

    /// <summary>
    /// Each price entry is checked separately. An empty price list means the item is always
    /// affordable.
    /// </summary>
    public virtual bool CanBuyItem(UserControllableSimple user)
    {
        for (int i = 0; i < price.Count; i++)
        {
            if (!PlayerData.instance.HasEnoughCollectible(user.PlayerIdInputs, price[i].currencyType, price[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller)))
                return false;
        }
        return true;
    }

    public void LoadNeeded()
    {
#pragma warning disable 618
        if (toDoOnTake != null)
            for (int i = 0; i < toDoOnTake.Length; i++)
            {
                if (toDoOnTake[i] && toDoOnTake[i] is NeedLoad)
                    (toDoOnTake[i] as NeedLoad).DoLoad();
            }

        if (toDoOnTakeOnlyFirstTime != null)
            for (int i = 0; i < toDoOnTakeOnlyFirstTime.Length; i++)
            {
                if (toDoOnTakeOnlyFirstTime[i] && toDoOnTakeOnlyFirstTime[i] is NeedLoad)
                    (toDoOnTakeOnlyFirstTime[i] as NeedLoad).DoLoad();
            }

        if (behaviourList != null)
            for (int i = 0; i < behaviourList.Length; i++)
            {
                if (behaviourList[i] && behaviourList[i] is NeedLoad)
                    (behaviourList[i] as NeedLoad).DoLoad();
            }
        #pragma warning restore 618
    }

    public void OnSpawned(MonoBehaviour caller)
    {
        toDoOnSpawned?.Execute(caller);
    }

    public interface NeedLoad
    {
        void DoLoad();
    }

    /// <summary>
    /// Wraps each placeholder {0}..{n-1}, one per variable modifier of the first modifier action,
    /// in a color tag while keeping the placeholder itself. Example: color "red" turns "+{0} HP"
    /// into "+&lt;color=red&gt;{0}&lt;/color&gt; HP", which GetValueModifier can still format.
    /// Placeholders fed by random list modifiers are left uncoloured.
    /// </summary>
    public string ChangeColorValueModifier(string text, string color)
    {
        if (toDoOnTake.Length==0)
            return text;
        string s = text;
        AddGlobalDataModifierAction modifier = GetModifier();
        if (modifier)
        {
            for (int i = 0; i < modifier.modifier.modifiers.Count; i++)
            {
                s = s.Replace("{" + i.ToString() + "}", "<color="+color+">{" + i.ToString() + "}</color>");
            }
        }        
        return s;
    }

    /// <summary>
    /// Fills the placeholders with values from GetAllValueObjectOfModifier. The text is returned
    /// unchanged when there are no on-take actions, no modifier action, or no values.
    /// </summary>
    public string GetValueModifier(string textUI)
    {
        if (toDoOnTake.Length==0)
            return textUI;
        AddGlobalDataModifierAction modifier = GetModifier();
        if (modifier)
        {
            object[] values = GetAllValueObjectOfModifier(modifier);
            if (values.Length != 0)
                return string.Format(textUI, values);
        }
        return textUI;
    }

    /// <summary>
    /// Returns the first on-take action that is an AddGlobalDataModifierAction, or null when none
    /// is.
    /// </summary>
    private AddGlobalDataModifierAction GetModifier()
    {
        AddGlobalDataModifierAction modifier = null;
        for (int i = 0; i < toDoOnTake.Length; i++)
        {
            modifier = toDoOnTake[i] as AddGlobalDataModifierAction;
            if (modifier)
                return modifier;
        }
        return modifier;
    }

    /// <summary>
    /// Rebuilds the list. Each behaviour contributes one string, several, or none, depending on
    /// which value interfaces it implements; the on-take action values are appended after all
    /// behaviour values.
    /// </summary>
    public void FillValuesAsString(ref List<string> values)
    {
        values.Clear();
        foreach (var item in behaviourList)
        {
            IGameActionWithValue v = item as IGameActionWithValue;

            if (v!=null)
                values.Add(v.GetValueAsString());
            IGameActionWithValues multi = item as IGameActionWithValues;
            if (multi!=null)
                multi.FillValuesAsString(ref values);
        }

        #pragma warning disable 618
        toDoOnTake?.FillGameActionValues(ref values, null);        
        #pragma warning restore 618
    }

    /// <summary>
    /// Produces format arguments in a fixed order. First comes one value per float, bool or int
    /// variable modifier; other types add nothing. Then, for each random list modifier, its changed
    /// chance, weight, min count and max count follow in that order, only for the flags that are
    /// set. Example: one float modifier of 1.5 plus a random list modifier changing only its weight
    /// to 2 gives {1.5, 2}, so the text uses {0} and {1}.
    /// </summary>
    private object[] GetAllValueObjectOfModifier(AddGlobalDataModifierAction modifier)
    {
        List<object> values = new List<object>();
        for (int i = 0; i < modifier.modifier.modifiers.Count; i++)
        {
            switch (modifier.modifier.modifiers[i].variableType)
            {
                case GlobalDataModifier.VariableModifier.VariableType.Float:
                    values.Add(modifier.modifier.modifiers[i].floatVariable.value);
                    break;
                case GlobalDataModifier.VariableModifier.VariableType.Bool:
                    values.Add(modifier.modifier.modifiers[i].boolVariable.boolValue);
                    break;
                case GlobalDataModifier.VariableModifier.VariableType.Int:
                    values.Add(modifier.modifier.modifiers[i].intVariable.intValue);
                    break;
                default:
                    break;
            }
        }
        for (int i = 0; i < modifier.modifier.randomListModifiers.Count; i++)
        {
            if (modifier.modifier.randomListModifiers[i].changeChancesToBeZero)
                values.Add(modifier.modifier.randomListModifiers[i].chancesToBeZeroParameters.value);
            if (modifier.modifier.randomListModifiers[i].changeWeight)
                values.Add(modifier.modifier.randomListModifiers[i].weightChangeParameters.value);
            if (modifier.modifier.randomListModifiers[i].changeMinCount)
            {
                // Min and max counts use the float value for the PercentAddedToOneMinusVar
                // operation and the int value for every other operation.
                if (modifier.modifier.randomListModifiers[i].minCountChangeParameters.operation
                    == GlobalDataModifier.NumericOperation.PercentAddedToOneMinusVar)
                {
                    values.Add(modifier.modifier.randomListModifiers[i].minCountChangeParameters.floatValue);
                }
                else
                {
                    values.Add(modifier.modifier.randomListModifiers[i].minCountChangeParameters.intValue);
                }
            }
            if (modifier.modifier.randomListModifiers[i].changeMaxCount)
            {
                if (modifier.modifier.randomListModifiers[i].maxCountChangeParameters.operation
                    == GlobalDataModifier.NumericOperation.PercentAddedToOneMinusVar)
                {
                    values.Add(modifier.modifier.randomListModifiers[i].maxCountChangeParameters.floatValue);
                }
                else
                {
                    values.Add(modifier.modifier.randomListModifiers[i].maxCountChangeParameters.intValue);
                }
            }
        }
        return values.ToArray();
    }
}
#pragma warning restore 612

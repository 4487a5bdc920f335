using Magic.Packages.MagicLoading.Runtime.Loading;

/// <summary>
/// This is a serilizable class for Buyable items to be used in the random list
/// </summary>
[System.Serializable]
public class BuyableItemAndWeight : GameDataAndWeight<BuyableItem>
{
    #region Constructor

    public BuyableItemAndWeight(){}
    /// <summary>
    /// The item reference is copied by the base constructor; this type adds no state of its own.
    /// </summary>
    public BuyableItemAndWeight(BuyableItemAndWeight toCopy): base(toCopy)
    {
    }

    #endregion

    #region Editor Properties 

    public override string EditorDescription => $"BUYABLE ITEM => {(item != null? item.name : "<None>")}";

    #endregion
}

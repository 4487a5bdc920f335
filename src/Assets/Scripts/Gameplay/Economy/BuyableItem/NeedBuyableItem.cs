// An object that offers a BuyableItem given to it
public interface NeedBuyableItem
{
    BuyableItem AssociatedBuyableItem { get; set; }
}

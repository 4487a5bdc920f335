/*
 * Shows a buyable item's icon, name, description and prices in a UI panel, and reacts to purchase
 * attempts. InitUI stores the trigger and both price lists before filling the widgets;
 * UpdatePrice, CanBuyItem and the action methods later rely on those stored values. TryToBuy only
 * checks affordability and plays the buy or can't-buy feedback. It spends nothing, and buyActions
 * run only when ExecuteActionsBuyItem is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Magic.UI;
using I2.Loc;
using TMPro;
using System.Collections.Generic;

public class InGameBuyableItemUI : UIModule
{
    public bool ShouldDisplayBuySection { get; set; } = true;
    public GameAction[] buyActions;
    public GameAction[] cantBuyActions;
    public Image iconPos;
    public Localize nameText;
    public Localize descriptionText;
    public TextMeshProUGUI descriptionTextNoLocalize;
    public Text[] costText;
    public Image[] currencyImage;
    public Text[] valueText;
    public Image[] currencyValueImage;
    public GameObject buySection;

    public string BuyAnimTrigger = "Buy";
    public string CantBuyAnimTrigger = "CantBuy";
    protected GameObject prefabVisual;
    protected InputListenerTrigger myTrigger;

    protected List<BuyableItem.ItemPrice> prices;
    protected List<BuyableItem.ItemPrice> collectibleActionsPrices;

    public void InitUI(InputListenerTrigger trigger, Sprite sprite, string name, string description,
        List<BuyableItem.ItemPrice> prices, List<BuyableItem.ItemPrice> actionPrices)
    {
        myTrigger = trigger;
        this.prices = prices;
        collectibleActionsPrices = actionPrices;
        UpdateItemInformation(sprite, name, description, prices,actionPrices);
    }

    /// <summary>
    /// Fills every widget from the arguments. The buy section is shown only while
    /// ShouldDisplayBuySection is true; otherwise it is hidden and no price text is touched.
    /// </summary>
    protected virtual void UpdateItemInformation(Sprite sprite, string name, string description, List<BuyableItem.ItemPrice> prices,List<BuyableItem.ItemPrice> actionPrices)
    {
        if (iconPos)
            iconPos.sprite = sprite;
        if (nameText != null)
        {
            nameText.Term = name;
        }

        // A description that matches an existing localization term is localized. Any other string
        // is shown as raw text in the TextMeshPro field, while the Localize component is set to
        // the term "-".
        bool existTerm = LocalizationManager.GetTermData(description) != null;
        if (descriptionTextNoLocalize != null && !existTerm)
        {
            descriptionText.enabled = true;
            descriptionText.SetTerm("-");
            descriptionTextNoLocalize.text = description;
        }
        if (descriptionText != null && existTerm)
        {
            descriptionText.enabled = true;
            descriptionText.SetTerm(description);
        }
        if (ShouldDisplayBuySection)
        {
            DisplayBuySection(true);
            if (prices != null)
            {
                for (int i = 0; i < prices.Count; i++)
                {
                    // Only as many prices as there are cost slots are written. D4 pads to four
                    // digits, so a cost of 25 shows as "0025".
                    if (i < costText.Length)
                    {
                        costText[i].text = prices[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller).ToString("D4");
                    }
                    if (i < currencyImage.Length && i < currencyImage.Length )
                    {
                        // The currency type indexes the shared sprite list. An out-of-range type
                        // keeps the previous sprite.
                        if (CollectibleSpritesList.Instance &&
                            prices[i].currencyType < CollectibleSpritesList.Instance.collectiblesSprites.Count)
                        {
                            currencyImage[i].sprite = CollectibleSpritesList.Instance.collectiblesSprites[prices[i].currencyType];
                        }
                    }
                }
            }
            // All value slots are hidden first, so slots beyond the number of action prices stay
            // hidden.
            for (int i = 0; i < valueText.Length; i++)
            {
                valueText[i].enabled = false;
            }

            for (int i = 0; i < currencyValueImage.Length; i++)
            {
                currencyValueImage[i].enabled = false;
            }

            if (valueText.Length!= 0 && currencyValueImage.Length != 0)
            {
                if (collectibleActionsPrices != null)
                {
                    // Shows one slot per action price, up to the smaller of the two slot arrays.
                    // D2 pads to two digits, so 7 shows as "07".
                    for (int i = 0; i < collectibleActionsPrices.Count && i < valueText.Length && i < currencyValueImage.Length; i++)
                    {
                        valueText[i].enabled = true;
                        currencyValueImage[i].enabled = true;
                        int currencyType = collectibleActionsPrices[i].currencyType;
                        if (currencyType >= 0 && CollectibleSpritesList.Instance.collectiblesSprites.Count > currencyType)
                        {
                            currencyValueImage[i].sprite = CollectibleSpritesList.Instance.collectiblesSprites[currencyType];
                        }
                        valueText[i].text = collectibleActionsPrices[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller).ToString("D2");
                    }
                }
            }
        }
        else
        {
            DisplayBuySection(false);
        }
    }

    /// <summary>
    /// Rewrites the cost texts and currency sprites from the stored prices, leaving the action
    /// values as they are. Does nothing before InitUI has stored a list.
    /// </summary>
    public virtual void UpdatePrice()
    {
        if (prices == null)
            return;

        for (int i = 0; i < prices.Count; i++)
        {
            if (i < costText.Length)
            {
                costText[i].text = prices[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller).ToString("D4");
            }
            if (i < currencyImage.Length && i < currencyImage.Length)
            {
                if (CollectibleSpritesList.Instance &&
                    prices[i].currencyType < CollectibleSpritesList.Instance.collectiblesSprites.Count)
                {
                    currencyImage[i].sprite = CollectibleSpritesList.Instance.collectiblesSprites[prices[i].currencyType];
                }
            }
        }
    }
    /// <summary>
    /// Ignored while already displayed, so the base display runs only from a hidden state.
    /// </summary>
    public override void DisplayUI(bool instant = true)
    {
        if (IsDisplay)
            return;
        base.DisplayUI(instant);

    }

    /// <summary>
    /// Returns the first child Text named "Cost", or null when there is none.
    /// </summary>
    public Text GetTextPrice()
    {
        Text txtPrice = null;
        var texts = new List<Text>();
        gameObject.GetComponentsInChildren<Text>(texts);

        foreach (var item in texts)
        {
            if (item.name == "Cost")
            {
                return item;
            }
        }

        return txtPrice;
    }
    /// <summary>
    /// Returns false until InitUI has supplied prices. An empty list counts as affordable.
    /// </summary>
    public virtual bool CanBuyItem(UserControllableSimple user)
    {
        if (prices == null)
            return false;

        for (int i = 0; i < prices.Count; i++)
        {
            if (!PlayerData.instance.HasEnoughCollectible(user.PlayerIdInputs, prices[i].currencyType, 
                prices[i].costHandle.GetValue(PlayerSpawner.GetFirstPlayer().controller)))
                return false;
        }
        return true;
    }
    #region Methods

    public virtual bool TryToBuy(UserControllableSimple user )
    {
        if (CanBuyItem( user))
        {
            BuyItem();
            return true;
        }
        else
        {
            CantBuyItem();
            return false;
        }
    }

    protected virtual void BuyItem()
    {
        if (fadeAnimator)
            fadeAnimator.SetTrigger(BuyAnimTrigger);
    }

    protected virtual void CantBuyItem()
    {
        if (fadeAnimator)
            fadeAnimator.SetTrigger(CantBuyAnimTrigger);

        // Can't-buy actions run with the trigger from InitUI as their caller.
        cantBuyActions?.Execute(myTrigger);
    }

    private void DisplayBuySection(bool display)
    {
        if (buySection != null)
        {
            buySection.SetActive(display);
        }
    }

    #endregion
    public void ExecuteActionsBuyItem()
    {
        buyActions?.Execute(myTrigger);
    }
}

/*
 * A shop pedestal for one BuyableItem. ItemChange shows the item's icon or prefab, fills the UI
 * and map icon, and lets the item load and react to being spawned. Near and Leave show or hide the
 * price UI. Activate buys after the price check, and SetItemHasBuyed hides or disables the object
 * and fires OnItemBuyed. OnEnable resolves which shop list applies from the controller's flags,
 * and OnRelease undoes the bought state so a pooled instance can be reused.
 */
using Magic.CameraFramework;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime;
using Magic.Packages.MagicLoading.Runtime.Attributes;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameShopItemTrigger : InputListenerTrigger, IPooled, NeedBuyableItem
{
    [BoxGroup("Items", true, false, 0)]
    public bool checkPrice = true;
    [BoxGroup("Items", true, false, 0)]
    public bool disableObjectOnTake;
    [BoxGroup("Items", true, false, 0)]
    public bool onlyDisableThisGameobject;
    /// <summary>
    /// Fallback shop list used when no entry of overrideShopListPerFlag matches.
    /// </summary>
    [BoxGroup("Items", true, false, 0)]
    public int overrideShopList = -1;
    [BoxGroup("Items", true, false, 0)]
    public FlagToInt[] overrideShopListPerFlag;
    [BoxGroup("Items/Visual", true, false, 0), MagicReadOnly]
    public bool displaySpriteItem;
    [BoxGroup("Items/Visual", true, false, 0), MagicReadOnly]
    public SpriteRenderer itemIconRenderer;
    [BoxGroup("Items/Visual", true, false, 0), MagicReadOnly]
    public Transform itemPrefabFolder;
    [BoxGroup("Items/Debug", true, false, 0), MagicReadOnly]
    public BuyableItem selectedItem;

    [BoxGroup("Items", true, false, 0)]
    public List<GameAction> onBuyActions = new List<GameAction>();
    [BoxGroup("Items", true, false, 0)]
    public InGameShopItemUI uiInfo;
    [BoxGroup("Items", true, false, 0)]
    public MapIconOwner mapIconOwner;
    [BoxGroup("Item", true, false, 0)]
    public bool chooseAssociatedItem;

    /// <summary>
    /// Fired from SetItemHasBuyed after isBuyed is set.
    /// </summary>
    public System.Action OnItemBuyed;
    protected bool isBuyed;

    public bool objectCanBeTaken { get; set; } = true;

    public bool shouldDisplayUI { get; set; } = true;

    public int CurrentOverrideShopList { get; set; } = -1;

    protected GameObject itemVisual = null;

    protected BuyableItem associatedBuyableItem;
    /// <summary>
    /// With chooseAssociatedItem on, selectedItem always wins: the getter returns it and the setter
    /// ignores value and copies it instead. ItemChange runs only when the stored item actually
    /// changes.
    /// </summary>
    public BuyableItem AssociatedBuyableItem
    {
        get
        {
            if (!chooseAssociatedItem)
                return associatedBuyableItem;
            else
                return selectedItem;
        }
        set
        {
            var oldItem = associatedBuyableItem;
            if (chooseAssociatedItem)
            {
                associatedBuyableItem = selectedItem;
            }
            else
                associatedBuyableItem = value;

            if (oldItem != associatedBuyableItem)
                ItemChange();
        }
    }

    public bool IsBuyed => isBuyed;
    public bool JustLooted { get; set; }

    public UserControllableSimple LastUser { get; protected set; }

    /// <summary>
    /// Does nothing outside play mode or without an item. Otherwise it clears isBuyed and rebuilds
    /// every visual for the new item before calling LoadNeeded and OnSpawned.
    /// </summary>
    public virtual void ItemChange()
    {
        if (!Application.isPlaying)
            return;

        if (associatedBuyableItem == null)
            return;

        isBuyed = false;

        if (itemIconRenderer)
            itemIconRenderer.sprite = associatedBuyableItem.icon;

        if (itemPrefabFolder && associatedBuyableItem.inGameDisplayType == BuyableItem.InGameObjectDisplay.Prefab)
        {
            // The previous prefab instance is destroyed first, so switching items does not stack
            // visuals in itemPrefabFolder.
            if (itemVisual != null)
                Destroy(itemVisual);

            EnableItemVisual(true);

            itemVisual = associatedBuyableItem.GetVisualPrefabInstance(itemPrefabFolder);
        }

        if (uiInfo != null)
            uiInfo.InitUI(this, associatedBuyableItem);

        if (mapIconOwner)
        {
            // Hide then Display refreshes the map icon with the new sprite. Any exception is
            // logged so the rest of ItemChange still runs.
            try
            {
                mapIconOwner.icon = associatedBuyableItem.icon;
                mapIconOwner.Hide();
                mapIconOwner.Display();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e, gameObject);
            }
        }

        associatedBuyableItem.LoadNeeded();

        associatedBuyableItem.OnSpawned(this);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (chooseAssociatedItem)
        {
            associatedBuyableItem = selectedItem;
            ItemChange();
        }

        JustLooted = false;
        // Reading CurrentActiveFlags throws when the controller is not linked. That case is logged
        // rather than stopping OnEnable.
        try
        {
            ChooseCurrentOverrideShopList(controller.CurrentActiveFlags);
        }
        catch
        {
            MagicDebug.DebugLogError("This object is not linked to his controller: " + name + ". Transform root: " + transform.root.name, this);
        }
    }

    /// <summary>
    /// The first entry whose flag is in flags wins. If none matches, overrideShopList is used. The
    /// result is true only when CurrentOverrideShopList changed. Example: entries {A:2, B:5}, flags
    /// [B], current -1 gives 5 and true. Running it again returns false.
    /// </summary>
    public bool ChooseCurrentOverrideShopList(List<Flag> flags)
    {
        bool diff = false;
        bool hasFound = false;
        for (int i = 0; i < overrideShopListPerFlag.Length; i++)
        {
            if (overrideShopListPerFlag[i].neededFlag.ExistInList(flags))
            {
                hasFound = true;
                diff = CurrentOverrideShopList != overrideShopListPerFlag[i].value;
                CurrentOverrideShopList = overrideShopListPerFlag[i].value;
                break;
            }
        }

        if (!hasFound && CurrentOverrideShopList != overrideShopList)
        {
            CurrentOverrideShopList = overrideShopList;
            diff = true;
        }

        return diff;
    }

    /// <summary>
    /// A bought item or suppressed UI shows nothing. The price text turns red when the player
    /// cannot afford the item.
    /// </summary>
    protected override void Near(UserControllableSimple obj)
    {
        if (isBuyed)
            return;

        if (!shouldDisplayUI)
            return;

        base.Near(obj);
        if (uiInfo)
        {
            if (obj != null && uiInfo.GetTextPrice() != null)
                uiInfo.GetTextPrice().color = !uiInfo.CanBuyItem(obj) ? Color.red : Color.white;

            uiInfo.DisplayUI(false);
            uiInfo.UpdatePrice();
        }
    }
    protected override void Leave(UserControllableSimple obj)
    {
        if (isBuyed)
            return;

        if (!shouldDisplayUI)
            return;

        base.Leave(obj);
        if (uiInfo)
        {
            uiInfo.HideUI();
        }
    }

    protected bool CanBuy()
    {
        return !isBuyed && objectCanBeTaken;
    }

    /// <summary>
    /// LastUser is recorded even when the purchase is refused. With checkPrice on, buying needs
    /// uiInfo, and its TryToBuy decides; with checkPrice off, the item is handed over without a
    /// price check.
    /// </summary>
    protected override void Activate(UserControllableSimple obj)
    {
        LastUser = obj;
        if (!CanBuy())
            return;

        if (!checkPrice || (uiInfo && uiInfo.TryToBuy(obj)))
        {
            BuyItem(obj);
        }
    }
    /// <summary>
    /// The item receives checkPrice and JustLooted so it can decide about payment itself.
    /// SetItemHasBuyed runs before onBuyActions, so those actions already see isBuyed true.
    /// </summary>
    protected virtual void BuyItem(UserControllableSimple obj)
    {
        base.Activate(obj);

        if (associatedBuyableItem)
            associatedBuyableItem.BuyItem(obj, checkPrice, JustLooted);

        if (uiInfo != null)
            uiInfo.ExecuteActionsBuyItem();

        SetItemHasBuyed();

        if (mapIconOwner)
            mapIconOwner.Hide();

        onBuyActions?.Execute(this);
    }

    public void SetBuyableItem(BuyableItem b)
    {
        selectedItem = b;
    }

    /// <summary>
    /// The sprite is shown only when displaySpriteItem is set. The prefab folder is toggled only
    /// for prefab-displayed items.
    /// </summary>
    protected virtual void EnableItemVisual(bool enable)
    {
        if (itemIconRenderer)
            itemIconRenderer.gameObject.SetActive(enable ? displaySpriteItem : false);

        if (itemPrefabFolder && associatedBuyableItem && associatedBuyableItem.inGameDisplayType == BuyableItem.InGameObjectDisplay.Prefab)
            itemPrefabFolder.gameObject.SetActive(enable);
    }


    /// <summary>
    /// Goes through Activate, so the bought and price checks still apply.
    /// </summary>
    public void ForceActivate(UserControllableSimple controllable)
    {
        Activate(controllable);
    }

    public virtual void SetItemHasBuyed()
    {
        if (uiInfo)
            uiInfo.HideUI(true);

        // onlyDisableThisGameobject chooses between hiding just this trigger and the whole
        // controller. Without disableObjectOnTake, only the item visuals are hidden.
        if (disableObjectOnTake)
        {
            if (onlyDisableThisGameobject)
                gameObject.SetActive(false);
            else
                controller.gameObject.SetActive(false);
        }
        else
        {
            EnableItemVisual(false);
        }

        isBuyed = true;
        OnItemBuyed?.Invoke();
    }

    public IEnumerator OnPrePool()
    {
        yield return MagicSlicer.ReturnInstant;
    }

    public void OnInstantiate()
    {
    }

    /// <summary>
    /// Resets the bought state and visuals so a pooled instance starts fresh. The prefab instance
    /// is only hidden here; ItemChange destroys it on the next item change.
    /// </summary>
    public void OnRelease()
    {
        isBuyed = false;
        if (itemIconRenderer)
            itemIconRenderer.gameObject.SetActive(true);

        if (itemVisual)
            itemVisual.gameObject.SetActive(false);

    }
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (mapIconOwner == null)
            mapIconOwner = controller.GetComponentInChildren<MapIconOwner>();
    }

    /// <summary>
    /// Maps a flag to a shop list index for ChooseCurrentOverrideShopList.
    /// </summary>
    [System.Serializable]
    public class FlagToInt
    {
        public int value;
        public Flag neededFlag;
    }
}

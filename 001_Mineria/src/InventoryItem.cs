/*
 * Keeps one inventory entry that can be observed and is serialized under short keys, plus static
 * helpers that merge item lists and carry out "use" actions. Changes to Amount go through
 * _SetProperty, so observers are notified. MergeStacks folds two lists into a dictionary keyed by
 * TypeId and then sorts the result. UseItem looks up the item by id and branches on its
 * attribute-0 category. One branch refuses, one runs the cooldown and buff checks before consuming
 * a unit, and one handles special ids and bookmark items. The success message and analytics fire
 * only when a helper reports the item as used.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using SH.Protocol;
using Mineria.Data;

public sealed class InventoryItem : ObservableEntity
{
    /// <summary>
    /// Key into ItemDatabase for Info, and the grouping key that MergeStacks uses.
    /// </summary>
    [SerializedName("A")]
    public int TypeId;
    /// <summary>
    /// The backing field is not serialized itself; the value is serialized through the Amount
    /// property under the name "B".
    /// </summary>
    [Transient]
    private int amount;
    [SerializedName("C")]
    public int Variant;

    public InventoryItem()
    {
    }

    [SerializedName("B")]
    public int Amount
    {
        get
        {
            return amount;
        }
        set
        {
            // Goes through _SetProperty with the name "Amount" so observers see the change; the +=
            // in _ApplyItemList also passes through here.
            _SetProperty("Amount", ref amount, value);
        }
    }

    [Transient]
    public GameItem Info
    {
        get
        {
            return ItemDatabase.Current.GetInfoById(TypeId);
        }
    }

    [Transient]
    public int Rarity
    {
        get
        {
            // Rarity comes from attribute 1, while the action and use logic reads the same field
            // from attribute 0; a missing attribute 1 gives 0.
            ItemAttribute ii = Info.GetAttribute(1);
            return ii == null ? 0 : ii.ItemInfoGeneral_Rarity;
        }
    }

    [Transient]
    public bool IsMapAction
    {
        get
        {
            // True only for type ids 46 and 47.
            return TypeId == 46 || TypeId == 47;
        }
    }
    #region item_actions

    /// <summary>
    /// The attribute-0 category selects at most one action: 4 and 5 give Equip; 0, 1, 2, 6 and 9
    /// give Use. Category 3, any other value, or a missing attribute gives an empty array.
    /// </summary>
    public UnitAction[] GetAllowedActions()
    {
        List<UnitAction> _result = new List<UnitAction>();
        ItemAttribute ii = Info.GetAttribute(0);
        if (ii != null)
        {
            switch (ii.ItemInfoGeneral_Rarity)
            {
                case 5:
                    _result.Add(UnitAction.Equip);
                    break;
                case 0:
                    _result.Add(UnitAction.Use);
                    break;
                case 1:
                    _result.Add(UnitAction.Use);
                    break;
                case 3:
                    break;
                case 2:
                    _result.Add(UnitAction.Use);
                    break;
                case 4:
                    _result.Add(UnitAction.Equip);
                    break;
                case 6:
                    _result.Add(UnitAction.Use);
                    break;
                case 9:
                    _result.Add(UnitAction.Use);
                    break;
            }
        }
        return _result.ToArray();
    }

    /// <summary>
    /// Skips a null list and null entries, adding each remaining item under its TypeId. For
    /// example, pack1 {type 7, amount 3} then pack2 {type 7, amount 2} leaves the pack1 object with
    /// amount 5.
    /// </summary>
    private static void _ApplyItemList(Dictionary<int, InventoryItem> result, List<InventoryItem> items)
    {
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null)
                {
                    if (result.ContainsKey(items[i].TypeId))
                    {
                        InventoryItem _itemInfo = result[items[i].TypeId];
                        // An existing entry with zero or negative amount is replaced by the
                        // incoming object instead of being added to, so the empty stack
                        // disappears.
                        if (_itemInfo.Amount > 0)
                        {
                            // The addition changes the object already held in result, which is one
                            // of the caller's input items.
                            _itemInfo.Amount += items[i].Amount;
                        }
                        else
                        {
                            result[items[i].TypeId] = items[i];
                        }
                    }
                    else
                    {
                        result.Add(items[i].TypeId, items[i]);
                    }
                }
            }
        }
    }

    public static List<InventoryItem> MergeStacks(List<InventoryItem> pack1, List<InventoryItem> pack2)
    {
        Dictionary<int, InventoryItem> result = new Dictionary<int, InventoryItem>();
        // pack1 goes in first, so for a shared type its object usually survives and takes on
        // pack2's amount.
        _ApplyItemList(result, pack1);
        _ApplyItemList(result, pack2);
        List<InventoryItem> returnItemList = new List<InventoryItem>(result.Values);
        // Ascending by GiftPackageKind, then by TypeId.
        returnItemList.Sort(_ResponseOfSort);
        return returnItemList;
    }

    public static void UseItem(Player _CityProxy, int _ItemId)
    {
        GameItem _ItemInfo = ItemDatabase.Current.GetInfoById(_ItemId);
        if (_ItemInfo != null)
        {
            ItemAttribute _Item = _ItemInfo.GetAttribute(0);
            if (_Item != null)
            {
                bool _isUsed = false;
                // The name is captured once for both the analytics call and the success message.
                string _ItemName = _ItemInfo.Name;
                // Categories 0 and 6 are refused with a message, 1 and 9 go through the
                // time-limited path, and 2 goes through immediate use. Any other category does
                // nothing and shows nothing.
                switch (_Item.ItemInfoGeneral_Rarity)
                {
                    case 0:
                    case 6:
                        {
                            MessageBox.Message(Localization.Get(ServerErrorCode.Item_CanNotUse.ToString()));
                            break;
                        }
                    case 1:
                    case 9:
                        {
                            _isUsed = _TimeLimitedUse(_CityProxy, _ItemInfo);
                            break;
                        }
                    case 2:
                        {
                            _isUsed = _UseImmediately(_CityProxy, _ItemInfo);
                            break;
                        }
                }
                // A path that defers to a confirm dialog returns false, so analytics and the
                // success message are skipped there.
                if (_isUsed)
                {
                    AnalyticsService.GetInstance().TrackStageResult(_ItemInfo.Id, _ItemName);
                    MessageBox.Message(TimeFormatter.FormatLocalized(ServerErrorCode.Item_Used.ToString(), new object[] { _ItemName }));
                }
            }
        }
    }

    /// <summary>
    /// Ids 49, 50 and 69 only open a screen or dialog and return false. Every other id is handled
    /// only if it is a bookmark item.
    /// </summary>
    private static bool _UseImmediately(Player _CityProxy, GameItem _Item)
    {
        bool isUsed = false;
        switch (_Item.Id)
        {
            case 49:
                {
                    ItemScreens.ShowTruce(Player.Current);
                    break;
                }
            case 50:
                {
                    ProfileScreens.BeginTeleport(Player.Current);
                    break;
                }
            case 69:
                { //Random teleport
                    // Random teleport is offered only when the player is on the same continent as
                    // the main city; otherwise a foreign-continent error is shown.
                    if (Player.Current.Continent.ContinentId == Player.Current.MainCity.Continent.ContinentId)
                    {
                        ConfirmDialog.ShowQuestion(Localization.Get(ServerErrorCode.TeleportTitle.ToString()),
                            Localization.Get(ServerErrorCode.RandomTeleportContent.ToString())).Show(new ConfirmDialog.ConfirmCallback(_Random_Teleport));
                    }
                    else
                    {
                        MessageBox.Message(ServerErrorCode.ERROR_TELEPORT_RANDOM_FOREIGN);
                    }
                    break;
                }
            default:
                {
                    if (_Item.IsBookmark)
                    {
                        // The item needs a positive bag counter for its id, and attribute 20,
                        // which is the amount to grant.
                        if (_CityProxy.GetInformBagCounter(_Item.Id) > 0)
                        {
                            if (_Item.AttributeTypeCheck(20))
                            {
                                // The batch command is sent before the gift counter changes.
                                _AddCountsToBag(_Item, ServerClock.GetCityTime());
                                // Attribute 21 chooses the counter that receives attribute 20's
                                // value: 0 for marks, 1 for starred reports, 2 for starred mails.
                                // Any other value grants nothing but still reports one use. For
                                // example, attribute 20 = 5 with 21 = 1 raises ExtraStarredReports
                                // by 5.
                                switch (_Item.GetAttributeValue(21))
                                {
                                    case 0:
                                        _CityProxy.Gifts.ExtraMarks += _Item.GetAttributeValue(20);
                                        break;
                                    case 1:
                                        _CityProxy.Gifts.ExtraStarredReports += _Item.GetAttributeValue(20);
                                        break;
                                    case 2:
                                        _CityProxy.Gifts.ExtraStarredMails += _Item.GetAttributeValue(20);
                                        break;
                                    default:
                                        break;
                                }
                                _CityProxy.R_Use_Item(_Item.Id, 1);
                                isUsed = true;
                            }
                            else
                            {
                                MessageBox.Message(Localization.Get(ServerErrorCode.Item_CanNotUse.ToString()));
                            }
                        }
                        else
                        {
                            MessageBox.Message(ServerErrorCode.ERROR_BAG_NOT_ENOUGH_AMOUNT);
                        }
                    }
                    else
                    {
                        MessageBox.Message(Localization.Get(ServerErrorCode.Item_CanNotUse.ToString()));
                    }
                    break;
                }
        }
        return isUsed;
    }

    private static bool _TimeLimitedUse(Player _CityProxy, GameItem _Item)
    {
        // The time is read once and passed on, so the cooldown check, the buff check and the use
        // all share one instant.
        DateTime _currentTime = ServerClock.GetCityTime();
        if (_Item.IsBuff)
        {
            if (_CityProxy.IsItemOnCooldown(_Item, _currentTime))
            { //cooldown
                MessageBox.Message(ServerErrorCode.ERROR_BUFF_IN_COOLDOWN);
                return false;
            }
            // Attribute 8 identifies the buff being checked for an active run.
            if (_CityProxy.IsBuffInProgress(_Item.GetAttributeValue(8), _currentTime))
            { //buff in progress
                ConfirmDialog.ShowDialog(Localization.Get(ServerErrorCode.Bad_Use_Action.ToString()),
                    Localization.Get(ServerErrorCode.Bag_Redundunt_Buff.ToString())).Show(new ConfirmDialog.ConfirmCallback(delegate (int value)
                    {
                        // 0 is the answer that proceeds, as in _Random_Teleport. This late use
                        // discards its result, so no success message or analytics follows.
                        if (value == 0)
                        {
                            _Limited_UseCurrent(_CityProxy, _Item, _currentTime);
                        }
                    }));
                // Returns at once while the dialog is still open.
                return false;
            }
        }
        return _Limited_UseCurrent(_CityProxy, _Item, _currentTime);
    }

    private static bool _Limited_UseCurrent(Player _CityProxy, GameItem _Item, DateTime _currentTime)
    {
        bool isUsed = false;
        // A unit is consumed first; if that fails, only the not-enough-amount message is shown.
        if (_CityProxy.R_Use_Item(_Item.Id, 1))
        {
            _AddCountsToBag(_Item, _currentTime);
            // AttributeType 1 goes to OnUse_Bag and 9 to OnUse_Buff. Any other type leaves isUsed
            // false even though the unit was already consumed.
            switch (_Item.AttributeType)
            {
                case 1:
                    {
                        isUsed = _CityProxy.OnUse_Bag(_Item, _currentTime);
                        break;
                    }
                case 9:
                    {
                        isUsed = _CityProxy.OnUse_Buff(_Item, _currentTime);
                        break;
                    }
            }
        }
        else
        {
            MessageBox.Message(ServerErrorCode.ERROR_BAG_NOT_ENOUGH_AMOUNT);
        }
        return isUsed;
    }

    private static void _AddCountsToBag(GameItem _Item, System.DateTime _currentTime)
    {
        // Sends batch command 605 carrying only the item id and the given time, then clears
        // mailbox notifications.
        BatchCommandRequest _args = new BatchCommandRequest();
        _args.ItemId = _Item.Id;
        UserBatchCommand.Execute(605, _args, _currentTime);
        SceneServices.GetInstance().ClearMailboxNotifications();
    }

    public static void HandleAction(Player _CityProxy, InventoryItem _item, UnitAction _Action)
    {
        UnitAction _useType = _Action;
        // Only Use is acted on; Equip and any other action fall to the empty default.
        switch (_useType)
        {
            case UnitAction.Use:
                {
                    InventoryItem.UseItem(_CityProxy, _item.TypeId);
                    break;
                }
            default:
                {
                    break;
                }
        }

    }

    public static void OnUseReported(Player _CityProxy, int _ItemId, int _Amount, UnitAction _Type, object _IdentifierEntry)
    {

    }

    private static int _ResponseOfSort(InventoryItem x, InventoryItem y)
    {
        // Uses integer subtraction as the comparison. For example, kinds 2 and 1 give +1, so x
        // sorts after y; equal kinds fall back to TypeId.
        if (x.Info.GiftPackageKind != y.Info.GiftPackageKind)
        {
            return x.Info.GiftPackageKind - y.Info.GiftPackageKind;
        }
        return x.TypeId - y.TypeId;
    }

    private static void _Random_Teleport(int value)
    {
        // Runs only when the confirm dialog answers 0, and relocates the current player's main
        // city with the value 69.
        if (value == 0)
        {
            Player.Current.MainCity.RelocateToMap(69);
        }
    }
    #endregion
}

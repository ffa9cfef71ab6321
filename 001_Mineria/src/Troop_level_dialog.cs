/*
 * Offers two dialogs for moving wounded troops into a building's healing queue. TroopHealingDialog
 * builds one slot per troop in healingList, sorted by the PowerUntilMax of each type's level-0
 * cell. Tapping a slot queues units through _level_troop_type, which checks queue slots, capacity
 * and resources before calling TrainTroop. Holding a slot opens a TroopCountDialog whose maximum
 * count is derived from the same limits, and its count changes add units or remove them again.
 * troopList (the queue) and healingList are shared with the caller and read by every capacity and
 * cost sum. TroopAmountSliderDialog is a separate slider that picks 0 to a troop's Amount, places
 * itself beside a target rect inside the screen width, and notifies listeners after its MAX
 * confirmation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using _SH = SH.Model;

public sealed class TroopHealingDialog : DialogBase2
{
    /// <summary>
    /// One slot per healing troop, or a single empty placeholder; owned by this dialog and disposed
    /// on rebuild and destroy.
    /// </summary>
    private List<TroopSlot> entries;   
    /// <summary>
    /// The city supplies the grid cells, the available resources and the calls that add troops to
    /// the queue or remove them.
    /// </summary>
    private PlayerCity troopDialog;
    /// <summary>
    /// Its Info gives TroopCapacityMax and TroopHealingQueueMax, and its two ratios scale each
    /// unit's cost.
    /// </summary>
    private Building troopData;
    /// <summary>
    /// Troops already queued in the building; every capacity check and cost sum reads this list.
    /// </summary>
    private ObservableList<_SH.Troop> troopList;
    private ObservableList<_SH.Troop> healingList;
    /// <summary>
    /// At most one count dialog is open at a time; it is replaced only when a slot of a different
    /// type is chosen.
    /// </summary>
    private TroopCountDialog troopUplevel;

    public TroopHealingDialog()
    {
    }

    protected void _InitializeDialog(PlayerCity a, Building b, ObservableList<_SH.Troop> g, ObservableList<_SH.Troop> r, int w)
    {
        _animation = UIDialog.AnimationType.None;
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.BottomHalf;
        _lightDismissLayer = w;
        troopDialog = a;
        troopData = b;
        troopList = g;
        healingList = r;
        // Zero-amount troops are removed before sorting so no slot shows an empty stack.
        _SH.Troop.RemoveZeroTroops(healingList);
        // The comparer compares its first argument to its second, giving ascending PowerUntilMax.
        healingList.Sort(new Comparison<_SH.Troop>(this._troop_healing_comparer));
        entries = new List<TroopSlot>();
        _initUpgradeList();
    }

    /// <summary>
    /// Opens the count dialog for the first slot of the given type; the placeholder slot has no
    /// troop info and is skipped, and a missing type does nothing.
    /// </summary>
    public void SelectSlotOfType(int a)
    {
        if (entries != null)
        {
            for (int b = 0; b < entries.Count; b++)
            {
                if (entries[b] != null && entries[b].GetTroopInfo() != null && entries[b].GetTroopInfo().Type == a)
                {
                    _initTroopDialog(entries[b]);
                    break;
                }
            }
        }
    }

    private void _initTroopDialog(TroopSlot _troopEntry)
    {
        Rect _backgroundRect;
        // Reopening for a type whose dialog is already showing leaves it untouched.
        if (troopUplevel == null || troopUplevel.GetTroopType() != _troopEntry.GetTroopInfo().Type)
        {
            ReferenceUtil.DestroyAndClear(ref troopUplevel);

            ResourceCost troopCost;
            GridCell troopCell;
            long toAmount = _SH.Troop.CalculateUnitCount(troopList);
            // Free capacity plus this type's queued units, since those can be chosen again. For
            // example, capacity 100 with 80 queued, 10 of them this type, gives 30.
            long fromAmount = troopData.Info.TroopCapacityMax - toAmount + _SH.Troop.GetTroopCountByType(troopList, _troopEntry.GetTroopInfo().Type);
            // Capped by this type's waiting plus queued units: with 15 waiting and 10 queued,
            // min(30, 25) = 25.
            fromAmount = Math.Min(fromAmount, _SH.Troop.GetTroopCountByType(healingList, _troopEntry.GetTroopInfo().Type) + _SH.Troop.GetTroopCountByType(troopList, _troopEntry.GetTroopInfo().Type));
            troopCost = troopData.GetTroopsCost(troopList);
            troopCell = troopDialog.GetCell(_troopEntry.GetTroopInfo().Type, 0);
            var finTroopCost = troopCell.IncrementCost.Multiplied(troopData.TroopResourceCostRatio, troopData.TroopTimeCostRatio);
            long healingListCount = _SH.Troop.GetTroopCountByType(troopList, troopCell.Type);
            // This type's queued cost is taken out of the queue total, so the slider's count
            // replaces its queued units instead of adding to them.
            if (healingListCount > 0)//already queued for healing
            {
                troopCost.CrystalCost -= finTroopCost.CrystalCost * healingListCount;
                troopCost.MithrilCost -= finTroopCost.MithrilCost * healingListCount;
                troopCost.GoldCost -= finTroopCost.GoldCost * healingListCount;
                troopCost.TimeCost -= finTroopCost.TimeCost * healingListCount;
            }
            else if (troopList.Count >= troopData.Info.TroopHealingQueueMax)//has no capacity
            {
                // A new type cannot join a full queue, so the maximum becomes 0.
                fromAmount = 0;
            }
            // Each resource the type needs caps the count at what remains after the rest of the
            // queue, by integer division. For example, 1000 gold available, 400 used and 50 per
            // unit gives 12.
            if (troopCell.IncrementCost.GoldCost > 0)
            {
                fromAmount = Math.Min(fromAmount, (troopDialog.GoldAvailable - troopCost.GoldCost) / finTroopCost.GoldCost);
            }
            if (troopCell.IncrementCost.CrystalCost > 0)
            {
                fromAmount = Math.Min(fromAmount, (troopDialog.CrystalAvailable - troopCost.CrystalCost) / finTroopCost.CrystalCost);
            }
            if (troopCell.IncrementCost.MithrilCost > 0)
            {
                fromAmount = Math.Min(fromAmount, (troopDialog.MithrilAvailable - troopCost.MithrilCost) / finTroopCost.MithrilCost);
            }
            // A negative result, where the rest of the queue already exceeds the resources, is
            // clamped to 0.
            fromAmount = Math.Max(0, fromAmount);
            //initialize the TROOP DIALOG
            Vector3 poz = UICamera.currentCamera.WorldToScreenPoint(_troopEntry.UIObject.transform.position) / StorageHelper.GetUiScale();
            // A 200 by 200 rect centred on the slot's screen position, in UI-scaled units, anchors
            // the count dialog.
            _backgroundRect = new Rect(poz.x - 100, poz.y - 100, 200, 200);
            troopUplevel = TroopCountDialog.Show(_backgroundRect, TroopCountDialog.SliderAnchor.SLIDER_TOP, _troopEntry.GetTroopInfo().Type, fromAmount, troopList);
            // The slot refreshes on each count change and again when the dialog closes.
            troopUplevel.AddCountChangedHandler(new TroopCountDialog.CountChangedHandler(_troopEntry.OnTroopLevelupdate));
            troopUplevel.OnDialogClosed += new UIDialog.OnDialogClosedHandler(_troopEntry.OnTroopLevelupdate);
            // A count change moves its difference into the healing queue, or back out of it, as the
            // training dialog's count does for training.
            troopUplevel.AddCountChangedHandler(delta =>
            {
                if (delta > 0)
                {
                    // Increases pass the same slot, capacity and resource checks as a tap; a
                    // refused increase shows its message and queues nothing.
                    _level_troop_type(troopCell, delta);
                }
                else if (delta < 0)
                {
                    // The decrease is removed as a positive amount: a delta of -3 removes 3 units
                    // of this type.
                    troopDialog.RemoveTroopFromBuilding(troopData, new _SH.Troop() { Type = troopCell.Type, Amount = -delta });
                }
            });
        }
    }

    private void _initUpgradeList()
    {
        _clearTroopLevelList();
        for (int i = 0; i < healingList.Count; i++)
        {
            TroopSlot _retainedTroopEntry = new TroopSlot(_GetItemStackList(), Player.Current);
            _retainedTroopEntry.SetEntry(healingList[i]);
            // Each real slot routes taps and holds to _onUpgrade; the placeholder has no troop and
            // gets no handler.
            _retainedTroopEntry.Register(new EventHandler(this._onUpgrade));
            entries.Add(_retainedTroopEntry);
        }
        if (entries.Count == 0)//empty healing list empty entry
        {
            TroopSlot _emptyEntry = new TroopSlot(_GetItemStackList(), Player.Current);
            entries.Add(_emptyEntry);
        }
        for (int i = 0; i < entries.Count; i++)//disable the button to upgrade
        {
            // Every slot is put in healing mode with its level button hidden.
            entries[i].ToggleHealingEntry(true);
            entries[i].ToggleLevelButton(false);
        }
        _SetItemStackList(entries.ToArray(), 280, 200, 40, 240, 0, 1100);
    }

    /// <summary>
    /// The checks run in order: a free queue slot or this type already queued, then capacity, then
    /// crystal, mithril and gold against the queue cost plus amount times unit cost. The first
    /// failure shows its message. Only TrainTroop's result can make this true, and the time cost is
    /// summed but never compared.
    /// </summary>
    private bool _level_troop_type(GridCell _resultedInform, long _resultedLevelAmount)
    {
        ResourceCost _troopCost;
        ResourceCost _minInitTroop;
        bool isLeveled = false;
        if (troopList.Count < troopData.Info.TroopHealingQueueMax || _SH.Troop.GetTroopCountByType(troopList, _resultedInform.Type) > 0)
        {
            long toAmount = _SH.Troop.CalculateUnitCount(troopList);
            // For example, capacity 100 with 95 queued refuses an amount of 10 with the no-space
            // message.
            if (toAmount + _resultedLevelAmount <= troopData.Info.TroopCapacityMax)
            {
                _troopCost = troopData.GetTroopsCost(troopList);
                _minInitTroop = _resultedInform.IncrementCost.Multiplied(troopData.TroopResourceCostRatio, troopData.TroopTimeCostRatio);//the min resource for healing one unit of _resultedInform.Type
                _troopCost.CrystalCost += _minInitTroop.CrystalCost * _resultedLevelAmount;
                _troopCost.MithrilCost += _minInitTroop.MithrilCost * _resultedLevelAmount;
                _troopCost.GoldCost += _minInitTroop.GoldCost * _resultedLevelAmount;
                _troopCost.TimeCost += _minInitTroop.TimeCost * _resultedLevelAmount;
                if (troopDialog.CrystalAvailable >= _troopCost.CrystalCost)
                {
                    if (troopDialog.MithrilAvailable >= _troopCost.MithrilCost)
                    {
                        if (troopDialog.GoldAvailable >= _troopCost.GoldCost)
                        {
                            isLeveled = troopDialog.TrainTroop(troopData, new _SH.Troop()
                            {
                                Type = _resultedInform.Type,
                                Amount = _resultedLevelAmount
                            });
                        }
                        else
                        {
                            MessageBox.Message(Localization.Get(ServerErrorCode.ERROR_INSUFFICIENT_GOLD_TROOPS.ToString()));
                        }
                    }
                    else
                    {
                        MessageBox.Message(Localization.Get(ServerErrorCode.ERROR_INSUFFICIENT_MITHRIL_TROOPS.ToString()));
                    }
                }
                else
                {
                    MessageBox.Message(Localization.Get(ServerErrorCode.ERROR_INSUFFICIENT_CRYSTAL_TROOPS.ToString()));
                }
            }
            else
            {
                MessageBox.Message(ServerErrorCode.ERROR_BUILDING_NO_HEALING_SPACE);
            }
        }
        else
        {
            MessageBox.Message(ServerErrorCode.ERROR_BUILDING_NO_HEALING_SLOT);
        }
        return isLeveled;
    }

    private void _onUpgrade(object _sender, EventArgs _args)
    {
        TroopSlot _entry = _sender as TroopSlot;
        long _toLevelDiff;
        PressAndHold _holdButton = _entry.UIObject.GetComponent<PressAndHold>();
        bool isLeveled = false;
        if (_entry != null && _entry.GetTroopInfo() != null && _entry.GetTroopInfo().Amount > 0)
        {
            long packageTroopAmount = _SH.Troop.CalculateUnitCount(troopList);
            // A tap adds one unit. Held longer than one second it adds up to 10, limited by free
            // capacity but never below 1. For example, 25 waiting with 4 free capacity gives
            // min(10, 25) = 10, then 4.
            _toLevelDiff = Math.Min(1, _entry.GetTroopInfo().Amount);
            if (_holdButton.TimeElapsed > 1f)
            {
                _toLevelDiff = Math.Min(10, _entry.GetTroopInfo().Amount);
                _toLevelDiff = Math.Min(_toLevelDiff, troopData.Info.TroopCapacityMax - packageTroopAmount);
                _toLevelDiff = Math.Max(1, _toLevelDiff);
            }
            // While the button is still held, the count dialog is opened for this slot before the
            // units are added.
            if (_holdButton.IsHolding)
            {
                _initTroopDialog(_entry);
            }
            isLeveled = _level_troop_type(troopDialog.GetCell(_entry.GetTroopInfo().Type, 0), _toLevelDiff);
        }
        if (!isLeveled)
        {
            // Resetting the hold stops repeated adds once nothing could be queued.
            _holdButton.Reset(); //no troop to heal
        }
    }

    private void _clearTroopLevelList()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].Dispose();
        }
        entries.Clear();
    }

    protected override void _DestroyDialog()
    {
        // The count dialog is destroyed before the slots it updates, and both go before the base
        // teardown.
        ReferenceUtil.DestroyAndClear(ref troopUplevel);
        _clearTroopLevelList();
        base._DestroyDialog();
    }

    public static TroopHealingDialog Create(PlayerCity a, Building b, ObservableList<_SH.Troop> g, ObservableList<_SH.Troop> r, int w)
    {
        // The five trailing arguments are the ones _InitializeDialog receives; w becomes the
        // light-dismiss layer.
        return UIDialog.CreateDialog<TroopHealingDialog>(DialogRoot.GetHud(), Prefabs.Dialog_Troop_Level_Select, a, b, g, r, w);
    }

    private int _troop_healing_comparer(_SH.Troop y, _SH.Troop x)
    {
        return troopDialog.GetCell(y.Type, 0).PowerUntilMax.CompareTo(troopDialog.GetCell(x.Type, 0).PowerUntilMax);
    }
}

/// <summary>
/// Slider for choosing a count from 0 to the troop's Amount; the chosen value is kept in toValue.
/// </summary>
public sealed class TroopAmountSliderDialog : UIDialog
{
    public enum SliderAnchor
    {
        SLIDER_TOP,
        SLIDER_BOTTOM
    }

    private UISlider slider;
    private UILabel value;
    private UISprite sliderThumb;
    /// <summary>
    /// Set while SetAmount moves the slider, so the change handler keeps the exact toValue instead
    /// of recomputing it from the float.
    /// </summary>
    private bool onChangeDisabled;
    private _SH.Troop troopUplevel;
    private long toValue;
    /// <summary>
    /// Listeners fire only after the MAX confirmation; they are disposed when the dialog is
    /// destroyed.
    /// </summary>
    private DisposableEvent _OnClosed = new DisposableEvent();

    public TroopAmountSliderDialog()
    {
    }

    public void AddConfirmedListener(EventHandler a)
    {
        _OnClosed.Register(a);
    }

    public void RemoveConfirmedListener(EventHandler a)
    {
        _OnClosed.Unregister(a);
    }

    public _SH.Troop GetTroop()
    {
        return troopUplevel;
    }

    public long GetAmount()
    {
        return toValue;
    }

    public void SetAmount(long a)
    {
        // Clamped to the range 0 to Amount: with Amount 40, 55 becomes 40 and the slider moves to
        // 1.0, while -2 becomes 0.
        toValue = Math.Min(troopUplevel.Amount, Math.Max(0, a));
        onChangeDisabled = true;
        slider.value = (float)toValue / (float)troopUplevel.Amount;
        onChangeDisabled = false;
    }

    protected void _InitializeDialog(Rect a, SliderAnchor b, _SH.Troop g)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        troopUplevel = g;
        slider = MineriaExtensions.GetChild<UISlider>(DialogObject, "Sl_Slider");
        value = MineriaExtensions.GetChild<UILabel>(slider, new object[] { MineriaHelper.Object_Name.g });
        sliderThumb = MineriaExtensions.GetChild<UISprite>(slider, new object[] { "Thumb" });
        slider.onChange.Add(new EventDelegate(this.onSliderChange));
        slider.value = 0;
        MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(DialogObject, "bt_Button_MAX")).onClick = this._onMaxClicked;
        Vector2 _backgroundSize = StorageHelper.GetUiSize();
        // Converts the rect from screen-origin coordinates to coordinates centred on the UI by
        // subtracting half the UI size.
        a.x -= _backgroundSize.x / 2;
        a.y -= _backgroundSize.y / 2;
        UISprite _sliderPanel = slider.GetComponent<UISprite>();
        Vector2 sliderWidgetPos = a.center;
        Vector2 _arrowPos = a.center;
        switch (b)
        {
            case SliderAnchor.SLIDER_BOTTOM:
                {
                    sliderWidgetPos.y = a.yMin - _sliderPanel.height / 2 - sliderThumb.height;
                    _arrowPos.y = 74f;
                    sliderThumb.flip = UIBasicSprite.Flip.Vertically;
                    break;
                }
            case SliderAnchor.SLIDER_TOP:
                {
                    // TOP places the panel above the rect by half its height plus the thumb
                    // height; BOTTOM places it below and flips the thumb vertically.
                    sliderWidgetPos.y = a.yMax + _sliderPanel.height / 2 + sliderThumb.height;
                    _arrowPos.y = -56f;
                    sliderThumb.flip = UIBasicSprite.Flip.Nothing;
                    break;
                }
        }
        // The panel is clamped horizontally inside the UI width. For example, width 1000 with
        // panel 300 moves x 450 to 350.
        if (sliderWidgetPos.x - _sliderPanel.width / 2 < (-_backgroundSize.x / 2))
        {
            sliderWidgetPos.x = (-_backgroundSize.x / 2) + _sliderPanel.width / 2;
        }
        if ((sliderWidgetPos.x + _sliderPanel.width / 2) > _backgroundSize.x / 2)
        {
            sliderWidgetPos.x = (_backgroundSize.x / 2) - _sliderPanel.width / 2;
        }
        // The arrow is offset from the panel centre toward the rect centre so it still points at
        // the target: 450 - 350 = 100.
        _arrowPos.x = a.center.x - sliderWidgetPos.x;
        _sliderPanel.transform.localPosition = sliderWidgetPos;
        sliderThumb.transform.localPosition = _arrowPos;
    }

    protected override void _DestroyDialog()
    {
        // Listeners are released and slider handlers cleared before the base teardown.
        _OnClosed.Dispose();
        slider.onChange.Clear();
        base._DestroyDialog();
    }

    private void _UpdateSlider()
    {
        if (!onChangeDisabled)
        {
            // Truncates toward zero: Amount 40 at slider 0.33 gives 13.
            toValue = (long)(troopUplevel.Amount * slider.value);
        }
        value.text = string.Format(ServerErrorCode.Troop_Level_Label.ToString(), toValue, troopUplevel.Amount);
    }

    public static TroopAmountSliderDialog Create(Rect a, SliderAnchor b, _SH.Troop g)
    {
        return UIDialog.CreateDialog<TroopAmountSliderDialog>(DialogRoot.GetHud(), Prefabs.Troop_Level_Dialog, a, b, g);
    }

    private void onSliderChange()
    {
        _UpdateSlider();
    }

    private void _onMaxClicked(GameObject go)
    {
        // The count in the confirm text is recomputed from the slider position rather than read
        // from toValue.
        long _doLevel = (long)(troopUplevel.Amount * slider.value);
        ConfirmDialog.ShowDialog(Localization.Get(ServerErrorCode.LevelUp.ToString()), TimeFormatter.FormatLocalized(ServerErrorCode.Troop_LevelUp.ToString(), new object[] { _doLevel, GameCatalog.Current.Table_IF_Troop(troopUplevel.Type, troopUplevel.Level).Name })).Show(new ConfirmDialog.ConfirmCallback(this._MaxClicked));
    }

    private void _MaxClicked(int value)
    {
        if (value == 0)
        {
            // An answer of 0 notifies listeners with null arguments and then closes the dialog.
            _OnClosed.Invoke(this, null);
            CloseDialog();
        }
    }
}

/*
 * Dialog with one card per catalog troop type, used to train troops in a building. A press adds
 * troops straight away through TryAddTroops, holding a card also opens a TroopCountDialog, and the
 * secondary click opens troop details. TryAddTroops and ShowCountDialog apply the same limits:
 * training slots, building training capacity, city troop capacity and the resources left after the
 * queued troops' cost. _troops is the shared queue those checks read, and only one count dialog
 * exists at a time.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using System;
using UnityEngine;

public sealed partial class TroopTrainingDialog : DialogBase2
{
    private TroopCardControl[] _cards;
    private PlayerCity _city;
    private Building _building;
    private ObservableList<Troop> _troops;
    private TroopCountDialog _countDialog;

    protected void _InitializeDialog(PlayerCity city, Building building, ObservableList<Troop> troops, int lightDismissLayer)
    {
        _animation = UIDialog.AnimationType.None;
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.BottomHalf;
        _lightDismissLayer = lightDismissLayer;
        _city = city;
        _building = building;
        _troops = troops;

        _cards = new TroopCardControl[GameCatalog.Current.TroopTypes.Length];
        for (int i = 0; i < GameCatalog.Current.TroopTypes.Length; i++)
        {
            // Each card is built from the first entry of its troop type group and is shown only
            // when IsOwnedByCurrentLord returns true.
            _cards[i] = new TroopCardControl(GetContentRoot(), _building, _city.GetCell(GameCatalog.Current.TroopTypes[i][0].TypeId, 0));
            _cards[i].RegisterPrimaryClick(new EventHandler(OnCardPressed));
            _cards[i].RegisterSecondaryClick(new EventHandler(OnCardDetails));
            _cards[i].UIObject.SetActive(_cards[i].IsOwnedByCurrentLord());
        }

        // Sorting before arranging makes the on-screen order follow SortOrder, not catalog order.
        Array.Sort<TroopCardControl>(_cards, new Comparison<TroopCardControl>(CompareCards));
        ArrangeControls((UIControl[])_cards, 280, 200, 40, 240, 0, 1100);
    }

    public void TrainByTypeId(int typeId)
    {
        // Opens the count dialog for the first card of the given type; an unknown type, or no
        // cards, does nothing.
        if (_cards != null)
        {
            for (int i = 0; i < _cards.Length; i++)
            {
                if (_cards[i] != null && _cards[i].GetTroopData() != null && _cards[i].GetTroopData().TypeId == typeId)
                {
                    ShowCountDialog(_cards[i]);
                    break;
                }
            }
        }
    }

    private void ShowCountDialog(TroopCardControl card)
    {
        SliderContext context = new SliderContext();
        context.slot = card;
        context.owner = this;

        // A dialog already open for the same troop type is kept as is; any other is destroyed and
        // replaced.
        if (_countDialog == null || _countDialog.GetTroopType() != context.slot.GetTroopData().TypeId)
        {
            ReferenceUtil.DestroyAndClear<TroopCountDialog>(ref _countDialog);

            GridCell troopType = context.slot.GetTroopData();
            long maxAmount;
            ResourceCost cost;
            long existing;
            long units = Troop.CalculateUnitCount(_troops);

            // Queued units of this type are added back, so the limit covers this type's whole
            // amount, e.g. capacity 100 with 60 queued, 20 of them this type, allows 60.
            maxAmount = _building.Info.TrainingCapacity - units + Troop.GetTroopCountByType(_troops, troopType.TypeId);
            maxAmount = Math.Min(maxAmount, _city.AvailableTroopCapacity - units + Troop.GetTroopCountByType(_troops, troopType.TypeId));
            cost = _building.GetTroopsCost(_troops);
            existing = Troop.GetTroopCountByType(_troops, troopType.TypeId);

            // The queue cost minus this type's share leaves what other troops already use, e.g.
            // queue gold 500 less 20 units at 10 gold leaves 300.
            if (existing > 0L)
            {
                cost.Crystal -= troopType.Cost.Crystal * existing;
                cost.Mithril -= troopType.Cost.Mithril * existing;
                cost.Gold -= troopType.Cost.Gold * existing;
                cost.Food -= troopType.Cost.Food * existing;
            }
            else if (_troops.Count >= _building.Info.TrainingSlots)
            {
                maxAmount = 0L;
            }

            if (troopType.Cost.Gold > 0L)
            {
                // Each paid resource caps the amount by what remains after other troops, e.g. 1000
                // gold available, 300 used and 10 per unit allows 70.
                maxAmount = Math.Min(maxAmount, (_city.GoldAvailable - cost.Gold) / troopType.Cost.Gold);
            }
            if (troopType.Cost.Crystal > 0L)
            {
                maxAmount = Math.Min(maxAmount, (_city.CrystalAvailable - cost.Crystal) / troopType.Cost.Crystal);
            }
            if (troopType.Cost.Mithril > 0L)
            {
                maxAmount = Math.Min(maxAmount, (_city.MithrilAvailable - cost.Mithril) / troopType.Cost.Mithril);
            }
            // Shortfalls can make the maximum negative, so it is floored at 0.
            maxAmount = Math.Max(0L, maxAmount);

            Vector3 position = UICamera.currentCamera.WorldToScreenPoint(context.slot.UIObject.transform.position) / StorageHelper.GetUiScale();
            // The dialog rect is 200 by 200, centered on the card's screen position divided by the
            // UI scale.
            _countDialog = TroopCountDialog.Show(new Rect(position.x - 100f, position.y - 100f, 200f, 200f), TroopCountDialog.SliderAnchor.SLIDER_TOP, troopType.TypeId, maxAmount, _troops);
            _countDialog.AddCountChangedHandler(new TroopCountDialog.CountChangedHandler(context.HandleCountChanged));
            _countDialog.OnDialogClosed += new UIDialog.OnDialogClosedHandler(context.HandleClosed);
        }
    }

    private void OnCardDetails(object sender, EventArgs e)
    {
        TroopCardControl card = sender as TroopCardControl;
        if (card != null)
        {
            TroopDetailOpener.Open(card.GetTroopData());
        }
    }

    /// <summary>
    /// Checks run in this order: a free slot or an already queued type, city capacity, building
    /// capacity, then crystal, mithril and gold against the queue's total cost with the new troops.
    /// The first failure shows its message and returns false. On success, the result is whatever
    /// _city.SpyTroop reports.
    /// </summary>
    private bool TryAddTroops(GridCell troopType, long amount)
    {
        bool added = false;
        if (_troops.Count < _building.Info.TrainingSlots || Troop.GetTroopCountByType(_troops, troopType.TypeId) > 0L)
        {
            long units = Troop.CalculateUnitCount(_troops);
            if (units + amount <= _city.AvailableTroopCapacity)
            {
                if (units + amount <= _building.Info.TrainingCapacity)
                {
                    ResourceCost cost = _building.GetTroopsCost(_troops);
                    cost.Crystal += troopType.Cost.Crystal * amount;
                    cost.Mithril += troopType.Cost.Mithril * amount;
                    cost.Gold += troopType.Cost.Gold * amount;
                    cost.Food += troopType.Cost.Food * amount;

                    if (_city.CrystalAvailable >= cost.Crystal)
                    {
                        if (_city.MithrilAvailable >= cost.Mithril)
                        {
                            if (_city.GoldAvailable >= cost.Gold)
                            {
                                Troop troop = new Troop();
                                troop.Type = troopType.TypeId;
                                troop.Amount = amount;
                                added = _city.SpyTroop(_building, troop);
                            }
                            else
                            {
                                MessageBox.Show(Localization.Get(StringTable.Get2(1990657158)));
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localization.Get(StringTable.Get2(1990657089)));
                        }
                    }
                    else
                    {
                        MessageBox.Show(Localization.Get(StringTable.Get2(1990657186)));
                    }
                }
                else
                {
                    MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SPACE);
                }
            }
            else
            {
                MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TROOP_CAPACITY);
            }
        }
        else
        {
            MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SLOT);
        }
        return added;
    }

    private void OnCardPressed(object sender, EventArgs e)
    {
        if (_building != null)
        {
            TroopCardControl card = sender as TroopCardControl;
            PressAndHold hold = card.UIObject.GetComponent<PressAndHold>();
            bool added = false;

            // Unavailable troops, and troops needing a higher building level, are rejected with a
            // message.
            if (card.GetTroopData().Availability > 0)
            {
                if (card.GetTroopData().Cost.RequiredLevel <= _building.Level)
                {
                    long amount = 1L;
                    long units = Troop.CalculateUnitCount(_troops);
                    // After holding past 1 on the hold timer, a press adds up to 10, limited by
                    // free city and building capacity but never below 1. For example, 5 free units
                    // give 5; at 0 free, the amount of 1 is then refused by TryAddTroops.
                    if (hold.TimeElapsed > 1f)
                    {
                        amount = Math.Min(10L, _city.AvailableTroopCapacity - units);
                        amount = Math.Min(amount, _building.Info.TrainingCapacity - units);
                        amount = Math.Max(1L, amount);
                    }
                    // While the card is still held, the count dialog opens and the computed amount
                    // is still added.
                    if (hold.IsHolding)
                    {
                        ShowCountDialog(card);
                    }
                    added = TryAddTroops(card.GetTroopData(), amount);
                }
                else
                {
                    // The required building's record supplies the name shown alongside the
                    // required level.
                    RecordRange requiredBuilding = BuildingDatabase.Current.GetRecord(card.GetTroopData().Cost.RequiredBuildingType, 1L);
                    MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990657946), new object[] { requiredBuilding.Name, card.GetTroopData().Cost.RequiredLevel }));
                }
            }
            else
            {
                MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990657971)), card.GetTroopData().Name));
            }

            // The hold state is reset whenever nothing was added, including every rejected case
            // above.
            if (!added)
            {
                hold.Reset();
            }
        }
    }

    protected override void _DestroyDialog()
    {
        // The count dialog goes first, then each card is disposed before the base teardown.
        ReferenceUtil.DestroyAndClear<TroopCountDialog>(ref _countDialog);
        for (int i = 0; i < _cards.Length; i++)
        {
            _cards[i].Dispose();
        }
        base._DestroyDialog();
    }

    public static TroopTrainingDialog Show(PlayerCity city, Building building, ObservableList<Troop> troops, int lightDismissLayer)
    {
        return UIDialog.CreateDialog<TroopTrainingDialog>(DialogRoot.GetHost(), StringTable.Get2(1990657898), city, building, troops, lightDismissLayer);
    }

    private static int CompareCards(TroopCardControl x, TroopCardControl y)
    {
        // Ascending by SortOrder.
        return x.GetTroopData().SortOrder.CompareTo(y.GetTroopData().SortOrder);
    }

    private sealed partial class SliderContext
    {
        internal TroopCardControl slot;
        internal TroopTrainingDialog owner;
    }
}

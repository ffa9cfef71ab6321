/*
 * Moves troops from an available list into an army list. Initialization builds one TroopSlot per
 * available troop. Pressing a slot adds units, capped by the city's MaxArmySize and, when a
 * housing object is set, by its free room. Holding a slot also opens a TroopCountDialog whose
 * maximum OpenSlider computes. _DestroyDialog disposes the slots and any open count dialog.
 */
using System;
using System.Collections.Generic;
using SH.Model;
using Mineria.GUI;
using fastJSON;
using Mineria.Data;

public sealed partial class TroopTransferDialog : DialogBase2 {
    private TroopSlot[] troopSlots;
    private ObservableList<Troop> armyTroopList;
    private ObservableList<Troop> availableTroopList;
    private PlayerCity city;
    private TroopCountDialog countDialog;
    /// <summary>
    /// This is an optional second capacity. When it is null, only city.MaxArmySize limits the army.
    /// </summary>
    private ITimestamped housing;

    public ITimestamped GetHousing() {
      return housing;
    }
    public void SetHousing(ITimestamped a) {
      housing = a;
    }

    protected void _InitializeDialog(PlayerCity userResource, ObservableList<Troop> troops, ObservableList<Troop> armyTroops, int lds) {
        _animation = AnimationType.None;
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.BottomHalf;
        _lightDismissLayer = lds;

        city = userResource;
        armyTroopList = armyTroops;
        availableTroopList = troops;

        // Slots are built once from the list's count at this point. Later changes to the list's
        // length add or remove no slots.
        troopSlots = new TroopSlot[troops.Count];
        for(int i = 0; i < troops.Count; i++) {
          troopSlots[i] = new TroopSlot(this.csf(), Player.Current);
          troopSlots[i].gal(troops[i]);
          troopSlots[i].gal(OnSlotPressed);
        }

        this.csf(this.troopSlots, 280, 200, 40, 240, 0, 1100);
    }

    /// <summary>
    /// Opens the slider for the first slot whose troop Type matches; if no slot matches, nothing
    /// happens.
    /// </summary>
    public void OpenSliderByType(int troopType) {
      if(this.troopSlots != null) {
        for(int i = 0; i < this.troopSlots.Length; i++) {
          if(this.troopSlots[i] != null && this.troopSlots[i].gal() != null && this.troopSlots[i].gal().Type == troopType) {
            OpenSlider(this.troopSlots[i]);
            break;
          }
        }
      }
    }

    private void OpenSlider(TroopSlot sa) {
        var context = new SliderContext();
        context.slot = sa;
        context.dialog = this;

        // An open count dialog is reused for the same type; a different type destroys it and
        // builds a new one.
        if(countDialog == null || countDialog.GetTroopType() != sa.gal().Type) {
          ReferenceUtil.DestroyAndClear(ref countDialog);

          // The limit is the army cap minus the army's units, plus this type's units already in
          // the army, since those can be re-chosen. It is then capped by available plus assigned
          // units of the type, capped again by housing room computed the same way, and floored at
          // 0. For example, cap 100, army 80 with 20 of this type, and 15 available gives min(40,
          // 35) = 35.
          long remainAmount = city.MaxArmySize - Troop.CalculateUnitCount(armyTroopList) + Troop.GetTroopCountByType(armyTroopList, sa.gal().Type);
          remainAmount = Math.Min(remainAmount, Troop.GetTroopCountByType(availableTroopList, sa.gal().Type) + Troop.GetTroopCountByType(armyTroopList, sa.gal().Type));
          if(GetHousing() != null) remainAmount = Math.Min(remainAmount, GetHousing().GetFreeRoom() - Troop.CalculateUnitCount(armyTroopList) + Troop.GetTroopCountByType(armyTroopList, sa.gal().Type));
          remainAmount = Math.Max(0, remainAmount);

          // The slot's screen point divided by the UI scale gives a rect in UI units, centred on
          // the slot, which anchors the slider.
          var sp = UICamera.currentCamera.WorldToScreenPoint(sa.UIObject.transform.position) / StorageHelper.GetUiScale();
          countDialog = TroopCountDialog.Show(new UnityEngine.Rect(sp.x - sa.kfq().width / 2,
                                        sp.y - sa.kfq().height / 2,
                                        sa.kfq().width,
                                        sa.kfq().height),
                    TroopCountDialog.SliderAnchor.SLIDER_TOP,
                    sa.gal().Type,
                    remainAmount,
                    armyTroopList);

          // Count changes and closing both go to guw overloads on a context that holds this slot
          // and dialog.
          countDialog.AddCountChangedHandler(new TroopCountDialog.CountChangedHandler(context.guw));
          countDialog.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler(context.guw);
        }
    }

    private void OnSlotPressed(object caller, EventArgs e) {
         var sa = caller as TroopSlot;
         var pressAndHold = sa.UIObject.GetComponent<Mineria.GUI.PressAndHold>();
         if(sa != null && sa.gal() != null && sa.gal().Amount > 0) {
            // A tap adds 1. After more than 1 second of holding, it adds up to 10, capped by the
            // slot's amount and by the remaining army and housing room, but never less than 1. For
            // example, amount 25, cap 100 and army 95 give 5.
            long amount = Math.Min(1, sa.gal().Amount);
            if(pressAndHold.TimeElapsed > 1) {
               amount = Math.Min(10, sa.gal().Amount);
               amount = Math.Min(amount, city.MaxArmySize - Troop.CalculateUnitCount(armyTroopList));
               if(GetHousing() != null) amount = Math.Min(amount, GetHousing().GetFreeRoom() - Troop.CalculateUnitCount(armyTroopList));
               amount = Math.Max(1, amount);
            }

            // Holding also opens the slider for this slot, in addition to the step add below.
            if(pressAndHold.IsHolding) {
               OpenSlider(sa);
            }

            // The add goes through only if the new total fits the army cap and, when housing is
            // set, its free room. Otherwise a message is shown and the hold is reset.
            if(Troop.CalculateUnitCount(armyTroopList) + amount <= city.MaxArmySize) {
               if(GetHousing() != null && Troop.CalculateUnitCount(armyTroopList) + amount > GetHousing().GetFreeRoom()) {
                  MessageBox.brw(Localization.Get(StringTable.Get2(1990671732)));
                  pressAndHold.Reset();
               } else {
                 // Units move rather than copy: they are added to the army list and subtracted
                 // from the slot's troop Amount.
                 Troop.AddTroop(armyTroopList, new Troop{Type = sa.gal().Type, Amount = amount});
                 sa.gal().Amount -= amount;
               }
            } else {
               MessageBox.brw(TimeFormatter.FormatLocalized(StringTable.Get2(1990671634), new object[] {
                  city.MaxArmySize
               }));
               pressAndHold.Reset();
            }
         }
    }

    protected override void _DestroyDialog() {
        for(int i = 0; i < troopSlots.Length; i++) {
          troopSlots[i].Dispose();
        }
        ReferenceUtil.DestroyAndClear(ref countDialog);

        base._DestroyDialog();
    }

    /// <summary>
    /// Creates the dialog under DialogRoot.kiu() with a fixed string, forwarding the city, both
    /// lists and the layer.
    /// </summary>
    public static TroopTransferDialog Show(PlayerCity userResource, IList<Troop> troops, IList<Troop> armyTroops, int lds) {
        return UIDialog.CreateDialog<TroopTransferDialog>(DialogRoot.kiu(), StringTable.Get2(1990657898), userResource, troops, armyTroops, lds);
    }

    private sealed partial class SliderContext {
        internal TroopSlot slot;
        internal TroopTransferDialog dialog;
    }
}

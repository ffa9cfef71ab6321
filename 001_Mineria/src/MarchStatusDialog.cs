/*
 * Shows an army's troops, its march timer and its resource loads. Initialization caches the
 * widgets, subscribes to the army's PropertyChanged, and then runs RefreshLayout and RefreshLoads.
 * RefreshLayout sizes a 5-column troop grid and switches between the idle and marching layouts.
 * While the army marches, it registers with UpdateManager so that OnUpdate ticks the countdown.
 * When the march ends, OnUpdate calls RefreshLayout, which unregisters. Changes to the three load
 * properties re-run RefreshLoads. _DestroyDialog disposes the slots, unsubscribes and unregisters
 * before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using SH.Model;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;

public sealed class MarchStatusDialog : UIDialog, IUpdatable {
    /// <summary>
    /// RefreshLayout keeps this list at a whole number of 5-wide rows; every slot is disposed in
    /// _DestroyDialog.
    /// </summary>
    private List<TroopSlot> troopSlots;

    private UnityEngine.GameObject armyPanel;
    private UISprite background;
    private UnityEngine.GameObject idleState;
    private UnityEngine.GameObject marchState;
    private UnityEngine.GameObject returnButton;
    private UISlider timeSlider;
    private UILabel timeLabel;

    private Army army;
    private ICellProvider cellProvider;

    public MarchStatusDialog() {}

    /// <summary>
    /// UpdateManager calls this while the dialog is registered. When the army is no longer
    /// marching, RefreshLayout switches to the idle layout and unregisters, which ends these calls.
    /// </summary>
    public void OnUpdate() {
      if(this.army.IsMarching) {
        this.timeLabel.text = string.Format(Localization.Get(StringTable.Get2(1990661025)), TimeFormatter.FormatSeconds(this.army.RemainingTime));
        // Elapsed time is rounded up before dividing. For example, elapsed 12.3 with a total of 60
        // gives 13/60 ≈ 0.217.
        this.timeSlider.value = Mathf.Ceil(this.army.ElapsedTime) / this.army.TotalTime;
      } else {
        RefreshLayout();
      }
    }

    /// <summary>
    /// lds becomes the light-dismiss layer. The widget lookups below must finish before
    /// RefreshLayout and RefreshLoads, because both write to those widgets.
    /// </summary>
    protected void _InitializeDialog(Army army, ICellProvider info, int lds) {
      _animation = AnimationType.None;
      _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
      _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
      _lightDismissLayer = lds;
      this.army = army;
      this.cellProvider = info;
      this.troopSlots = new List<TroopSlot>();

      this.armyPanel = this.DialogObject.GetChild(StringTable.Get2(1990660931));
      this.background = this.DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
      this.returnButton = this.DialogObject.GetChild(new string[] {StringTable.Get2(1990660947), StringTable.Get2(1990714735)});

      this.timeSlider = this.DialogObject.GetChild<UISlider>(new string[] {StringTable.Get2(1990660947), StringTable.Get2(1990711370)});
      this.timeLabel = this.timeSlider.GetChild<UILabel>(new string[] {StringTable.Get2(1990711633)});
      this.idleState = this.DialogObject.GetChild(new string[] {StringTable.Get2(1990660947), StringTable.Get2(1990697025)});
      this.marchState = this.DialogObject.GetChild(new string[] {StringTable.Get2(1990660947), StringTable.Get2(1990660965)});
      // Clicking the button re-sends the army toward its current target.
      this.returnButton.GetEventListener().onClick = OnReturnClicked;

      this.DialogObject.GetChild<UILabel>(new string[] {StringTable.Get2(1990660980), StringTable.Get2(1990719329)}).text = string.Format(Localization.Get(StringTable.Get2(1990660867)), army.Name);

      // The handler is removed in _DestroyDialog. Without that removal, the army's event would
      // keep a reference to this dialog and call into destroyed widgets.
      this.army.PropertyChanged += OnArmyPropertyChanged;

      // This is the initial fill. Afterwards OnUpdate refreshes the layout, and property changes
      // refresh the loads.
      this.RefreshLayout();

      this.RefreshLoads();
    }


   /// <summary>
   /// Only these three property names trigger a reload. They are the same strings RefreshLoads uses
   /// to find its three load bars.
   /// </summary>
   private void OnArmyPropertyChanged(object caller, PropertyChangedEventArgs e) {
      var propList = new PropertyNameCollection(e);
      if(propList.Contains(StringTable.Get2(1990697941), StringTable.Get2(1990697981), StringTable.Get2(1990697867))) {
        this.RefreshLoads();
      }
   }

    protected override void _DestroyDialog() {
      // Slots are disposed before the list is cleared. The unsubscribe and unregister follow, so
      // no callback reaches the dialog during the base teardown.
      for(int i = 0; i < troopSlots.Count; i++) {
        troopSlots[i].Dispose();
      }
      troopSlots.Clear();
      army.PropertyChanged -= OnArmyPropertyChanged;
      UpdateManager.UnregisterCallback(this);
      base._DestroyDialog();
    }

    private void RefreshLayout() {

      float ROW_COUNT = 1;
      float COL_COUNT = 5;

      int troopLength = army.Troops != null ? army.Troops.Length : 0;

      // The grid has at least one row, otherwise enough 5-wide rows for every troop. For example,
      // 7 troops give ceil(7/5.0) = 2 rows (10 slots), and 0 or null Troops give 1 row (5 slots).
      int rowCount = (int)Math.Max(ROW_COUNT, Math.Ceiling(troopLength / COL_COUNT));

      // Grows the list to exactly rowCount*5 slots. Each new slot gets gam(false) and a 160×160
      // size through kfq().
      for(;troopSlots.Count < rowCount * COL_COUNT;) {
        var icon = new TroopSlot(this.armyPanel, Player.Current);
        icon.gam(false);
        icon.kfq().width = 160;
        icon.kfq().height = 160;

        troopSlots.Add(icon);
      }

      // Shrinks the list from the end, disposing each removed slot.
      for(;troopSlots.Count > rowCount * COL_COUNT;) {
        var lastSlot = troopSlots[troopSlots.Count - 1];
        lastSlot.Dispose();
        troopSlots.RemoveAt(troopSlots.Count - 1);
      }

      if(army.Troops != null) {
        for(int i = 0; i < troopSlots.Count; i++) {
          // Slots past the troop count receive null.
          troopSlots[i].gal(i < army.Troops.Length ? army.Troops[i] : null);
          // Positions slots on a 180-unit grid with columns at x = -360…360 and row r at y =
          // -180r. For example, i = 7 is column 2, row 1, giving (0, -180).
          troopSlots[i].UIObject.transform.localPosition = new Vector3(-360 + 180 * (i % COL_COUNT), -180 * (int)(i / COL_COUNT), 0);
        }
      }
      // The background is 180 per row plus 300, so one row gives 480 and two rows give 660.
      this.background.height = (int)(180 * rowCount + 300);
      var bgWidget = DialogObject.GetChild<UIWidget>(StringTable.Get2(1990660947));

      // A spy march hides the idle section and keeps the short anchor offsets. Other marches keep
      // the idle section shown, move the anchors by 90 and add 90 to the background height so both
      // sections fit.
      if(army.IsMarching) {
        if(army.IsSpy) {
          bgWidget.topAnchor.Set(0, 160);
          bgWidget.bottomAnchor.Set(0, 156);

          this.idleState.SetActive(false);
          this.marchState.transform.localPosition = new Vector3(0, -72, 0);
        } else {
          bgWidget.topAnchor.Set(0, 250);
          bgWidget.bottomAnchor.Set(0, 246);
          this.background.height += 90;

          this.idleState.SetActive(true);
          this.marchState.transform.localPosition = new Vector3(0, -168, 0);
        }
        bgWidget.ResetAndUpdateAnchors();

        this.marchState.SetActive(true);
        // The button label wraps the target's Coords between two fixed strings.
        this.returnButton.GetChild<UILabel>(StringTable.Get2(1990719520)).text = StringTable.Get2(1990719380) + this.army.Target.Coords + StringTable.Get2(1990719406);

        // Registering starts the OnUpdate calls, and the direct call fills the timer right away.
        UpdateManager.RegisterCallback(this);
        this.OnUpdate();
      } else {
        bgWidget.topAnchor.Set(0, 160);
        bgWidget.bottomAnchor.Set(0, 156);
        bgWidget.ResetAndUpdateAnchors();

        this.idleState.SetActive(true);
        this.marchState.SetActive(false);
        // Unregistering stops OnUpdate, so an idle dialog no longer refreshes its layout every
        // tick.
        UpdateManager.UnregisterCallback(this);
      }
      // y = -H/2 + 220 + height/2, using integer halving of the background height. For example, H
      // = 1080 and height 480 give -540 + 220 + 240 = -80.
      this.DialogObject.transform.localPosition = new Vector3(0, (StorageHelper.GetUiSize().y * -0.5f + 220 + this.background.height/2), this.DialogObject.transform.localPosition.z);

      UiRefresh.ResetAnchorsRecursive(this.DialogObject);
    }

    /// <summary>
    /// Crystal and Mithril are both measured against the resource load limit; Gold has its own gold
    /// load limit.
    /// </summary>
    private void RefreshLoads() {
      long ls = this.army.GetArmyResourceLoad(cellProvider);
      this.SetLoadBar(this.DialogObject.GetChild(StringTable.Get2(1990697941)), army.Crystal, ls);
      this.SetLoadBar(this.DialogObject.GetChild(StringTable.Get2(1990697981)), army.Mithril, ls);

      ls = this.army.GetArmyGoldLoad(cellProvider);
      this.SetLoadBar(this.DialogObject.GetChild(StringTable.Get2(1990697867)), army.Gold, ls);
    }

   /// <summary>
   /// The fill is the amount divided by the limit, with the limit raised to at least 1. For
   /// example, 250 of 1000 gives 0.25, and a limit of 0 divides by 1 instead.
   /// </summary>
   private void SetLoadBar(GameObject lbi, long ls, long li) {
     lbi.GetComponent<UISlider>().value = (float)ls / Math.Max(1, li);

     lbi.GetChild<UILabel>(StringTable.Get2(1990711633)).text = ls.ToString(StringTable.Get2(1990700658));
     lbi.GetChild<UILabel>(StringTable.Get2(1990697955)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990715296), new object[] {
            li
           });
   }

    /// <summary>
    /// Creates the dialog under DialogRoot.kiu() with a fixed string, passing the army, the cell
    /// provider and the layer in the order _InitializeDialog takes them.
    /// </summary>
    public static MarchStatusDialog Show(Army a, ICellProvider b, int lds) {
      return UIDialog.CreateDialog<MarchStatusDialog>(DialogRoot.kiu(), StringTable.Get2(1990660906), a, b, lds);
    }

    /// <summary>
    /// Passes this army's own target continent and X/Y to MainScene.SendArmyToCoords.
    /// </summary>
    private void OnReturnClicked(GameObject caller) {
       SH.Scene.MainScene.SendArmyToCoords(this.army.Target.Continent, new Vector2(this.army.Target.X, this.army.Target.Y));
    }
}

/*
 * Builds a dialog listing attacking troops and, when the defending side has any units, a second
 * board of defending troops below them, with each troop in a clickable slot. The title sprite
 * grows with the filled slots, and the dialog is raised by that height. Clicking a slot with
 * troops opens an amount slider over it. Clicking the same troop again raises the slider's amount,
 * and clicking a different troop replaces the slider. Slots and slider are released when the
 * dialog is destroyed.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;
using Mineria;

public sealed partial class TroopSelectionDialog2 : UIDialog
{
    private PlayerCity _city;
    private UISprite _dialogTitle;
    private List<TroopSlot> _attackViews;
    private List<TroopSlot> _defendViews;
    /// <summary>
    /// The one open amount slider, shared by attack and defend slots; null when none is open.
    /// </summary>
    private TroopAmountSliderDialog _countDialog;

    public TroopSelectionDialog2()
    {
    }

    protected void _InitializeDialog(PlayerCity city, string title, Troop[] attackArray, string defendTitle, Troop[] defendArray, ICellProvider cellProvider, int lightDismissLayer) {
        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _lightDismissLayer = lightDismissLayer;
        _city = city;

        _dialogTitle = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
        _dialogTitle.GetChild<UILabel>(StringTable.Get2(1990719329)).text = title;

        GameObject attackBoard = ReferenceUtil.AddChildComponent(StringTable.Get2(1990660147), _dialogTitle.gameObject);
        attackBoard.transform.localPosition = new Vector3(0, -100, 0);
        _attackViews = new List<TroopSlot>();
        // Height is 170 plus 180 per count returned, e.g. 2 gives 530.
        _dialogTitle.height = 170 + 180 * TroopDetailPanel.GetFilledViews(attackBoard, _attackViews, attackArray, cellProvider);
        for (var i = 0; i < _attackViews.Count; i++)
        {
            _attackViews[i].AddClick(OnAttackClickEvent);
        }
        
        // The defender board appears only when the defend array holds units.
        if (Troop.CalculateUnitCount(defendArray) > 0) {
            GameObject boardDefender = ReferenceUtil.AddChildComponent(StringTable.Get2(1990658714), _dialogTitle.gameObject);
            // Placed 30 below the current title height, so it starts under the attack board.
            boardDefender.transform.localPosition = new Vector3(0, -30 - _dialogTitle.height, 0);
            boardDefender.GetChild<UILabel>(StringTable.Get2(1990719329)).text = defendTitle;
            _defendViews = new List<TroopSlot>();
            // e.g. 530 plus one more count gives 530 + 180 + 100 = 810.
            _dialogTitle.height += 180 * TroopDetailPanel.GetFilledViews(boardDefender, _defendViews, defendArray, cellProvider) + 100;

            for (var i = 0; i < _defendViews.Count; i++)
            {
                _defendViews[i].AddClick(OnDefendClickEvent);
                // Defender slots are clickable but shown with their mask on.
                _defendViews[i].SetMaskActive(true);
            }
        }
        // With a 720-high UI and a 530 title, y = -360 + 220 + 530 = 390.
        DialogObject.transform.localPosition = new Vector3( 0, StorageHelper.GetUiSize().y / -2 + 220 + _dialogTitle.height, DialogObject.transform.localPosition.z);
        UiRefresh.ResetAnchorsRecursive(DialogObject);
    }

    private void OnAttackClickEvent(object sender, EventArgs e) {
        TroopSlot itemView = sender as TroopSlot;
        // Slots with no troops ignore clicks.
        if (itemView != null && itemView.GetTroop().Amount > 0) {
            // A slider for another troop is destroyed so one for this troop is made below.
            if (_countDialog != null && _countDialog.GetTroop() != itemView.GetTroop()) {
                ReferenceUtil.DestroyAndClear(ref _countDialog);
            }
            if (_countDialog == null) {
                Vector3 countPos = UICamera.currentCamera.WorldToScreenPoint(itemView.UIObject.transform.position) / StorageHelper.GetUiScale();
                // A 120 by 120 rect centered on the slot, in UI units, with the slider at the top;
                // confirming or closing both go to OnAttackCountEvent.
                _countDialog = TroopAmountSliderDialog.Create(new Rect(countPos.x - 60, countPos.y - 60, 120, 120), TroopAmountSliderDialog.SliderAnchor.SLIDER_TOP, itemView.GetTroop());
                _countDialog.AddConfirmedListener(OnAttackCountEvent);
                _countDialog.OnDialogClosed += OnAttackCountEvent;
            }
            else {
                PressAndHold pressAndHold = itemView.UIObject.GetComponent<PressAndHold>();
                // A repeat click on the same troop adds 10 when the press-and-hold time is over 1,
                // otherwise 1.
                if (pressAndHold.TimeElapsed > 1) {
                    _countDialog.SetAmount(_countDialog.GetAmount() + 10);
                }
                else {
                    _countDialog.SetAmount(_countDialog.GetAmount() + 1);
                }
            }
        }
    }

    private void OnDefendClickEvent(object sender, EventArgs e) {
        TroopSlot itemView = sender as TroopSlot;
        if (itemView != null && itemView.GetTroop().Amount > 0) {
            // Same flow as the attack handler, but results go to OnDefendCountEvent.
            if (_countDialog != null && _countDialog.GetTroop() != itemView.GetTroop()) {
                ReferenceUtil.DestroyAndClear(ref _countDialog);
            }
            if (_countDialog == null) {
                Vector3 countPos = UICamera.currentCamera.WorldToScreenPoint(itemView.UIObject.transform.position) / StorageHelper.GetUiScale();
                _countDialog = TroopAmountSliderDialog.Create(new Rect(countPos.x - 60, countPos.y - 60, 120, 120), TroopAmountSliderDialog.SliderAnchor.SLIDER_TOP, itemView.GetTroop());
                _countDialog.AddConfirmedListener(OnDefendCountEvent);
                _countDialog.OnDialogClosed += OnDefendCountEvent;
            }
            else {
                PressAndHold pressAndHold = itemView.UIObject.GetComponent<PressAndHold>();
                if (pressAndHold.TimeElapsed > 1) {
                    _countDialog.SetAmount(_countDialog.GetAmount() + 10);
                }
                else {
                    _countDialog.SetAmount(_countDialog.GetAmount() + 1);
                }
            }
        }
    }

    protected override void _DestroyDialog()
    {
        ReferenceUtil.DestroyAndClear(ref _countDialog);
        // Defend views exist only when defenders were shown, so both lists are checked for null.
        if (_attackViews != null) {
            for (var i = 0; i < _attackViews.Count; i++)
            {
                _attackViews[i].Dispose();
            }
            _attackViews.Clear();
        }
        if (_defendViews != null) {
            for (var i = 0; i < _defendViews.Count; i++)
            {
                _defendViews[i].Dispose();
            }
            _defendViews.Clear();
        }
        base._DestroyDialog();
    }

    public static TroopSelectionDialog2 CreateDialog3(PlayerCity city, string title, Troop[] attackArray, string defendTitle, Troop[] defendArray, ICellProvider cellProvider, int lightDismissLayer) {
        return UIDialog.CreateDialog<TroopSelectionDialog2>(DialogRoot.GetUIRoot(), StringTable.Get2(1990660994), city, title, attackArray, defendTitle, defendArray, cellProvider, lightDismissLayer);
    }
}

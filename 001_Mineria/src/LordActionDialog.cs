/*
 * Builds a vertical list of action items for a lord, one per set bit in an options mask, and
 * routes each item's click to a shop section, the shop dialog or the lord's info dialog. Open
 * packs the mask and lord into LordDialogArgs; the base class hands that object to BuildControls,
 * and the back action reuses it to rebuild the same dialog. A second class makes a city building
 * control report itself busy while its building upgrades or heals, or while a building of kind 10
 * works.
 */
using Mineria.GUI;
using Mineria.Network;
using Mineria;

using fastJSON;
using UnityEngine;
using System;
using SH.Model;
using GameHost.GUI.Dialog;


public sealed class LordActionDialog : GridDialogBase
{
    /// <summary>
    /// Bit mask taken from LordDialogArgs. Each tested bit adds one item, or two for bit 64.
    /// </summary>
    private int _options;
    private LordInfo _lord;
    private LordDialogArgs _args;

    public override IHostedDialogBackAction BackAction
    {
        get
        {
            // Returns a new back action on each read, which recreates this dialog from the stored
            // args.
            return new SimpleGoBackAction(CreateBackDialog, GetType());
        }
    }
    public LordActionDialog() { }

    protected override void BuildControls(GameObject uiObject, object data)
    {
        // The cast throws InvalidCastException for any other data type. Both Open and
        // CreateBackDialog pass LordDialogArgs.
        _args = (LordDialogArgs)data;
        _options = _args.Options;
        _lord = _args.Lord;

        SetTitle(Localization.Get(StringTable.Get2(1990665395)));
        // The base class reads these after BuildControls returns, so they shape this dialog: a
        // vertical grid whose cells stretch across the width, with no stats strip.
        Layout = GridDialogBase.LayoutMode.Vertical;
        ArrangeVertically = true;
        ExtraFlag = false;
        ShowCityStats = false;

        ListItemControl ctl = null;

        // Items appear in the order of these checks, not by bit value: options 22 (16 + 4 + 2)
        // gives shop, supplies, then timing boosts. The shop item also needs the shop to be
        // enabled.
        if ((_options & 16) > 0 && !Player.Current.ShopDisabled)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990660619)));
            ctl.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.4F;
            ctl.gcf(StringTable.Get2(1990661506));

            ctl.UIObject.GetEventListener().onClick = OnShopClicked;

            //Should we display a sale flag.
            string saleText = null;

            // Picks the text of the unexpired package with the highest cpp among those that have a
            // cpi. The strict > keeps the first of equal values, and starting at -1 lets a cpp of
            // 0 qualify.
            int p = -1;
            foreach (ItemPackage action in ResourceCatalog.Current.bmv)
            {
                if (!action.IsExpired && !String.IsNullOrEmpty(action.cpi) && action.cpp > p)
                {
                    p = action.cpp;
                    saleText = Localization.Get(action.cpi);
                }
            }
            // Falls back to a generic sale text only when no package supplied one and a sale event
            // is active.
            if (String.IsNullOrEmpty(saleText) && ResourceCatalog.Current.IsAnySaleEventActive)
            {
                saleText = Localization.Get(StringTable.Get2(1990665287));
            }

            // The sale badge child is only switched on here. With no text it stays as the prefab
            // has it.
            if (!String.IsNullOrEmpty(saleText))
            {
                ctl.UIObject
                    .GetChild(
                        StringTable.Get2(1990712752))
                    .SetActive(true);

                ctl.UIObject
                    .GetChild<UILabel>(
                        StringTable.Get2(1990712752),
                        StringTable.Get2(1990712651))
                    .text = saleText;
            }

            Controls.Add(ctl);
        }

        if ((_options & 4) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990705443)));
            ctl.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.46F;
            ctl.gcf(StringTable.Get2(1990663504));
            ctl.fha.btr(
                IconCatalog
                    .Current
                    .dvq(Player.Current.MainCity)
            );
            ctl.UIObject.GetEventListener().onClick = OnSuppliesClicked;
            Controls.Add(ctl);
        }

        if ((_options & 2) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990656835)));
            ctl.gcf(StringTable.Get2(1990663586));
            ctl.fha.btr(
                IconCatalog
                    .Current
                    .dvr(Player.Current.MainCity)
            );
            ctl.UIObject.GetEventListener().onClick = OnTimingBoostsClicked;
            Controls.Add(ctl);
        }

        if ((_options & 1) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990656952)));
            ctl.gcf(StringTable.Get2(1990665321));
            ctl.fha.btr(
                IconCatalog
                    .Current
                    .dvt(Player.Current.MainCity)
            );
            ctl.UIObject.GetEventListener().onClick = OnDamageBoostsClicked;
            Controls.Add(ctl);
        }

        if ((_options & 8) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990665225)));
            ctl.gcf(StringTable.Get2(1990665245));
            ctl.fha.btr(
                IconCatalog
                    .Current.jyy()
            );
            ctl.UIObject.GetEventListener().onClick = OnLordInfoClicked;
            Controls.Add(ctl);
        }

        // Bit 64 adds two items, troops and premium troops. The kinds 2 and 6 used for their icons
        // match the shop kinds their clicks open.
        if ((_options & 64) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990660664)));
            ctl.gcf(StringTable.Get2(1990661376));
            ctl.fha.btr(
                IconCatalog
                .Current
                .dvs(2)
            );
            ctl.UIObject.GetEventListener().onClick = OnTroopsClicked;
            Controls.Add(ctl);

            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get(StringTable.Get2(1990661581)));
            ctl.gcf(StringTable.Get2(1990661417));
            ctl.fha.btr(
                IconCatalog
                .Current
                .dvs(6)
            );
            ctl.UIObject.GetEventListener().onClick = OnPremiumTroopsClicked;
            Controls.Add(ctl);
        }

        if ((_options & 32) > 0)
        {
            ctl = new ListItemControl(uiObject);
            ctl.gce(Localization.Get (StringTable.Get2(1990661587)));
            ctl.gcf(StringTable.Get2(1990661426));
            ctl.fha.btr(
                IconCatalog
                    .Current
                    .jzc()
            );
            ctl.UIObject.GetEventListener().onClick = OnHuntSkillClicked;
            Controls.Add(ctl);
        }
    }

    public static LordActionDialog Open(IHostingDialog host, int tags, LordInfo pTgtProfile)
    {
        LordActionDialog dialog = CreateDialog<LordActionDialog>(host, StringTable.Get2(1990661337),
            new LordDialogArgs
            {
                Options = tags,
                Lord = pTgtProfile
            }
        );
        // HostDialog hands the dialog to the given host, and the same instance is also returned to
        // the caller.
        host.HostDialog(dialog);
        return dialog;
    }
    public static LordActionDialog OpenFullScreen(int tags, LordInfo pTgtProfile)
    {
        // Same as Open, except that the host comes from FullScreenDialog.ShowBlue.
        return Open(FullScreenDialog.ShowBlue(), tags, pTgtProfile);
    }

    private IHostedDialog CreateBackDialog(IHostingDialog host, IHostedDialog child)
    {
        // Reuses the same args object, so the rebuilt dialog shows the same items for the same
        // lord. The dialog is only created here, not hosted.
        return CreateDialog<LordActionDialog>(host, StringTable.Get2(1990661337), _args);
    }
    private void OnShopClicked(GameObject go)
    {
        ShopDialog.CreateDialog2(_host);
    }
    private void OnSuppliesClicked(GameObject go)
    {
        // Section indices of the boost shop (kind 9): supplies 1, timing boosts 2, damage boosts 0. These differ from
        // the option bits.
        DialogManager.egs(_host, 9, 1, _lord, Navigation.Destination.Shop);
    }
    private void OnTimingBoostsClicked(GameObject go)
    {
        DialogManager.egs(_host, 9, 2, _lord, Navigation.Destination.Shop);
    }
    private void OnDamageBoostsClicked(GameObject go)
    {
        DialogManager.egs(_host, 9, 0, _lord, Navigation.Destination.Shop);
    }
    private void OnLordInfoClicked(GameObject go)
    {
        LordInfoDialog.Open(_host, _lord);
    }
    private void OnTroopsClicked(GameObject go)
    {
        // Both troop kinds pass -1 as the section, unlike the kind 9 boost handlers above.
        DialogManager.egs(_host, 2, -1, _lord, Navigation.Destination.Shop);
    }
    private void OnPremiumTroopsClicked(GameObject go)
    {
        DialogManager.egs(_host, 6, -1, _lord, Navigation.Destination.Shop);
    }
    private void OnHuntSkillClicked(GameObject go)
    {
        ShopNavigator.hdj(_host, _lord, Navigation.Destination.Shop);
    }

    /// <summary>
    /// Carries the mask and the lord through CreateDialog's data argument to BuildControls.
    /// </summary>
    private sealed class LordDialogArgs
    {
        public int Options;
        public LordInfo Lord;
    }
}

/// <summary>
/// City building control that passes 1 as the fourth base argument and overrides only the busy
/// test.
/// </summary>
public sealed class BusyCityBuildingControl : CityBuildingControl
{
    public BusyCityBuildingControl(PlayerCity city, Building building, Building secondBuilding, bool option)
        : base(city, building, secondBuilding, 1, option)
    {
    }
    
    protected override bool IsBusy()
    {
        // Not busy when btc is null. Upgrading or healing counts for any building kind, but
        // working counts only when BuildingKind is 10.
        return btc != null && (btc.IsUpgrading || btc.IsHealing ||
            (btc.IsWorking && btc.BuildingKind == 10));
    }
}

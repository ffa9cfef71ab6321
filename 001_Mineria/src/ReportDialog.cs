/*
 * Builds the reports list when the dialog is shown and keeps an army summary panel that lives as
 * long as the dialog. BuildControls adds the overview tile, then one tile per stored report, then
 * the summary panel; _DestroyDialog releases that panel before the base teardown. ShowReportDialog
 * creates the dialog and hosts it. The back action builds the same dialog again through
 * CreateBackDialog.
 */
using Mineria.GUI;
using SH.Scene;
using UnityEngine;

/// <summary>
/// The main menu's reports: a tile for the overview of the player's armies (its badge counts the
/// unread ones), then one for each battle or scout report the server sent, newest first, and the
/// army summary below them. A battle report's tile opens it and its icon replays the battle; a
/// scout report's tile opens the spy view.
/// </summary>
public sealed class ReportDialog : GridDialogBase
{
    private ArmySummaryPanel _summary;

    public override IHostedDialogBackAction BackAction
    {
        // Each read builds a new back action, which recreates this dialog through
        // CreateBackDialog.
        get { return new SimpleGoBackAction(CreateBackDialog, GetType()); }
    }

    protected override void BuildControls(GameObject parent, object data)
    {
        SetTitle(Localization.Get(StringTable.Get2(1990665272)));
        Layout = LayoutMode.Vertical;
        ArrangeVertically = true;
        ShowCityStats = false;
        PlayerReport report = Player.Current.Report;
        ListItemControl armies = new ListItemControl(parent);
        armies.SetText(string.Format(StringTable.Get2(1990713004), report.Armies.Count, Player.Current.MainCity.MaxMarchQueue));
        // Unread means an owned army whose IsRead is false.
        armies.Badge.SetCount(System.Array.FindAll(report.OwnedArmiesArray, a => !a.IsRead).Length);
        armies.UIObject.GetEventListener().onClick = delegate(GameObject go)
        {
            ArmyReportDialog.ShowArmyReport(Player.Current);
        };
        Controls.Add(armies);
        // The list is walked from its last entry, so the last-added reports come first; an empty
        // list adds no report tiles.
        for (int i = report.Reports.Count - 1; i >= 0; i--)
        {
            // These locals are declared inside the loop, so each tile's delegates capture their
            // own report rather than the last one.
            FortressInfo shown = report.Reports[i];
            ItemDisplayInfo info = shown.gsz;
            // When ewt holds for the player, the tile names the defender; otherwise it names the
            // attacker. A null lord leaves the name blank.
            SH.Model.LordInfo other = info.ewt(Player.Current) ? info.Defender : info.Attacker;
            ListItemControl item = new ListItemControl(parent);
            item.SetText(string.Format("{0} {1}", info.CurrentUserResultString, other == null ? "" : other.Name));
            item.Badge.SetCount(0);
            // An empty SpyNetString marks a battle report; anything else is treated as a scout
            // report.
            if (string.IsNullOrEmpty(info.SpyNetString))
            {
                item.UIObject.GetEventListener().onClick = delegate(GameObject go)
                {
                    BattleReportDialog.ShowHosted(_host, info, shown);
                };
                item.Icon.SetSprite("map_icon_m13-1");
                item.UIObject.GetEventListener("Icon").onClick = delegate(GameObject go)
                {
                    ReplayScene.NavigateToReplay(info);
                };
            }
            else
            {
                item.UIObject.GetEventListener().onClick = delegate(GameObject go)
                {
                    SpyScene.OpenWithReport(info);
                };
            }
            Controls.Add(item);
        }
        // The panel takes the UI's width.
        _summary = new ArmySummaryPanel(ReferenceUtil.AddChildComponent("ArmySummaryPanel", DialogObject), (int)StorageHelper.GetUiSize().x, null, null);
    }

    protected override void _DestroyDialog()
    {
        ReferenceUtil.DestroyAndClear(ref _summary);
        base._DestroyDialog();
    }

    private IHostedDialog CreateBackDialog(IHostingDialog host, IHostedDialog child)
    {
        // This builds the dialog without hosting it; the back action's host shows it.
        return CreateDialog<ReportDialog>(host, StringTable.Get2(1990661337), null);
    }

    public static ReportDialog ShowReportDialog(IHostingDialog host)
    {
        ReportDialog dialog = CreateDialog<ReportDialog>(host, StringTable.Get2(1990661337), null);
        host.HostDialog(dialog);
        return dialog;
    }
}

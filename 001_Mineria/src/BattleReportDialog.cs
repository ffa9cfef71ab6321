/*
 * Builds a full-screen battle report and a few supporting helpers. BattleReportDialog fills a left
 * and a right column with paired rows (locations, troops, destroyed-troop notes, bets, stats),
 * levels each pair with _MatchHeights, then sizes the entry from the taller column and writes the
 * host title and resource changes. ExitPrompt shows a one-button dialog that quits the application
 * when it is answered or closed. BattleRequest totals the loot of its rewards, and StringComparers
 * forwards to comparison helpers. RangeIndicator rebuilds a tile grid around a target cell on
 * every shown-state or target change, and ArmySummaryPanel stacks four sections and repositions
 * them once a summary request succeeds.
 */
using Mineria.Data;
using Mineria.Network;
using SH.GUI.Control;
using SH.Model;
using UnityEngine;
using fastJSON;
using System;
using System.Collections.Generic;

/// <summary>
/// Report page hosted inside an IHostingDialog. ShowHosted passes the report and its parent
/// FortressInfo to CreateDialog, and _InitializeDialog takes that same pair of arguments.
/// </summary>
public sealed class BattleReportDialog : Mineria.GUI.UIDialog, System.IDisposable, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction
{
    /// <summary>
    /// Optional parent result. Troop rows offer revival only when this is non-null and the report
    /// is revivable.
    /// </summary>
    private FortressInfo _parent;

    /// <summary>
    /// Report being shown. _InitializeDialog reads it to build the rows, and _UpdateResultInfoTitle
    /// reads it again each time GoBack brings the dialog back.
    /// </summary>
    private ItemDisplayInfo _report;

    /// <summary>
    /// Layout roots cached from the prefab in _InitializeDialog. Every later layout step assumes
    /// they are set.
    /// </summary>
    private UnityEngine.GameObject _entry;

    private UnityEngine.GameObject _leftContainer;

    private UnityEngine.GameObject _rightContainer;

    private UnityEngine.GameObject _footer;

    /// <summary>
    /// Collects every TroopSlot made by _AddTroopInformation so _DestroyDialog can destroy them. It
    /// must be created before the first troop row is added.
    /// </summary>
    private List<TroopSlot> _troopSlots;

    public BattleReportDialog() { }

    /// <summary>
    /// Stat ids checked for the attacker column. Their order is the order in which matching stat
    /// rows are listed.
    /// </summary>
    private static int[] AttackerStatIds = new int[] { 9, 10, 15, 11, 12, 16, 13, 14, 17 };

    /// <summary>
    /// Stat ids checked for the defender column. The list repeats the attacker ids after two extra
    /// leading ids.
    /// </summary>
    private static int[] DefenderStatIds = new int[] { 31, 33, 9, 10, 15, 11, 12, 16, 13, 14, 17 };

    public Mineria.GUI.UIDialog Dialog { get { return this; } }

    public Mineria.GUI.IHostedDialogBackAction BackAction { get { return this; } }

    /// <summary>
    /// Returns true unconditionally, whatever the host.
    /// </summary>
    public bool OnBack(Mineria.GUI.IHostingDialog _host) { return true; }

    /// <summary>
    /// Undoes the hiding done in OnRemoved. It reactivates the dialog object and rewrites the host
    /// title and color, because OnRemoved reset the color to white.
    /// </summary>
    public Mineria.GUI.IHostedDialog GoBack(Mineria.GUI.IHostingDialog _host, Mineria.GUI.IHostedDialog _dialog)
    {
        DialogObject.SetActive(true);

        _UpdateResultInfoTitle();

        return this;
    }

    /// <summary>
    /// The title color is reset on every removal. A non-null replacement dialog means this one is
    /// only covered, so it is just hidden and can be restored by GoBack; a null replacement
    /// disposes it.
    /// </summary>
    public void OnRemoved(Mineria.GUI.IHostingDialog _host, Mineria.GUI.IHostedDialog _dialog)
    {
        _host.TitleColor = UnityEngine.Color.white;

        if (_dialog != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            Dispose();
        }
    }

    public System.Type DialogType { get { return GetType(); } }

    /// <summary>
    /// The host is read into a local before CloseDialog. That saved reference, not the field, is
    /// passed to ShowHosted, so the new report (result.gsz, with result as parent) opens in the
    /// same host.
    /// </summary>
    public void ShowBattle(FortressInfo result)
    {
        Mineria.GUI.IHostingDialog _tempHost = _host;

        CloseDialog();

        ShowHosted(_tempHost, result.gsz, result);
    }

    /// <summary>
    /// Must run after all rows are added, because the entry height comes from the summed row
    /// heights of both columns.
    /// </summary>
    private void _UpdateLayout()
    {
        UnityEngine.Vector2 rootSize = StorageHelper.GetUiSize();

        UnityEngine.Vector3 position = _entry.transform.localPosition;
        // Vertical offset from the UI height. For example, a 1334-high UI gives (1334 - 148) / 2 =
        // 593.
        position.y = (rootSize.y - 148.0f) / 2.0f;
        _entry.transform.localPosition = position;

        UIWidget containerWidget = _entry.GetComponent<UIWidget>();
        // The entry is 48 narrower than the UI, so a 750-wide UI gives a width of 702.
        containerWidget.width = (int)(rootSize.x - 48.0f);
        // A fixed 240 plus the larger of the two column heights keeps the longer column fully
        // inside the entry.
        containerWidget.height = 240 + Math.Max(_AlignInformationElements(_leftContainer), _AlignInformationElements(_rightContainer));
    }

    /// <summary>
    /// Stacks the children of a column top-down, in child order, each directly below the previous
    /// one. It returns 96 plus their summed heights. For example, children 100 and 60 high leave
    /// anchorY at -160, so it returns 256.
    /// </summary>
    private int _AlignInformationElements(UnityEngine.GameObject go)
    {
        int anchorY = 0;

        for (int cnt1 = 0; cnt1 < go.transform.childCount; cnt1++)
        {
            UIWidget subWidget = go.transform.GetChild(cnt1).GetComponent<UIWidget>();

            subWidget.leftAnchor.target = go.transform;
            // Children named "Title" span the full column width. All other children are inset by 2
            // on each side.
            subWidget.leftAnchor.Set(0.0f, (subWidget.name == "Title") ? 0 : 2);

            subWidget.rightAnchor.target = go.transform;
            subWidget.rightAnchor.Set(1.0f, (subWidget.name == "Title") ? 0 : -2);

            subWidget.topAnchor.target = go.transform;
            subWidget.topAnchor.Set(1.0f, anchorY);

            subWidget.bottomAnchor.target = go.transform;
            subWidget.bottomAnchor.Set(1.0f, anchorY - subWidget.height);

            // The anchors are applied at once, so the stacking stays in step with the heights read
            // on the next iterations.
            subWidget.ResetAndUpdateAnchors();

            anchorY -= subWidget.height;
        }

        return (96 - anchorY);
    }

    /// <summary>
    /// Zero and positive values use N0 grouping. Negative values go through a string-table format
    /// instead. The wage bonus is appended to the gold text only when it is above zero.
    /// </summary>
    private void _UpdateResources(long cityPoint, long mithril, long citySize, long gold, long wageBonus)
    {
        UIScrollView scrollView = DialogObject.GetChild<UIScrollView>("Bounds", "Scroll View");

        scrollView.GetChild<UILabel>("CityPoints", "Title").text = (cityPoint >= 0) ? cityPoint.ToString("N0") : string.Format(StringTable.Get2(1990662117), cityPoint);
        scrollView.GetChild<UILabel>("Mithril", "Title").text = (mithril >= 0) ? mithril.ToString("N0") : string.Format(StringTable.Get2(1990662117), mithril);
        scrollView.GetChild<UILabel>("CitySize", "Title").text = (citySize >= 0) ? citySize.ToString("N0") : string.Format(StringTable.Get2(1990662117), citySize);

        UILabel goldLabel = scrollView.GetChild<UILabel>("Gold", "Title");
        goldLabel.text = (gold >= 0) ? gold.ToString("N0") : string.Format(StringTable.Get2(1990662117), gold);
        if (wageBonus > 0)
        {
            goldLabel.text += string.Format(StringTable.Get2(1990662029), wageBonus);
        }

        // Resets the scroll view after the label texts change.
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Adds a location row. location1 always fills the first label and opens its city when clicked.
    /// A non-null location2 also shows the arrow and a second clickable coordinate in "Title".
    /// </summary>
    private UnityEngine.GameObject _AddCellLocationInformation(UnityEngine.GameObject parent, SH.Model.MapCell location1, SH.Model.MapCell location2)
    {
        UnityEngine.GameObject goLocation = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/LocationEntry", parent);

        UILabel labelLocation = goLocation.GetChild<UILabel>(StringTable.Get2(1990719520));
        labelLocation.text = "(" + location1.Coords + ")";
        labelLocation.GetEventListener("onClick").onClick = delegate
        {
            NavigationUtility.OpenCity(location1);
        };

        if (location2 != null)
        {
            goLocation.GetChild("Arrow").SetActive(true);
            labelLocation = goLocation.GetChild<UILabel>("Title");
            labelLocation.text = Localization.Get(StringTable.Get2(1990662012)) + "(" + location2.Coords + ")";
            labelLocation.GetEventListener("onClick").onClick = delegate
            {
                NavigationUtility.OpenCity(location2);
            };
        }

        AttachmentView playerIcon = new AttachmentView(goLocation.GetChild("Background"));
        playerIcon.ijf(location1.Lord);

        // An owned cell shows its lord's portrait, and clicking it opens that player. An unowned
        // cell shows a fixed portrait with no click handler.
        if (location1.HasOwner)
        {
            goLocation.GetChild<Mineria.GUI.UIPrefabLoader>("FactionIcon").Prefab = location1.Lord.PortraitPrefab;
            goLocation.GetEventListener("FactionIcon").onClick = delegate
            {
                NavigationUtility.hds = NavigationUtility.nvgTarget.Player;
                NavigationUtility.OpenPlayer(location1.Lord);
            };
        }
        else
        {
            goLocation.GetChild<Mineria.GUI.UIPrefabLoader>("FactionIcon").Prefab = "Portraits/1000";
        }

        return goLocation;
    }

    /// <summary>
    /// Attack is always shown without a bonus. Defense carries defendBonus, which is shown only
    /// when it is positive.
    /// </summary>
    private UnityEngine.GameObject _AddFactionInformation(UnityEngine.GameObject parent, SH.Model.LordInfo lord, long totalAttack, long totalDefense, int defendBonus)
    {
        UnityEngine.GameObject goFactionInfo = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/FactionEntry", parent);

        _SetValueWithArrow(goFactionInfo.GetChild("Attack"), totalAttack, 0);

        _SetValueWithArrow(goFactionInfo.GetChild("Title"), totalDefense, defendBonus);

        if (lord != null)
        {
            goFactionInfo.GetChild<Mineria.GUI.UIPrefabLoader>("FactionIcon").Prefab = lord.FactionIcon;
        }

        return goFactionInfo;
    }

    /// <summary>
    /// Formats a value and sets its arrow. For example, in an en-US culture, value 1200 with bonus
    /// 15 shows "(1,200 +15%)". A negative value gets a red arrow rotated -90 degrees and placed at
    /// y -4; a positive value gets a green arrow rotated 90 degrees at y 4; zero hides the arrow.
    /// </summary>
    private void _SetValueWithArrow(UnityEngine.GameObject go, long value, int bonus)
    {
        UILabel goTitle = go.GetChild<UILabel>("Title");
        goTitle.text = (value >= 0) ? value.ToString("N0") : string.Format(StringTable.Get2(1990662117), value);

        if (bonus > 0)
        {
            goTitle.text = string.Format("({0} +{1}%)", goTitle.text, bonus);
        }

        if (value < 0)
        {
            UISprite arrowSprite = go.GetChild<UISprite>("Arrow");
            arrowSprite.color = UnityEngine.Color.red;
            arrowSprite.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, -90);
            arrowSprite.transform.localPosition = new UnityEngine.Vector3(112, -4, 0);
        }
        else if (value > 0)
        {
            UISprite arrowSprite = go.GetChild<UISprite>("Arrow");
            arrowSprite.color = UnityEngine.Color.green;
            arrowSprite.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, 90);
            arrowSprite.transform.localPosition = new UnityEngine.Vector3(112, 4, 0);
        }
        else if (value == 0)
        {
            go.GetChild("Arrow").SetActive(false);
        }
    }

    /// <summary>
    /// Used as the filler row opposite a lost-troops or bet row, so the paired heights still line
    /// up.
    /// </summary>
    private UnityEngine.GameObject _AddDestroyedTroopsSentence(UnityEngine.GameObject parent)
    {
        return ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/DestroyedTroopsSentence", parent);
    }

    /// <summary>
    /// Current-troops overload. It uses the "Current_Troops" title format with the hpf color, and
    /// its slots are not marked dead.
    /// </summary>
    private UnityEngine.GameObject _AddTroopInformation(UnityEngine.GameObject parent, SH.Model.Troop[] troops, ICellProvider troopValues, bool revivable)
    {
        return _AddTroopInformation(parent, troops, troopValues, Localization.Get("Current_Troops"), DialogRoot.hpf(), Localization.Get("Current_Troops_NoTroops_Lost"), revivable, false);
    }

    /// <summary>
    /// Lost-troops overload. It uses the "Current_Troops_Lost" title format with the hpl color,
    /// passes dead as true, and never offers revival.
    /// </summary>
    private UnityEngine.GameObject _AddTroopInformation(UnityEngine.GameObject parent, SH.Model.Troop[] troops, ICellProvider troopValues)
    {
        return _AddTroopInformation(parent, troops, troopValues, Localization.Get("Current_Troops_Lost"), DialogRoot.hpl(), Localization.Get("Current_Troops_NoTroops_Lost_Survived"), false, true);
    }

    private void _OnReviveClicked(UnityEngine.GameObject go)
    {
    }

    /// <summary>
    /// Shared builder for troop rows. A positive unit count lays out one 160x160 slot per troop
    /// with a non-zero Amount. Otherwise the "NoData" label shows the noTroops text. The title
    /// format receives the unit count either way.
    /// </summary>
    private UnityEngine.GameObject _AddTroopInformation(UnityEngine.GameObject parent, SH.Model.Troop[] troops, ICellProvider troopValues, string titleFormat, UnityEngine.Color titleColor, string noTroops, bool revivable, bool dead)
    {
        revivable = false;

        long numberOfTroops = 0;
        if (troops != null)
        {
            // Null troops leave the count at 0, which selects the "NoData" branch below. That
            // branch is also why troops is never indexed when it is null.
            numberOfTroops = SH.Model.Troop.CalculateUnitCount(troops);
        }

        UnityEngine.GameObject goCurrent = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/TroopEntry", parent);

        if (numberOfTroops > 0)
        {
            if (revivable)
            {
                UnityEngine.GameObject reviveButton = goCurrent.GetChild("Needs_Revival");
                reviveButton.SetActive(true);
                reviveButton.GetEventListener().onClick = _OnReviveClicked;
            }

            // Half the entry width minus 12. For example, a 750-wide UI gives (702 / 2) - 12 =
            // 339.
            int xCenter = (int)((StorageHelper.GetUiSize().x - 48.0f) / 2.0f - 12.0f);

            // Slots sit 180 apart, starting at (100, -154). On a 1334-wide UI, xCenter is 631, so
            // rows wrap once x passes 531: slots go at 100, 280 and 460, and then the next row
            // starts.
            int xPosition = 100;
            int yPosition = -154;
            for (int cnt1 = 0; cnt1 < troops.Length; cnt1++)
            {
                // Troop types with zero Amount get no slot and do not advance the position.
                if (troops[cnt1].Amount > 0)
                {
                    TroopSlot unitContainer = new TroopSlot(goCurrent, troopValues);
                    unitContainer.gam(false);
                    unitContainer.kfq().width = 160;
                    unitContainer.kfq().height = 160;
                    unitContainer.gal(troops[cnt1]);

                    unitContainer.UIObject.transform.localPosition = new UnityEngine.Vector3(xPosition, yPosition, 0);
                    unitContainer.gal(dead);

                    xPosition += 180;
                    // Wrapping is only checked while more entries follow, so the last slot never
                    // starts an empty extra row.
                    if ((cnt1 + 1) < troops.Length)
                    {
                        if (xPosition > (xCenter - 90 - 10))
                        {
                            xPosition = 100;
                            yPosition -= 180;
                        }
                        else if (revivable && (yPosition == -154) && (xPosition > (xCenter - 90 - 10 - 246)))
                        {
                            xPosition = 100;
                            yPosition -= 180;
                        }
                    }

                    _troopSlots.Add(unitContainer);
                }
            }

            UIWidget containerEntryWidget = goCurrent.GetComponent<UIWidget>();
            // Row height grows with the rows used. One row gives 114 + 154 = 268; two rows give
            // 448.
            containerEntryWidget.height = 114 - yPosition;
        }
        else
        {
            UILabel goLabel = goCurrent.GetChild<UILabel>("NoData");
            goLabel.text = noTroops;
            goLabel.gameObject.SetActive(true);
        }

        UILabel goTitle = goCurrent.GetChild<UILabel>("Title");
        goTitle.text = string.Format(titleFormat, numberOfTroops);
        goTitle.color = titleColor;

        return goCurrent;
    }

    /// <summary>
    /// Lists the name of every stat id for which acp.kel reports a positive value for betGems, 48
    /// apart starting at -96. If betGems is null or nothing matches, "Not_Available" is shown and
    /// the height is left unchanged.
    /// </summary>
    private UnityEngine.GameObject _AddStatInformation(UnityEngine.GameObject parent, int[] statIDs, int[] betGems)
    {
        UnityEngine.GameObject goComparation = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/StatsEntry", parent);

        if (betGems != null && _HasAnyStat(statIDs, betGems))
        {
            int anchorY = -96;
            for (int cnt1 = 0; cnt1 < statIDs.Length; cnt1++)
            {
                if (acp.kel(statIDs[cnt1], betGems) > 0)
                {
                    UnityEngine.GameObject codStat = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/StatDefinition", goComparation);
                    codStat.GetComponent<UILabel>().text = string.Format("- {0}", acp.kem(statIDs[cnt1]).Name);
                    codStat.transform.localPosition = new UnityEngine.Vector3(32, anchorY, 0);

                    anchorY -= 48;
                }
            }

            UIWidget containerWidget = goComparation.GetComponent<UIWidget>();
            // Height from the last row position. Two listed stats leave anchorY at -192, giving a
            // height of 200.
            containerWidget.height = 8 - anchorY;
        }
        else
        {
            goComparation.GetChild("Not_Available").SetActive(true);
        }

        return goComparation;
    }

    /// <summary>
    /// bets must be non-null, since its length is read directly; the only caller checks that it is
    /// non-empty. An entry counts as a winner when bit 2 of Level is set and as a loser otherwise.
    /// For example, levels 2, 3 and 1 give 2 winners and 1 loser.
    /// </summary>
    private UnityEngine.GameObject _AddBetInformation(UnityEngine.GameObject parent, LootRecord[] bets)
    {
        int totalWinners = 0;
        int totalLosers = 0;
        for (int cnt1 = 0; cnt1 < bets.Length; cnt1++)
        {
            if ((bets[cnt1].Level & 2) > 0)
            {
                totalWinners++;
            }
            else
            {
                totalLosers++;
            }
        }

        UnityEngine.GameObject goStats = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/StatsEntry", parent);

        goStats.GetChild<UILabel>("Title").color = DialogRoot.hpl();
        // The localize component is disabled so it cannot replace the formatted title set on the
        // next line with its key text.
        goStats.GetChild<UILocalize>("Title").enabled = false;
        goStats.GetChild<UILabel>("Title").text = TimeFormatter.FormatLocalized("gk_Current_Decider_Stats_Format", new object[] { totalWinners + totalLosers });

        int anchorY = -96;
        UnityEngine.GameObject codStat = ReferenceUtil.AddChildComponent("GUI/Dialog/NewLogEntry/StatDefinition", goStats);
        codStat.GetComponent<UILabel>().text = TimeFormatter.FormatLocalized("gk_Current_Decider_Stats_Choice_Format", new object[] { totalWinners, totalLosers });
        codStat.transform.localPosition = new UnityEngine.Vector3(32, anchorY, 0);
        anchorY -= 48;

        UIWidget containerWidget = goStats.GetComponent<UIWidget>();
        // A single stat line leaves anchorY at -144, so the row height is 152.
        containerWidget.height = 8 - anchorY;

        return goStats;
    }

    /// <summary>
    /// Stops at the first stat id with a positive value. An empty id list returns false.
    /// </summary>
    private bool _HasAnyStat(int[] statIDs, int[] betGems)
    {
        bool bResult = false;
        for (int idx = 0; (idx < statIDs.Length) && !bResult; idx++)
        {
            bResult = acp.kel(statIDs[idx], betGems) > 0;
        }

        return bResult;
    }

    /// <summary>
    /// Both widgets take the larger height. Because columns stack children by height, this keeps
    /// each left row level with its partner on the right.
    /// </summary>
    private void _MatchHeights(UnityEngine.GameObject go1, UnityEngine.GameObject go2)
    {
        UIWidget widget1 = go1.GetComponent<UIWidget>();
        UIWidget widget2 = go2.GetComponent<UIWidget>();

        widget2.height = widget1.height = System.Math.Max(widget1.height, widget2.height);
    }

    /// <summary>
    /// Rows are added in left/right pairs in a fixed order: locations, troops, optional lost
    /// troops, optional bets, then stats. Layout and title come last, once every height is known.
    /// </summary>
    private void _InitializeDialog(ItemDisplayInfo result, FortressInfo _parentResult)
    {
        _parent = _parentResult;
        _report = result;

        _entry = DialogObject.GetChild("Entry");
        _leftContainer = _entry.GetChild("Left_Container");
        _rightContainer = _entry.GetChild("Right_Container");
        _footer = _entry.GetChild("Footer_Label");

        // A non-empty footer text shows the footer and moves both columns' tops down to 310 below
        // the entry top.
        if (!string.IsNullOrEmpty(_report.ewr))
        {
            _footer.SetActive(true);
            _footer.GetChild<UILabel>("Label").text = _report.ewr;

            _leftContainer.GetComponent<UIWidget>().topAnchor.Set(1.0f, -310);
            _rightContainer.GetComponent<UIWidget>().topAnchor.Set(1.0f, -310);
        }

        // The same ewj and ewk arrays later decide which stat rows each column lists.
        ICellProvider attackerBetColors = new CellProvider(GameCatalog.Current, _report.ewj);
        ICellProvider defenderBetColors = new CellProvider(GameCatalog.Current, _report.ewk);

        _troopSlots = new List<TroopSlot>();
        // An empty ewg falls back to the cell id built from the current continent with coordinates
        // 0, 0. The attacker cell below uses the same fallback for ewp.
        SH.Model.MapCell defenderToUse = SH.Model.MapCell.Create(0, 1, !System.String.IsNullOrEmpty(_report.ewg) ? _report.ewg : SH.Model.MapCell.CreateMapCellID(Continent.Current.ffu, 0, 0));
        defenderToUse.Lord = _report.evv;

        SH.Model.MapCell attackerToUse = SH.Model.MapCell.Create(0, 1, !System.String.IsNullOrEmpty(_report.ewp) ? _report.ewp : SH.Model.MapCell.CreateMapCellID(Continent.Current.ffu, 0, 0));
        attackerToUse.Lord = _report.evv;

        // The left column shows the attacker cell with an arrow to the defender cell. The right
        // column shows evs alone.
        _MatchHeights(_AddCellLocationInformation(_leftContainer, attackerToUse, defenderToUse), _AddCellLocationInformation(_rightContainer, _report.evs, null));

        // The ewt result picks the layout. When true, the right column shows ewf and ewo combined,
        // while the left shows ewe with ewn as a separate lost row. When false, the left column
        // shows ewe and ewn combined, and ewo becomes the right column's lost row.
        if (_report.ewt(Player.Current))
        {
            List<SH.Model.Troop> total = new List<SH.Model.Troop>();
            if (_report.ewf != null)
            {
                // total starts from CopyTroops of ewf, then ewo is added into it. If both are
                // null, an empty list gives a "NoData" row.
                total = SH.Model.Troop.CopyTroops(_report.ewf);
            }

            if (_report.ewo != null)
            {
                SH.Model.Troop.AddTroops(total, _report.ewo);
            }

            _MatchHeights(_AddTroopInformation(_leftContainer, _report.ewe, attackerBetColors, _report.IsRevivable && (_parent != null)), _AddTroopInformation(_rightContainer, total.ToArray(), defenderBetColors, false));

            // The lost row appears only when it holds units, paired with a destroyed-troops
            // sentence on the other side.
            if (SH.Model.Troop.CalculateUnitCount(_report.ewn) > 0)
            {
                _MatchHeights(_AddTroopInformation(_leftContainer, _report.ewn, attackerBetColors), _AddDestroyedTroopsSentence(_rightContainer));
            }
        }
        else
        {
            List<SH.Model.Troop> total = new List<SH.Model.Troop>();
            if (_report.ewe != null)
            {
                total = SH.Model.Troop.CopyTroops(_report.ewe);
            }

            if (_report.ewn != null)
            {
                SH.Model.Troop.AddTroops(total, _report.ewn);
            }

            _MatchHeights(_AddTroopInformation(_leftContainer, total.ToArray(), attackerBetColors, false), _AddTroopInformation(_rightContainer, _report.ewf, defenderBetColors, _report.IsRevivable && (_parent != null)));

            if (SH.Model.Troop.CalculateUnitCount(_report.ewo) > 0)
            {
                _MatchHeights(_AddDestroyedTroopsSentence(_leftContainer), _AddTroopInformation(_rightContainer, _report.ewo, defenderBetColors));
            }
        }

        // Bet statistics appear only for a non-empty ewl, with a destroyed-troops sentence as the
        // left-side partner.
        if ((_report.ewl != null) && (_report.ewl.Length > 0))
        {
            _MatchHeights(_AddDestroyedTroopsSentence(_leftContainer), _AddBetInformation(_rightContainer, _report.ewl));
        }

        _MatchHeights(_AddStatInformation(_leftContainer, BattleReportDialog.AttackerStatIds, _report.ewj), _AddStatInformation(_rightContainer, BattleReportDialog.DefenderStatIds, _report.ewk));

        _UpdateLayout();

        _UpdateResultInfoTitle();
    }

    /// <summary>
    /// Title and color come from the report. Resources are shown as stored when ewt is true.
    /// Otherwise the first three are negated, gold comes from ewb and the wage bonus is 0. For
    /// example, evy 500 is shown as -500 in the negative format.
    /// </summary>
    private void _UpdateResultInfoTitle()
    {
        _host.Title = _report.CurrentUserResultString;
        _host.TitleColor = _report.CurrentUserResultColor;

        if (_report.ewt(Player.Current))
        {
            _UpdateResources(_report.evy, _report.evz, _report.ewa, _report.evu, _report.ewq);
        }
        else
        {
            _UpdateResources((_report.evy * -1), (_report.evz * -1), (_report.ewa * -1), _report.ewb, 0);
        }
    }

    protected override void _DestroyDialog()
    {
        // Troop slots are destroyed and the list cleared before the base teardown.
        if (_troopSlots != null)
        {
            for (int idx = 0; idx < _troopSlots.Count; idx++)
            {
                ReferenceUtil.DestroySafely(_troopSlots[idx]);
            }
            _troopSlots.Clear();
        }

        base._DestroyDialog();
    }

    /// <summary>
    /// Always opens a new red full-screen host rather than reusing an existing one.
    /// </summary>
    public static BattleReportDialog Show(ItemDisplayInfo result, FortressInfo _parentResult)
    {
        GameHost.GUI.Dialog.FullScreenDialog fullScreenDialog = GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
        return ShowHosted(fullScreenDialog, result, _parentResult);
    }

    /// <summary>
    /// With a null host, the first open FullScreenDialog is reused, and a new red one is opened
    /// only if none exists. The dialog is created from the "GUI/Dialog/NewLogEntry" prefab and
    /// hosted right away.
    /// </summary>
    public static BattleReportDialog ShowHosted(Mineria.GUI.IHostingDialog host, ItemDisplayInfo result, FortressInfo _parentResult)
    {
        if (host == null)
        {
            host = Mineria.GUI.UIDialog.GetFirstDialogOfType(typeof(GameHost.GUI.Dialog.FullScreenDialog)) as Mineria.GUI.IHostingDialog;
            if (host == null)
            {
                host = GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
            }
        }

        BattleReportDialog dialog = Mineria.GUI.UIDialog.CreateDialog<BattleReportDialog>(host, "GUI/Dialog/NewLogEntry", result, _parentResult);
        host.HostDialog(dialog);
        return dialog;
    }
}

/// <summary>
/// Blocking, top-level prompt with a single "Close" button. Choosing the option and closing the
/// dialog both quit the application.
/// </summary>
public sealed class ExitPrompt
{
    public ExitPrompt() { }

    public static void ShowExitPrompt(String titleKey, String textKey)
    {
        ConfirmDialog prompt = ConfirmDialog.fzp(DialogRoot.kiu(), titleKey, textKey, StyledButton.CreateOptions(new String[] { Localization.Get("Close") }, StyledButton.ButtonStyle.No), Mineria.GUI.UIDialog.BackgroundMode.BlockedAndTopLevel);
        prompt.fzp(delegate (ConfirmDialog d, String l)
        {
            UnityEngine.Application.Quit();
        });

        prompt.OnDialogClosed += delegate (Mineria.GUI.UIDialog d)
        {
            UnityEngine.Application.Quit();
        };
    }
}

/// <summary>
/// Request payload whose fields travel under the single-letter names given by SerializedName.
/// </summary>
public sealed class BattleRequest : BaseRequest
{
    [SerializedName("A")]
    public String Name;

    [SerializedName("B")]
    public MapCell Location;

    [SerializedName("C")]
    public int Kind;

    [SerializedName("D")]
    public DateTime Timestamp;

    [SerializedName("E")]
    public long CrystalCost;//Crystal

    [SerializedName("F")]
    public long MithrilCost;//Mithril

    [SerializedName("G")]
    public long GoldCost;//Gold

    [SerializedName("H")]
    public ItemPackageData Owner;

    [SerializedName("I")]
    public Troop[] AttackerTroops;

    [SerializedName("J")]
    public Troop[] DefenderTroops;

    [SerializedName("K")]
    public LootRecord[] Rewards;

    [SerializedName("L")]
    public int Attempts;

    [SerializedName("M")]
    public int Retries;

    [SerializedName("N")]
    public int[] SkillIds;

    [SerializedName("O")]
    public int[] ItemIds;

    [SerializedName("P")]
    public long Gold;

    [SerializedName("Q")]
    public Troop[] ReinforcementTroops;

    [SerializedName("R")]
    public int Wave;

    [SerializedName("S")]
    public int Round;

    [SerializedName("T")]
    public int Duration;

    public BattleRequest() { }

    /// <summary>
    /// Resets the three cost fields, then adds the Crystal, Mithril and Gold of every reward's
    /// Loot. Null Rewards leaves all three at 0, and rewards with null Loot are skipped. For
    /// example, rewards with 100 and 250 gold give a GoldCost of 350.
    /// </summary>
    public void SumResourceCosts()
    {
        CrystalCost = MithrilCost = GoldCost = 0;
        if (Rewards != null)
        {
            for (int idx = 0; idx < Rewards.Length; idx++)
            {
                if (Rewards[idx].Loot != null)
                {
                    CrystalCost += Rewards[idx].Loot.Crystal;
                    MithrilCost += Rewards[idx].Loot.Mithril;
                    GoldCost += Rewards[idx].Loot.Gold;
                }
            }
        }
    }
}

/// <summary>
/// Each method returns the matching gj comparison result unchanged.
/// </summary>
public sealed class StringComparers
{
    public StringComparers() { }

    public static int CompareOrdinal(String x, String y)
    {
        return gj.caf(x, y);
    }

    public static int CompareCaseInsensitive(String x, String y)
    {
        return gj.cag(x, y);
    }

    public static int CompareInvariant(String x, String y)
    {
        return gj.cah(x, y);
    }

    public static int CompareCurrentCulture(String x, String y)
    {
        return gj.cai(x, y);
    }

    public static int CompareTrimmed(String x, String y)
    {
        return gj.caj(x, y);
    }
}

/// <summary>
/// Range overlay on the map. Every SetShown or SetTarget call rebuilds the tile grid from scratch.
/// </summary>
public sealed class RangeIndicator : DisposableObject
{
    private AttackRange _attackRange;

    private bool _shown;

    private MapCell _target;

    public RangeIndicator(Transform parent)
        : base()
    {
        _attackRange = ReferenceUtil.LoadPrefab("GUI/Misc/AttackRange").GetComponent<AttackRange>();
        _attackRange.transform.parent = parent;

        // Starts hidden, which also deactivates the prefab because no target is set.
        SetShown(false);
    }

    public GameObject GetRootObject()
    {
        return _attackRange.gameObject;
    }

    public bool IsShown()
    {
        return _shown;
    }

    public void SetShown(bool a)
    {
        _shown = a;

        _UpdateTiles();
    }

    public MapCell GetTarget()
    {
        return _target;
    }

    public void SetTarget(MapCell a)
    {
        _target = a;

        _UpdateTiles();
    }

    /// <summary>
    /// Destroys only the tile map; the prefab object is left in place.
    /// </summary>
    protected override void _DisposeInternal()
    {
        ReferenceUtil.DestroyAndClear(ref _attackRange.Tiles);
    }

    private void _UpdateTiles()
    {
        // The previous tiles are always destroyed first, so hiding or retargeting never leaves
        // stale tiles behind.
        ReferenceUtil.DestroyAndClear(ref _attackRange.Tiles);

        if (_shown && (_target != null))
        {
            _attackRange.gameObject.SetActive(true);

            // Half of the acp.fvr value for id 37 and the player's bonus, using integer division.
            // For example, 5 gives 2.
            int gridSize = acp.fvr(37, Player.Current.Bonus) / 2;

            // Centers the overlay on the target footprint. It adds half the footprint size (bjz
            // tiles) in x and z to the tile's world position and lifts it 0.01 in y.
            _attackRange.transform.localPosition = CoordinateConverter.TileToWorld(_target.MapLocation) + (new Vector3(_target.Info.bjz * 0.5f * CoordinateConverter.TileSize, 0.01f, _target.Info.bjz * 0.5f * CoordinateConverter.TileSize));
            // The map is square, bjz + 2 * gridSize tiles on each side. For example, bjz 2 with
            // gridSize 2 gives 6 x 6.
            _attackRange.Tiles = new Mineria.GUI.TileMap(_attackRange.transform, _attackRange.Grid, 3, 4, _target.Info.bjz + (gridSize * 2), _target.Info.bjz + (gridSize * 2), CoordinateConverter.TileSize, CoordinateConverter.TileSize);

            // Offsets run from -gridSize to bjz + gridSize - 1 around the target's X and Y. Adding
            // gridSize turns them into array indices starting at 0.
            for (int cnt1 = (0 - gridSize); cnt1 < (_target.Info.bjz + gridSize); cnt1++)
            {
                for (int cnt2 = (0 - gridSize); cnt2 < (_target.Info.bjz + gridSize); cnt2++)
                {
                    Vector2 location = new Vector2(_target.X + cnt1, _target.Y + cnt2);

                    // Cells covered by the target itself are skipped, and their tiles stay null.
                    if (!_target.Contains(location))
                    {
                        bool bWater = MapViewCache.Instance.IsLocationFree(_target.Continent, location);

                        if (_attackRange.Tiles.Tiles[cnt1 + gridSize, cnt2 + gridSize] == null)
                        {
                            _attackRange.Tiles.Tiles[cnt1 + gridSize, cnt2 + gridSize] = new Mineria.GUI.Tile();
                        }

                        // A free location gets tile id 0; any other location gets tile id 3.
                        if (bWater)
                        {
                            _attackRange.Tiles.Tiles[cnt1 + gridSize, cnt2 + gridSize].TileID = 0;
                        }
                        else
                        {
                            _attackRange.Tiles.Tiles[cnt1 + gridSize, cnt2 + gridSize].TileID = 3;
                        }
                    }
                }
            }

            _attackRange.Tiles.UpdateTileMap();
            // The generated tile object is placed at the overlay's origin.
            _attackRange.Tiles.TileObject.transform.localPosition = Vector3.zero;
        }
        else
        {
            _attackRange.gameObject.SetActive(false);
        }
    }
}

/// <summary>
/// Scrollable summary of four sections: order resources, order reinforcements, attacker resources
/// and attacker reinforcements. They are laid out at once and laid out again when the summary reply
/// succeeds.
/// </summary>
public sealed class ArmySummaryPanel : Mineria.Data.DisposableObject
{
    private int _width;

    private GameObject _root;

    private gm _orderResources;

    private gm _orderReinforcements;

    private yu _attackerResources;

    private yu _attackerReinforcements;

    /// <summary>
    /// Called from SetSelection, chosen by the runtime type of the selected object.
    /// </summary>
    private Callback<MemberListItem> _attackInfoHandler;

    private Callback<qk> _reinforceInfoHandler;

    public ArmySummaryPanel(GameObject parent, int width, Callback<MemberListItem> attackInfoHandler, Callback<qk> reinforceInfoHandler)
        : base()
    {
        _root = parent;
        _width = width;
        _attackInfoHandler = attackInfoHandler;
        _reinforceInfoHandler = reinforceInfoHandler;

        UIWidget widgetResourcesTitle = parent.GetChild<UIWidget>("MaxResourcesTitle");
        widgetResourcesTitle.width = width;
        // Each section gets a width-matched widget and a title built from a shared format with two
        // localized parts.
        _orderResources = new gm(widgetResourcesTitle, TimeFormatter.FormatLocalized(StringTable.Get2(1990721452), new object[] { Localization.Get("Current_Order"), Localization.Get("Main_Resources") }), "Content", this);

        widgetResourcesTitle = parent.GetChild<UIWidget>("MaxReinforcementTitle");
        widgetResourcesTitle.width = width;
        _orderReinforcements = new gm(widgetResourcesTitle, TimeFormatter.FormatLocalized(StringTable.Get2(1990721452), new object[] { Localization.Get("Current_Order"), Localization.Get("Main_Reinforcements") }), "ContentReinforcement", this);

        widgetResourcesTitle = parent.GetChild<UIWidget>("MaxResourcesLabel");
        widgetResourcesTitle.width = width;
        _attackerResources = new yu(widgetResourcesTitle, TimeFormatter.FormatLocalized(StringTable.Get2(1990721452), new object[] { Localization.Get("Current_Attacker"), Localization.Get("Main_Resources") }), "Content", this);

        widgetResourcesTitle = parent.GetChild<UIWidget>("MaxReinforcementLabel");
        widgetResourcesTitle.width = width;
        _attackerReinforcements = new yu(widgetResourcesTitle, TimeFormatter.FormatLocalized(StringTable.Get2(1990721452), new object[] { Localization.Get("Current_Attacker"), Localization.Get("Main_Reinforcements") }), "ContentReinforcement", this);

        // The request is sent during construction, and its reply is handled on the main thread.
        // _UpdatePositions therefore runs first with the sections as just created.
        acs tempRequest = new acs();
        tempRequest.Send(new Mineria.Network.BaseRequest()).SetMainThreadHandler(_OnSummaryReceived);

        _UpdatePositions();
    }

    public GameObject GetRoot()
    {
        return _root;
    }

    /// <summary>
    /// Stacks the active sections from y -156, each taking its height plus 120. For example, active
    /// heights 200 and 100 place them at -156 and -476, leaving posY at -696. The percentage label
    /// then goes at -636 with x = width / -2 + 40 and a width of width - 70.
    /// </summary>
    private void _UpdatePositions()
    {
        int posY = -156;
        if (_orderResources.cat().gameObject.activeSelf)
        {
            _orderResources.cat().transform.localPosition = new Vector3(0.0f, posY, 0.0f);
            posY -= (_orderResources.cat().height + 120);
        }

        if (_orderReinforcements.cat().gameObject.activeSelf)
        {
            _orderReinforcements.cat().transform.localPosition = new Vector3(0.0f, posY, 0.0f);
            posY -= (_orderReinforcements.cat().height + 120);
        }

        if (_attackerResources.fey().gameObject.activeSelf)
        {
            _attackerResources.fey().transform.localPosition = new Vector3(0.0f, posY, 0.0f);
            posY -= (_attackerResources.fey().height + 120);
        }

        if (_attackerReinforcements.fey().gameObject.activeSelf)
        {
            _attackerReinforcements.fey().transform.localPosition = new Vector3(0.0f, posY, 0.0f);
            posY -= (_attackerReinforcements.fey().height + 120);
        }

        UILabel labelSlowAttackPercentage = _root.GetChild<UILabel>("SlowAttackPercentage");
        labelSlowAttackPercentage.width = _width - 70;
        labelSlowAttackPercentage.transform.localPosition = new Vector3((_width / -2) + 40, posY + 60, 0);
        // Anchors are reset before the scroll view is reset and clamped to its new content bounds.
        UiRefresh.ResetAnchorsRecursive(GetRoot());
        _UpdateScrollContainer();
    }

    /// <summary>
    /// The selection is passed to all four sections. Then only the handler matching its runtime
    /// type is called, and an object of any other type calls neither.
    /// </summary>
    public void SetSelection(object word)
    {
        _attackerReinforcements.fey(word);
        _attackerResources.fey(word);

        _orderReinforcements.cat(word);
        _orderResources.cat(word);

        if (word is qk)
        {
            _reinforceInfoHandler(word as qk);
        }
        else if (word is MemberListItem)
        {
            _attackInfoHandler(word as MemberListItem);
        }
    }

    private void _UpdateScrollContainer()
    {
        UIScrollView scrollView = _root.GetComponent<UIScrollView>();
        scrollView.ResetPosition();
        scrollView.RestrictWithinBounds(true);
    }

    protected override void _DisposeInternal()
    {
        ReferenceUtil.DestroyAndClear(ref _orderReinforcements);
        ReferenceUtil.DestroyAndClear(ref _orderResources);
        ReferenceUtil.DestroyAndClear(ref _attackerReinforcements);
        ReferenceUtil.DestroyAndClear(ref _attackerResources);
    }

    /// <summary>
    /// On failure the sections keep their current content and are not repositioned.
    /// </summary>
    private void _OnSummaryReceived(aci petition, Message result)
    {
        if (Mineria.Network.BaseResponse.SUCCESS(petition))
        {
            this._orderResources.cat(petition.fuu);
            this._orderReinforcements.cat(petition.fuv);
            this._attackerResources.fey(petition.fus);
            this._attackerReinforcements.fey(petition.fut);

            _UpdatePositions();
        }
    }
}

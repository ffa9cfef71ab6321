/*
 * Shows a city's technology tree as a grid of research slots inside a hosted dialog. A pop-up
 * describes the selected technology and offers upgrade, guild help, speed-up and finish actions.
 * _InitializeDialog builds the grid from a jagged array of codes, lays it out, picks a first
 * selection and subscribes to the city's research changes; _DestroyDialog undoes all of this.
 * Selecting a slot moves the pointer, moves the PropertyChanged subscription to that slot's
 * research and rebuilds the pop-up through _UpdateInformation. Button handlers check the selection
 * and state locally, then pass the work to the city's parent, the main city, or a confirmation or
 * speed-up dialog.
 */
using OG = Mineria.GUI;

using GameHost.GUI.Dialog;

using UnityEngine;

using System;
using System.ComponentModel;

public sealed partial class TechnologyDialog : OG.UIDialog, IDisposable, OG.IHostedDialog, OG.IHostedDialogBackAction
{
    /// <summary>
    /// The building whose Parent receives research requests and change handlers. It is set once in
    /// _InitializeDialog.
    /// </summary>
    private Building _city;
    /// <summary>
    /// Grid codes, one array per row. A value of 0 or more indexes Player.Current.Technologies, -5
    /// leaves the cell empty, and any other negative value becomes a slot carrying that code.
    /// </summary>
    private int[][] _techs;
    /// <summary>
    /// Parallel to _techs. A cell is null where its code is -5, and a row is null where the _techs
    /// row is null.
    /// </summary>
    private ResearchSlot[][] _techItems;

    // Details
    private RequirementIconPanel _nextOrEmptyInfo;
    /// <summary>
    /// Requirements of the next level. The panel is shown while researching, or while idle when a
    /// next level exists.
    /// </summary>
    private TechLevelPanel _requirementInfo;
    private TechBonusPanel _bonusInfo;
    private TechTroopPanel _troopLevelInfo;

    // Pop-up object
    private UISprite _popupPointer;
    /// <summary>
    /// Root of the pop-up. It is hidden when the selection has no research, and _UpdateInformation
    /// recomputes its height on every refresh.
    /// </summary>
    private UIWidget _popupWidget;
    /// <summary>
    /// _UpdateInformation keeps only one of _infoElement (idle selection) and _actionElement
    /// (selection researching) active.
    /// </summary>
    private UIWidget _infoElement;
    private UIWidget _actionElement;

    /// <summary>
    /// Change this only through SelectTech, so the PropertyChanged subscription always follows the
    /// selected research.
    /// </summary>
    private ResearchSlot _selectedItem;
    public ResearchSlot SelectedTech()
    {
        return (_selectedItem);
    }
    /// <summary>
    /// Selecting the same slot again does nothing. Otherwise the PropertyChanged handler moves from
    /// the old research to the new one, the pointer is placed on the new slot and the pop-up is
    /// refreshed. Passing null clears the selection and hides the pop-up.
    /// </summary>
    public void SelectTech(ResearchSlot value)
    {
        if (_selectedItem != value)
        {
            if ((_selectedItem != null) && (_selectedItem.GetResearch() != null))
            {
                _selectedItem.GetResearch().PropertyChanged -= _PropertyChanged;
            }

            // Captured before the swap. If a slot was already selected, the pointer tweens to the
            // new one over 0.15 seconds; for the first selection it jumps straight there.
            bool alreadySelected = _selectedItem != null;
            _selectedItem = value;

            if ((_selectedItem != null) && (_selectedItem.GetResearch() != null))
            {
                _selectedItem.GetResearch().PropertyChanged += _PropertyChanged;
            }

            if (_selectedItem != null)
            {
                if (alreadySelected)
                {
                    TweenPosition.Begin(_popupPointer.gameObject, 0.15f, _selectedItem.UIObject.transform.localPosition);
                }
                else
                {
                    _popupPointer.gameObject.transform.localPosition = _selectedItem.UIObject.transform.localPosition;
                }
            }

            _UpdateInformation();
        }
    }
    /// <summary>
    /// Returns the selected research's Index, or -1 when nothing is selected or the slot has no
    /// research.
    /// </summary>
    public int SelectedTechId()
    {
        int index = -1;
        if ((_selectedItem != null) && (_selectedItem.GetResearch() != null))
        {
            index = _selectedItem.GetResearch().Index;
        }

        return (index);
    }
    /// <summary>
    /// Scans every slot for research with this Index, selects it and scrolls so the slot sits at
    /// the panel's vertical centre. Nothing happens if the grid is not built or no slot matches.
    /// </summary>
    public void SelectTechById(int value)
    {
        // Select the technology item with the given technology index.
        if (_techItems != null)
        {
            for (int i = 0; i < _techItems.Length; ++i)
            {
                if (_techItems[i] != null)
                {
                    for (int j = 0; j < _techItems[i].Length; ++j)
                    {
                        if ((_techItems[i][j] != null) &&
                            (_techItems[i][j].GetResearch() != null) &&
                            (_techItems[i][j].GetResearch().Index == value))
                        {
                            SelectTech(_techItems[i][j]);

                            // Center the scroll view to the selected item.
                            UIScrollView scrollView = DialogObject.GetChild<UIScrollView>("Background/Scroll View");
                            // Corners 0 and 2 are opposite corners, so their midpoint is the panel
                            // centre. Both that centre and the slot are converted into the panel's
                            // local space before subtracting.
                            Vector3[] scrollCorners = scrollView.panel.worldCorners;
                            Vector3 center = (scrollCorners[2] + scrollCorners[0]) * 0.5f;
                            Vector3 offset = scrollView.panel.transform.InverseTransformPoint(SelectedTech().UIObject.transform.position);
                            Vector3 target = scrollView.panel.transform.InverseTransformPoint(center);
                            // Only the vertical offset is used, and it is negated before
                            // MoveRelative. For example, a slot 300 units below the centre gives
                            // drag.y = -300, which becomes +300.
                            Vector3 drag = (offset - target);
                            drag.x = 0;
                            drag.z = 0;
                            drag.y = drag.y * -1;

                            scrollView.MoveRelative(drag);
                            // Unity's SendMessage calls RecacheCaches on each component of the
                            // slot's object that defines it.
                            SelectedTech().UIObject.SendMessage("RecacheCaches");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts the back action for every host, with no extra handling.
    /// </summary>
    public bool OnBack(OG.IHostingDialog host)
    {
        return true;
    }

    /// <summary>
    /// If another dialog follows, this one is only hidden so GoBack can show it again with its
    /// state intact. If nothing follows, it is disposed.
    /// </summary>
    public void OnRemoved(OG.IHostingDialog host, OG.IHostedDialog next)
    {
        if (next != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            Dispose();
        }
    }

    public OG.UIDialog Dialog { get { return this; } }
    public OG.IHostedDialogBackAction BackAction { get { return this; } }
    /// <summary>
    /// Reactivates the hidden dialog and sets the host title again, the same title
    /// _InitializeDialog uses.
    /// </summary>
    public OG.IHostedDialog GoBack(OG.IHostingDialog host, OG.IHostedDialog sender)
    {
        DialogObject.SetActive(true);
        _host.Title = Localization.Get("ui_text_city_survival_technologies_panel_title");

        return (this);
    }

    public Type DialogType { get { return (GetType()); } }
    /// <summary>
    /// Must run before any selection or refresh, because it fills _techItems and the pop-up fields
    /// the other methods read. In order, it wires the pop-up panels and buttons, builds slots row
    /// by row, computes row and column centres, places the slots, picks a default selection, sizes
    /// the list and subscribes to research changes.
    /// </summary>
    protected void _InitializeDialog(int[][] technologies, Building city)
    {
        _host.Title = Localization.Get("ui_text_city_survival_technologies_panel_title");

        _city = city;
        _techs = technologies;
        _techItems = new ResearchSlot[_techs.Length][];

        _popupPointer = DialogObject.GetChild<UISprite>("Background/Menu Background/Menu Background");
        _popupWidget = DialogObject.GetChild<UIWidget>("Info Panel/Scroll Background/Scroll View/Draggable Panel/UpgradePanel");
        // Starts the pop-up at half the host view's height, the same y the list template gets at
        // the end.
        _popupWidget.transform.localPosition = new Vector3(0, _host.ViewRect.height / 2, 0);
        _infoElement = _popupWidget.GetChild<UIWidget>("Information");
        _actionElement = _popupWidget.GetChild<UIWidget>("Action");

        // Information panels.
        _nextOrEmptyInfo = new RequirementIconPanel(_popupWidget.GetChild<UIWidget>("NextLevelInfo"));
        _requirementInfo = new TechLevelPanel(_popupWidget.GetChild<UIWidget>("RequirementInfo"));
        _bonusInfo = new TechBonusPanel(_popupWidget.GetChild<UIWidget>("BonusInfo"));
        _troopLevelInfo = new TechTroopPanel(_popupWidget.GetChild<UIWidget>("TroopLevelInfo"));

        // The Upgrade Text area starts research with no prompt through _OnInstantUpgradeClicked.
        // The Upgrade Button goes through a cost confirmation in OnUpgradeClicked.
        _infoElement.GetEventListener("Upgrade Text").onClick = _OnInstantUpgradeClicked;
        _infoElement.GetEventListener("Upgrade Button").onClick = OnUpgradeClicked;

        // The action element is shown only while researching. Instant opens the speed-up dialog,
        // Guild Help requests help, and Acceleration asks for confirmation first.
        _actionElement.GetEventListener("Instant Button").onClick = _OnInstantClicked;
        _actionElement.GetEventListener("Guild Help Button").onClick = OnGuildHelpClicked;
        _actionElement.GetEventListener("Acceleration Button").onClick = OnAccelerateClicked;

        // Build the items.
        UIWidget detailItemTemplate = DialogObject.GetChild<UIWidget>("Background/Scroll View/Draggable Panel/List Panel/Template_Item");
        // maxRow ends as the longest row length and sets the column count. height grows more
        // negative as rows stack downward.
        int maxRow = 0;
        int height = 0;
        int horizontalItemSize;

        int[] rowHeight = new int[_techs.Length];
        for (int i = 0; i < _techs.Length; ++i)
        {
            if (_techs[i] != null)
            {
                // A row is 80 units tall unless it holds at least one technology; then it is 260.
                horizontalItemSize = 80;

                // Create the tech items.
                _techItems[i] = new ResearchSlot[_techs[i].Length];
                for (int j = 0; j < _techs[i].Length; ++j)
                {
                    if (_techs[i][j] >= 0)
                    {
                        TechButtonHandler itemHolder = new TechButtonHandler();
                        itemHolder.Owner = this;
                        // Technology slots get slot code 0, which _InitializeResearchDisplay uses
                        // to find them later.
                        itemHolder.Button = new ResearchSlot(detailItemTemplate.gameObject, 0);
                        itemHolder.Button.SetResearch(Player.Current.Technologies[_techs[i][j]]);

                        // A separate TechButtonHandler per slot carries the slot and this dialog
                        // into the click callbacks.
                        itemHolder.Button.UIObject.GetEventListener().onClick = itemHolder._ItemClicked;

                        if (itemHolder.Button.GetResearch() != null)
                        {
                            // Troop-level techs, and the research with Index 31, get their
                            // highlight turned on with a second click target and its own handler.
                            if (itemHolder.Button.GetResearch().Info.IsTroopLevelTech)
                            {
                                GameObject highlight = itemHolder.Button.UIObject.GetChild("Item_Selected_Highlight");
                                highlight.SetActive(true);
                                highlight.GetEventListener().onClick = itemHolder._TroopItemClicked;
                            }
                            else if (itemHolder.Button.GetResearch().Index == 31)
                            {
                                GameObject highlight = itemHolder.Button.UIObject.GetChild("Item_Selected_Highlight");
                                highlight.SetActive(true);
                                highlight.GetEventListener().onClick = itemHolder._FlameItemClicked;
                            }
                        }

                        _techItems[i][j] = itemHolder.Button;

                        horizontalItemSize = 260;
                    }
                    else if (_techs[i][j] != -5)
                    {
                        _techItems[i][j] = new ResearchSlot(detailItemTemplate.gameObject, _techs[i][j]);
                    }
                }

                maxRow = Math.Max(maxRow, _techs[i].Length);
                // Stores each row's centre y. For example, a tech row (260) then a row without
                // techs (80) gives centres -130 and -300, and height ends at -340. Null rows keep
                // 0 and add no height.
                rowHeight[i] = height - (horizontalItemSize / 2);
                height -= horizontalItemSize;
            }
        }

        // Position the items.
        int width = 0;
        // Columns mirror rows: a column is 260 wide if any row has a technology in it, otherwise
        // 80. colWidth holds each column's centre x.
        int[] colWidth = new int[maxRow];
        for (int j = 0; j < colWidth.Length; ++j)
        {
            int verticalItemSize = 80;
            for (int i = 0; i < _techs.Length; ++i)
            {
                if ((_techs[i] != null) &&
                    (j < _techs[i].Length) &&
                    (_techs[i][j] >= 0))
                {
                    verticalItemSize = 260;
                }
            }

            colWidth[j] = width + (verticalItemSize / 2);
            width += verticalItemSize;
        }

        for (int i = 0; i < _techItems.Length; ++i)
        {
            if (_techItems[i] != null)
            {
                for (int j = 0; j < _techItems[i].Length; ++j)
                {
                    if (_techItems[i][j] != null)
                    {
                        // Each slot goes at its column centre x and row centre y. Codes -1 and -2,
                        // the slots _UpdateItemCaches treats as above and below a technology, are
                        // lowered 24 units more.
                        _techItems[i][j].UIObject.transform.localPosition = new Vector3(colWidth[j], rowHeight[i], 0);

                        int techIndex = _techItems[i][j].GetSlotIndex();
                        if ((techIndex == -2) || (techIndex == -1))
                        {
                            _techItems[i][j].UIObject.transform.localPosition += Vector3.up * -24;
                        }
                    }
                }
            }
        }

        // Select the best upgradable item.
        ResearchSlot selectedItem = null;
        // Rows are scanned last to first. The first unlocked slot found (highest row index) is a
        // fallback. Any researching slot overrides it, so among researching slots the one in the
        // lowest row index wins. If neither kind exists, the selection stays null and the pop-up
        // is hidden.
        for (int i = _techItems.Length - 1; i >= 0; --i)
        {
            if (_techItems[i] != null)
            {
                for (int j = 0; j < _techItems[i].Length; ++j)
                {
                    if ((_techItems[i][j] != null) && (_techItems[i][j].GetResearch() != null))
                    {
                        if (_techItems[i][j].GetResearch().IsResearching)
                        {
                            selectedItem = _techItems[i][j];
                        }
                        else if (!_techItems[i][j].GetResearch().IsNextLevelLocked &&
                                 (selectedItem == null))
                        {
                            selectedItem = _techItems[i][j];
                        }
                    }
                }
            }
        }
        SelectTech(selectedItem);

        // Resize and reposition the scroll view.
        detailItemTemplate.width = Math.Abs(width);
        detailItemTemplate.height = Math.Abs(height) + 40;

        detailItemTemplate.transform.localPosition = new Vector3(detailItemTemplate.width / -2, _host.ViewRect.height / 2, 0);

        // Paired with the removal in _DestroyDialog. The first slot refresh runs right after
        // subscribing.
        _city.Parent.AddResearchChangedHandler(new PlayerCity.ResearchChangedHandler(_OnResearchUpdate));
        _InitializeResearchDisplay();
    }

    /// <summary>
    /// Only notifications with level 0 refresh the slots; other levels are ignored here.
    /// </summary>
    private void _OnResearchUpdate(Technology source, int index, int level)
    {
        if (level == 0)
        {
            _InitializeResearchDisplay();
        }
    }

    /// <summary>
    /// Refreshes every technology slot (code 0), then copies its grayed state to the neighbouring
    /// slots. Those neighbours are updated only through this step.
    /// </summary>
    private void _InitializeResearchDisplay()
    {
        for (int i = 0; i < _techItems.Length; ++i)
        {
            if (_techItems[i] != null)
            {
                for (int j = 0; j < _techItems[i].Length; ++j)
                {
                    if ((_techItems[i][j] != null) && (_techItems[i][j].GetSlotIndex() == 0))
                    {
                        _techItems[i][j].RefreshView();

                        _UpdateItemCaches(i, j);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks outward in four directions, copying the slot's grayed state while consecutive cells
    /// carry the matching code: -1 above, -2 below, -3 left and -4 right. A null or any other code
    /// stops that direction. For example, cells reading tech, -1, -1 upward from the slot gray both
    /// -1 cells and stop at the tech.
    /// </summary>
    private void _UpdateItemCaches(int row, int col)
    {
        // Pass the item's grayed state on to the connectors beside it.
        int i = row - 1;
        for (; i >= 0; --i)
        {
            if ((_techItems[i][col] != null) && (_techItems[i][col].GetSlotIndex() == -1))
            {
                _techItems[i][col].SetGrayed(_techItems[row][col].IsGrayed());
            }
            else
            {
                break;
            }
        }

        i = row + 1;
        for (; i < _techItems.Length; ++i)
        {
            if ((_techItems[i][col] != null) && (_techItems[i][col].GetSlotIndex() == -2))
            {
                _techItems[i][col].SetGrayed(_techItems[row][col].IsGrayed());
            }
            else
            {
                break;
            }
        }

        i = col - 1;
        for (; i >= 0; --i)
        {
            if ((_techItems[row][i] != null) && (_techItems[row][i].GetSlotIndex() == -3))
            {
                _techItems[row][i].SetGrayed(_techItems[row][col].IsGrayed());
            }
            else
            {
                break;
            }
        }

        i = col + 1;
        for (; i < _techItems[row].Length; ++i)
        {
            if ((_techItems[row][i] != null) && (_techItems[row][i].GetSlotIndex() == -4))
            {
                _techItems[row][i].SetGrayed(_techItems[row][col].IsGrayed());
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// SelectTech(null) runs first so the PropertyChanged subscription is released before the slots
    /// are destroyed. Then the panels and slots are destroyed and cleared, and the research handler
    /// is removed before the base teardown.
    /// </summary>
    protected override void _DestroyDialog()
    {
        SelectTech(null);

        ReferenceUtil.DestroyAndClear(ref _nextOrEmptyInfo);
        ReferenceUtil.DestroyAndClear(ref _requirementInfo);
        ReferenceUtil.DestroyAndClear(ref _bonusInfo);
        ReferenceUtil.DestroyAndClear(ref _troopLevelInfo);

        if (_techItems != null)
        {
            for (int i = 0; i < _techItems.Length; ++i)
            {
                if (_techItems[i] != null)
                {
                    for (int j = 0; j < _techItems[i].Length; ++j)
                    {
                        ReferenceUtil.DestroyAndClear(ref _techItems[i][j]);
                    }
                }
            }
        }
        _city.Parent.RemoveResearchChangedHandler(new PlayerCity.ResearchChangedHandler(_OnResearchUpdate));

        base._DestroyDialog();
    }

    /// <summary>
    /// Rebuilds the pop-up in one of three layouts. Researching shows action buttons, requirements,
    /// bonus or troop panel, and progress. Idle with a next level shows upgrade info, next-level
    /// icons, requirements, bonus or troop panel, and price. Maxed shows name and level, plus the
    /// bonus panel unless it is a levelled troop tech. Visible panels stack downward from
    /// _nextOrEmptyInfo's host position, and the pop-up height is the sum of their heights.
    /// </summary>
    private void _UpdateInformation()
    {
        RequirementSpec tech;
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            _popupWidget.gameObject.SetActive(true);

            if (SelectedTech().GetResearch().IsResearching)
            {
                _infoElement.gameObject.SetActive(false);
                _actionElement.gameObject.SetActive(true);
                // Guild help takes the Instant button's place when available; only one of the two
                // is shown.
                if (SelectedTech().GetResearch().IsGuildHelpAvailable)
                {
                    _actionElement.GetChild("Instant Button").SetActive(false);
                    _actionElement.GetChild("Guild Help Button").SetActive(true);
                }
                else
                {
                    _actionElement.GetChild("Instant Button").SetActive(true);
                    _actionElement.GetChild("Guild Help Button").SetActive(false);
                }

                tech = SelectedTech().GetResearch().NextLevelInfo;

                _nextOrEmptyInfo.GetHost().gameObject.SetActive(false);
                _requirementInfo.GetWidget().gameObject.SetActive(true);
                // At level 0 the current info is passed as null, so only the next level is
                // described.
                _requirementInfo.UpdateInformation(SelectedTech().GetResearch().Level <= 0 ? null : SelectedTech().GetResearch().Info, tech);
                _requirementInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition;

                // Troop-level techs that already have a level show the troop panel instead of the
                // bonus panel.
                if (SelectedTech().GetResearch().Info.IsTroopLevelTech && (SelectedTech().GetResearch().Level > 0))
                {
                    _bonusInfo.GetWidget().gameObject.SetActive(false);
                    _troopLevelInfo.GetWidget().gameObject.SetActive(true);
                    _troopLevelInfo.UpdateInformation(SelectedTech().GetResearch().Info.TargetTroopInfo);
                    // Panels sit 40 units below the requirement panel. For example, with
                    // requirement 200, troop 150 and info 100, the troop panel goes 240 below the
                    // host and the pop-up height is 100 + 200 + 150 + 80 = 530.
                    _troopLevelInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition - (Vector3.up * (_requirementInfo.GetWidget().height + 40));
                    _popupWidget.height = _infoElement.height + _requirementInfo.GetWidget().height + _troopLevelInfo.GetWidget().height + 80;
                }
                else
                {
                    _troopLevelInfo.GetWidget().gameObject.SetActive(false);
                    _bonusInfo.GetWidget().gameObject.SetActive(true);
                    _bonusInfo.UpdateInformation(SelectedTech().GetResearch());
                    _bonusInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition - (Vector3.up * (_requirementInfo.GetWidget().height + 40));
                    _popupWidget.height = _infoElement.height + _requirementInfo.GetWidget().height + _bonusInfo.GetWidget().height + 80;
                }

                _UpdateResearchTime();
            }
            else
            {
                _infoElement.gameObject.SetActive(true);
                _actionElement.gameObject.SetActive(false);
                tech = SelectedTech().GetResearch().NextLevelInfo;

                if (tech != null)
                {
                    // The title shows the level about to be researched (Level + 1), cut to 26
                    // characters. The maxed branch shows the current Level instead.
                    _infoElement.GetChild<UILabel>("Text_UpgradeInfo").text = TimeFormatter.FormatLocalized("{0} Lv. {1}", new object[] { SelectedTech().GetResearch().Info.Name, SelectedTech().GetResearch().Level + 1 }).LimitLengthTo(26);
                    _infoElement.GetChild("Upgrade Button").SetActive(true);
                    _infoElement.GetChild("Upgrade Text").SetActive(true);
                    _infoElement.GetChild("Text_NextMaxInfo").SetActive(false);

                    // Update the next level information.
                    _infoElement.GetChild<UILabel>("Upgrade Text/Text_CityhallWarning").text = TimeFormatter.FormatSeconds((float)tech.Cost.Time);

                    _nextOrEmptyInfo.GetHost().gameObject.SetActive(true);
                    _nextOrEmptyInfo.SetRequirement(tech);
                    _requirementInfo.GetWidget().gameObject.SetActive(true);
                    _requirementInfo.UpdateInformation(SelectedTech().GetResearch().Level <= 0 ? null : SelectedTech().GetResearch().Info, tech);
                    // Here the next-level icon panel is visible, so requirements sit 20 units
                    // below it and later panels also add its height.
                    _requirementInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition - (Vector3.up * (_nextOrEmptyInfo.GetHost().height + 20));

                    if (SelectedTech().GetResearch().Info.IsTroopLevelTech && (SelectedTech().GetResearch().Level > 0))
                    {
                        _bonusInfo.GetWidget().gameObject.SetActive(false);
                        _troopLevelInfo.GetWidget().gameObject.SetActive(true);
                        _troopLevelInfo.UpdateInformation(SelectedTech().GetResearch().Info.TargetTroopInfo);
                        _troopLevelInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition - (Vector3.up * (_nextOrEmptyInfo.GetHost().height + _requirementInfo.GetWidget().height + 40));
                        _popupWidget.height = _infoElement.height + _nextOrEmptyInfo.GetHost().height + _requirementInfo.GetWidget().height +  _troopLevelInfo.GetWidget().height + 80;
                    }
                    else
                    {
                        _troopLevelInfo.GetWidget().gameObject.SetActive(false);
                        _bonusInfo.GetWidget().gameObject.SetActive(true);
                        _bonusInfo.UpdateInformation(SelectedTech().GetResearch());
                        _bonusInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition - (Vector3.up * (_nextOrEmptyInfo.GetHost().height + _requirementInfo.GetWidget().height + 40));
                        _popupWidget.height = _infoElement.height + _nextOrEmptyInfo.GetHost().height + _requirementInfo.GetWidget().height + _bonusInfo.GetWidget().height + 80;
                    }

                    _UpdateUpgradePrice();
                }
                else
                {
                    _infoElement.GetChild<UILabel>("Text_UpgradeInfo").text = TimeFormatter.FormatLocalized("{0} Lv. {1}", new object[] { SelectedTech().GetResearch().Info.Name, SelectedTech().GetResearch().Level }).LimitLengthTo(26);
                    _infoElement.GetChild("Upgrade Button").SetActive(false);
                    _infoElement.GetChild("Upgrade Text").SetActive(false);
                    _infoElement.GetChild("Text_NextMaxInfo").SetActive(true);

                    _nextOrEmptyInfo.GetHost().gameObject.SetActive(false);
                    _requirementInfo.GetWidget().gameObject.SetActive(false);
                    // Maxed troop-level techs show no detail panel, so the pop-up is just the info
                    // element plus 20.
                    if (SelectedTech().GetResearch().Info.IsTroopLevelTech && (SelectedTech().GetResearch().Level > 0))
                    {
                        _bonusInfo.GetWidget().gameObject.SetActive(false);
                        _troopLevelInfo.GetWidget().gameObject.SetActive(false);
                        _popupWidget.height = _infoElement.height + 20;
                    }
                    else
                    {
                        _troopLevelInfo.GetWidget().gameObject.SetActive(false);
                        _bonusInfo.GetWidget().gameObject.SetActive(true);
                        _bonusInfo.UpdateInformation(SelectedTech().GetResearch());
                        _bonusInfo.GetWidget().transform.localPosition = _nextOrEmptyInfo.GetHost().transform.localPosition;
                        // With no requirements shown, the bonus panel takes the top position, with
                        // 60 units of padding.
                        _popupWidget.height = _infoElement.height + _bonusInfo.GetWidget().height + 60;
                    }
                }
            }

            UIPanel capacityArea = DialogObject.GetChild<UIPanel>("Background/Scroll View");
            // The pop-up is never shorter than the scroll view panel. Anchors are reset afterwards
            // so children follow the new height.
            _popupWidget.height = Math.Max((int)capacityArea.height, _popupWidget.height);
            UiRefresh.ResetAnchorsRecursive(_popupWidget.gameObject);
        }
        else
        {
            _popupWidget.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Updates only while researching and below MaxLevel. It runs on each full refresh and on every
    /// ResearchProgress change.
    /// </summary>
    private void _UpdateResearchTime()
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null) && SelectedTech().GetResearch().IsResearching)
        {
            if (SelectedTech().GetResearch().Level < SelectedTech().GetResearch().MaxLevel)
            {
                _actionElement.GetChild<UISlider>("Upgrade Text/Upgrade_Prograss").value = SelectedTech().GetResearch().ResearchProgress;
                _actionElement.GetChild<UILabel>("Upgrade Text/Upgrade_Prograss/Text_Time").text = TimeFormatter.FormatDuration(SelectedTech().GetResearch().ResearchTime);
            }
        }
    }

    private void _UpdateUpgradePrice()
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            GameObject upgradeButton = _infoElement.GetChild("Upgrade Button");
            // The cost comes from GetUpgradeCost for the city's parent and is formatted with group
            // separators; for example, 12500 becomes "12,500" under a culture that uses commas.
            upgradeButton.GetChild<UILabel>("Text_Cost").text = SelectedTech().GetResearch().GetUpgradeCost(_city.Parent).ToString("#,0");
            // The Upgrade Button grays when IsUpgradable is false, and the Upgrade Text area when
            // IsReadyForUpgrade is false. The click handlers make their own checks.
            upgradeButton.Grayscale(!SelectedTech().GetResearch().IsUpgradable);
            _infoElement.GetChild("Upgrade Text").Grayscale(!SelectedTech().GetResearch().IsReadyForUpgrade);
        }
    }

    private void OnGuildHelpClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null) && SelectedTech().GetResearch().IsGuildHelpAvailable)
        {
            // Stamps the request with ServerClock.Now() and refreshes the pop-up immediately.
            _city.RequestGuildHelpForTechnology(SelectedTech().GetResearch(), ServerClock.Now());
            _UpdateInformation();
        }
    }

    /// <summary>
    /// Shows a confirmation with the cost only when IsUpgradable is true, and confirming calls
    /// _ConfirmUpgrade. Otherwise it shows the dependency-missing error.
    /// </summary>
    private void OnUpgradeClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            if (SelectedTech().GetResearch().IsUpgradable)
            {
                long cost = SelectedTech().GetResearch().GetUpgradeCost(_city.Parent);
                MessageDialog.ShowWithLocalizedKey(Localization.Get("ui_text_city_survival_upgrade_technology_to_level_n"), Localization.Get("ui_text_diamond_czm_needed"), "Alert_Button2", cost)
                         .AddClickListener(new Action(_ConfirmUpgrade));
            }
            else
            {
                MessageBox.ShowError(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
            }
        }
    }

    /// <summary>
    /// Starts research with no confirmation. State must be 0, otherwise tech-not-ready is shown; a
    /// next level must exist, otherwise max-level is shown.
    /// </summary>
    private void _OnInstantUpgradeClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            if (SelectedTech().GetResearch().State == 0)
            {
                RequirementSpec tech = SelectedTech().GetResearch().NextLevelInfo;
                if (tech != null)
                {
                    // The required building and prerequisite techs are checked locally, so a shortfall shows
                    // an error instead of sending a request.
                    if (_city.Parent.MeetsRequirement(tech.Cost.RequiredKind, tech.Cost.RequiredLevel) &&
                        Technology.RequirementsMet(Player.Current.Technologies, tech.Requirements))
                    {
                        _city.Parent.ResearchTechnology(Player.Current, _city, SelectedTech().GetResearch().Index);
                    }
                    else
                    {
                        MessageBox.ShowError(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
                    }
                }
                else
                {
                    MessageBox.ShowError(ServerErrorCode.ERROR_TECH_LEVEL_MAX_OUT);
                }
            }
            else
            {
                MessageBox.ShowError(ServerErrorCode.ERROR_TECH_NOT_READY);
            }
        }
    }

    private void _OnAcceleratedUpgradeClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            _city.Parent.TryFinishBuildingJob(Player.Current, _city, SelectedTech().GetResearch().Index);
        }
    }

    /// <summary>
    /// Asks for confirmation first; _ConfirmAccelerateUpgrade acts only on result 0.
    /// </summary>
    private void OnAccelerateClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            ConfirmDialog.Show(Localization.Get("help_ui_instant_education_or_training_title"), Localization.Get("help_ui_accelerate_tip"))
                     .OnAction(new ConfirmDialog.ConfirmCallback(_ConfirmAccelerateUpgrade));
        }
    }

    private void _OnInstantClicked(GameObject sender)
    {
        if ((SelectedTech() != null) && (SelectedTech().GetResearch() != null))
        {
            // Converts the button's world position to screen pixels divided by the UI scale. The
            // speed-up dialog then opens in a 256×160 rect offset by -120 and -74 from that point.
            Vector3 position = UICamera.current.camera.WorldToScreenPoint(sender.transform.position) / StorageHelper.GetUiScale();
            SpeedUpDialog dialog = SpeedUpDialog.Show(SpeedUpDialog.SpeedUpKind.Technology, -1, new Rect(position.x - 120, position.y - 74, 256, 160));
            // The item picked in the speed-up dialog is passed to _FinishTechnologyImmediately.
            dialog.OnAction(new Callback<InventoryItem>(_FinishTechnologyImmediately));
        }
    }

    /// <summary>
    /// A change to Info or Level rebuilds the whole pop-up. A ResearchProgress change only updates
    /// the progress bar and time label.
    /// </summary>
    private void _PropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        Mineria.Data.PropertyNameCollection collection = new Mineria.Data.PropertyNameCollection(args);

        if (collection.Contains("Info", "Level"))
        {
            _UpdateInformation();
        }

        if (collection.Contains("ResearchProgress"))
        {
            _UpdateResearchTime();
        }
    }

    /// <summary>
    /// With no host given, it reuses the first open FullScreenDialog or opens a new red one. The
    /// dialog is created from "Dialog/TechnologyDialog" with the tree and building as arguments,
    /// then hosted.
    /// </summary>
    public static TechnologyDialog Show(OG.IHostingDialog host, int[][] technologies, Building city)
    {
        if (host == null)
        {
            host = OG.UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as OG.IHostingDialog;
            if (host == null)
            {
                host = FullScreenDialog.ShowRed();
            }
        }

        TechnologyDialog dialog = OG.UIDialog.CreateDialog<TechnologyDialog>(host, "Dialog/TechnologyDialog", technologies, city);
        host.HostDialog(dialog);

        return (dialog);
    }

    /// <summary>
    /// Looks up the main city's building of type 10. If found, it shows the dialog for it and
    /// selects techId. Otherwise it shows the missing-building message and returns null.
    /// </summary>
    public static TechnologyDialog ShowForTech(OG.IHostingDialog host, int[][] technologies, int techId)
    {
        TechnologyDialog dialog = null;
        Building building = Player.Current.MainCity.FindBuildingOfType(10);
        if (building != null)
        {
            dialog = Show(host, technologies, building);
            dialog.SelectTechById(techId);
        }
        else
        {
            MessageBox.ShowMessage(Localization.Get("ui_text_technology_building_missing"));
        }

        return (dialog);
    }

    // Sure?
    private void _ConfirmUpgrade()
    {
        // Runs when the cost confirmation fires and reads the selection at that moment, so a
        // selected slot with research must exist then.
        _city.Parent.TryAdvanceBuilding(Player.Current, _city, SelectedTech().GetResearch().Index);
    }

    // Sure?
    private void _ConfirmAccelerateUpgrade(int result)
    {
        if (result == 0)
        {
            // Any result other than 0 leaves the research untouched.
            _city.Parent.TryStartBuildingJob(Player.Current, _city, SelectedTech().GetResearch().Index);
        }
    }

    private void _FinishTechnologyImmediately(InventoryItem response)
    {
        // The picked item must be held at least once. Then the main city processes the task for
        // this building, the research index and the item type; otherwise the not-enough-gem error
        // is shown.
        if (Player.Current.HasItem(response.TypeId, 1))
        {
            Player.Current.MainCity.ProcessBuildingTask(Player.Current, _city, SelectedTech().GetResearch().Index, response.TypeId);
        }
        else
        {
            MessageBox.ShowError(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
        }
    }

    private sealed partial class TechButtonHandler
    {
        /// <summary>
        /// The slot this handler serves; Owner gives its click callbacks access to the dialog.
        /// </summary>
        internal ResearchSlot Button;
        internal TechnologyDialog Owner;
    }
}

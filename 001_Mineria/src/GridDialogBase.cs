/*
 * Lays out a scrollable grid of UI controls inside a hosted dialog and can show a strip of city
 * resource totals above it. _InitializeDialog sizes the tile container to the host's view, lets
 * the subclass fill Controls through BuildControls, and then places the controls with one of three
 * layout routines, each of which calls PlaceControl per cell. The protected layout fields are read
 * after BuildControls returns, so a subclass that sets them there changes this first layout. When
 * the stats strip is shown, the dialog listens to player and main-city property changes and
 * refreshes the labels; _DestroyDialog detaches those handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Mineria.GUI;
using Mineria.Data;
using Mineria;

using fastJSON;
using UnityEngine;
using System;

public abstract partial class GridDialogBase : UIDialog, IHostedDialog
{
    public abstract IHostedDialogBackAction BackAction { get; }
    protected abstract void BuildControls(GameObject uiObject, object data);

    protected List<UIControl> Controls;

    /// <summary>
    /// Gap left around each cell, while CellSize is the cell's own size. On the cross axis,
    /// ArrangeVertically decides which of the two is stretched.
    /// </summary>
    protected Vector2 CellPadding = new Vector2(30, 30);
    protected Vector2 CellSize = new Vector2(428, 428);
    protected LayoutMode Layout = LayoutMode.HorizontalExpandable;
    /// <summary>
    /// When true, the layouts keep the gap fixed and stretch the cells to fill the cross axis. When
    /// false, cells keep CellSize and the gaps grow instead.
    /// </summary>
    protected bool ArrangeVertically = false;
    /// <summary>
    /// Besides showing the strip, this shrinks the tile container by the strip's height, shifts the
    /// clip panel and subscribes to stat changes.
    /// </summary>
    protected bool ShowCityStats = false;
    protected bool ExtraFlag = false;

    private UIWidget _tileContainer;
    private UIScrollView _scrollView;

    protected GridDialogBase() { }

    public string GetTitle() { return _host.Title; }
    public void SetTitle(string title) { _host.Title = title; }
    public bool OnBack(IHostingDialog host) { return true; }
    public void OnRemoved(IHostingDialog host, IHostedDialog child) { Dispose(); }
    public UIDialog Dialog { get { return this; } }

    private int GetOptionsHeight()
    {
        UIWidget options = DialogObject.GetChild<UIWidget>(StringTable.Get2(1990697025));
        // Adds 5 units to the strip widget's height. The result is subtracted from the container
        // height, and its half shifts the clip panel.
        return options.height + 5;
    }

    protected void _InitializeDialog(object data)
    {
        _tileContainer = DialogObject.GetChild<UIWidget>(
            StringTable.Get2(1990712750),
            StringTable.Get2(1990660931)
        );

        _scrollView = DialogObject.GetChild<UIScrollView>(
            StringTable.Get2(1990712750)
        );

        // Created before BuildControls because subclasses add their controls to it there.
        Controls = new List<UIControl>();
        BuildControls(_tileContainer.gameObject, data);

        // Sized before the clip region is set, since the clip takes the container's width and
        // height.
        ResizeContainer();

        UIPanel panel = _scrollView.GetComponent<UIPanel>();
        // Moves the panel down by half the stats strip height when the strip is shown, and by half
        // of the view rect's y in every case.
        panel.transform.localPosition = new Vector3(0,
            (ShowCityStats ? GetOptionsHeight() / -2 : 0) + _host.ViewRect.y / 2
        );
        panel.baseClipRegion = new Vector4(0, 0, _tileContainer.width, _tileContainer.height);

        // Passing false leaves the scroll position alone on the first layout. RequestRelayout
        // passes true.
        Relayout(false);

        if (ShowCityStats)
        {
            // Both sources feed one handler, and _DestroyDialog removes both. Removing a handler
            // that was never added leaves a C# event unchanged, so teardown does not depend on
            // whether stats were shown.
            Player.Current.PropertyChanged += OnPlayerPropertyChanged;
            Player.Current.MainCity.PropertyChanged += OnPlayerPropertyChanged;
            UpdateCityStats();
        }
        else
        {
            DialogObject.GetChild(
                StringTable.Get2(1990697025)).SetActive(false);
        }
    }

    protected void RequestRelayout()
    {
        Relayout(true);
    }


    private void Relayout(bool resetScroll)
    {
        // Restores the container to view size first, because the layout routines only enlarge it
        // from there.
        ResizeContainer();
        if (resetScroll)
        {
            _scrollView.ResetPosition();
        }
        switch (Layout)
        {
            case LayoutMode.Horizontal:
                LayoutHorizontal(_tileContainer, _scrollView);
                break;
            case LayoutMode.HorizontalExpandable:
                LayoutHorizontalExpandable(_tileContainer, _scrollView);
                break;
            case LayoutMode.Vertical:
                LayoutVertical(_tileContainer, _scrollView);
                break;
        }
        // This second reset runs after the layout may have changed the container's width or
        // height.
        if (resetScroll)
        {
            _scrollView.ResetPosition();
        }
    }

    private void ResizeContainer()
    {
        _tileContainer.width = (int)_host.ViewRect.width;
        // The container fills the view, minus the stats strip height when the strip is shown.
        _tileContainer.height = (int)(_host.ViewRect.height - (!ShowCityStats ? 0 : GetOptionsHeight()));

        // Shifts the container left by half its width and up by half its height. PlaceControl's
        // positive x offsets and negative y offsets then run across and down from that corner.
        _tileContainer.transform.localPosition = new Vector3(
            _tileContainer.width / -2,
            _tileContainer.height / 2
        );
    }

    private bool IsExpanded(UIControl control)
    {
        // Only an ExpandableControl can count as expanded, and its method's result decides. Every
        // other control is a normal cell.
        ExpandableControl m = control as ExpandableControl;
        return m != null && m.__nc936b2174debf0d3df92e225();
    }

    private void LayoutHorizontal(
        UIWidget parent,
        UIScrollView scroll)
    {
        Vector2 size = new Vector2(parent.width, parent.height);

        Vector2 padding = CellSize;
        Vector2 margin = CellPadding;

        // Number of rows that fit vertically, never less than 1. For example, height 1000 with
        // padding 30 and cell 428 gives (1000 - 30) / 458 = 2.1, so 2 rows.
        int rows = Math.Max(1, (int)((size.y - CellPadding.y) / (CellPadding.y + CellSize.y)));

        // With 2 rows in a height of 1000, stretched cells become 970 / 2 - 30 = 455 high.
        // Otherwise the gap becomes (1000 - 856) / 3 = 48.
        if (ArrangeVertically)
        {
            padding.y = (size.y - CellPadding.y) / rows - CellPadding.y;
        }
        else
        {
            margin.y = (size.y - CellSize.y * rows) / (rows + 1);
        }

        // Ceiling division: 5 controls over 2 rows give 3 columns. Filling goes row by row, so row
        // 0 gets controls 0 to 2 and row 1 gets controls 3 and 4.
        int numColumns = (Controls.Count + (rows - 1)) / rows;
        float width = (padding.x + margin.x) * numColumns + margin.x;

        Vector2 start = Vector2.zero;
        // Content narrower than the view is centred: 3 columns span (428 + 30) * 3 + 30 = 1404, so
        // a 1600-wide view starts at 98. Wider content widens the container instead and starts at
        // 0.
        if (width <= size.x)
        {
            start.x = (size.x - width) / 2;
        }
        else
        {
            parent.width = (int)width;
        }

        int i = 0;
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < numColumns; column++)
            {
                if (i < Controls.Count)
                {
                    PlaceControl(Controls[i].UIObject, scroll,
                        start, margin, padding,
                        row, column);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Fills columns from top to bottom and gives each expanded control a whole column of its own.
    /// The first loop repeats the placement rules without placing anything, only to count columns
    /// for the width.
    /// </summary>
    private void LayoutHorizontalExpandable(
        UIWidget parent,
        UIScrollView scroll)
    {
        Vector2 size = new Vector2(parent.width, parent.height);

        Vector2 paddingIn = CellSize;
        Vector2 marginIn = CellPadding;

        // Size our elements.
        int numRows = Math.Max(1, (int)((size.y - CellPadding.y) / (CellPadding.y + CellSize.y)));

        if (ArrangeVertically)
        {
            paddingIn.y = (size.y - CellPadding.y) / numRows - CellPadding.y;
        }
        else
        {
            marginIn.y = (size.y - CellSize.y * numRows) / (numRows + 1);
        }
        Vector2 paddingOut = paddingIn;
        // An expanded cell spans every row plus the gaps between them. With 2 rows of 428 and
        // padding 30 it is 428 * 2 + 30 = 886 high.
        paddingOut.y = paddingIn.y * numRows + CellPadding.y * (numRows - 1);

        //Calculate the wide of the widget.
        int column = 0;
        int row = 0;
        for (int i = 0; i < Controls.Count; i++)
        {
            // An expanded control never shares a column: if the current column is partly used, it
            // moves on to the next one.
            if (IsExpanded(Controls[i]) && row != 0)
            {
                row = 0;
                column++;
            }
            if (IsExpanded(Controls[i]))
            {
                // Setting row to numRows makes the increment below close the column right after
                // this control.
                row = numRows;
            }
            if (++row >= numRows)
            {
                row = 0;
                column++;
            }
        }
        // Counts a last column that is only partly filled. With 2 rows holding normal, expanded,
        // normal: column 0 takes the first, column 1 the expanded one, and column 2 the last in
        // row 0. The loop ends with row at 1, so the width covers 3 columns.
        if (row > 0) column++;
        float width = (paddingIn.x + marginIn.x) * column + marginIn.x;

        Vector2 start = Vector2.zero;
        if (width <= size.x)
        {
            start.x = (size.x - width) / 2;
        }
        else
        {
            parent.width = (int)width;
        }

        //Sort the elements into place.
        column = 0;
        row = 0;
        // This pass must follow the same rules as the counting pass above, or controls land
        // outside the computed width.
        for (int i = 0; i < Controls.Count; i++)
        {
            if (IsExpanded(Controls[i]) && row != 0)
            {
                row = 0;
                column++;
            }
            PlaceControl(Controls[i].UIObject, scroll,
                start, marginIn,
                IsExpanded(Controls[i]) ? paddingOut : paddingIn,
                row, column);
            if (IsExpanded(Controls[i]))
            {
                row = numRows;
                (Controls[i] as ExpandableControl).__nc936b2174debf0d3df92e225();
            }
            if (++row >= numRows)
            {
                row = 0;
                column++;
            }
        }
    }

    private void LayoutVertical(
        UIWidget parent,
        UIScrollView scroll)
    {
        Vector2 size = new Vector2(parent.width, parent.height);

        Vector2 padding = CellSize;
        Vector2 margin = CellPadding;

        // Number of columns that fit across. Rows then grow downward, and the container height
        // grows to fit them but never drops below the view height.
        int columns = Math.Max(1, (int)((size.x - CellPadding.x) / (CellPadding.x + CellSize.x)));

        if (ArrangeVertically)
        {
            padding.x = (size.x - CellPadding.x) / columns - CellPadding.x;
        }
        else
        {
            margin.x = (size.x - CellSize.x * columns) / (columns + 1);
        }

        int numRows = (Controls.Count + (columns - 1)) / columns;
        float height = (padding.y + margin.y) * numRows + margin.y;
        parent.height = (int)Math.Max(size.y, height);

        Vector2 start = Vector2.zero;
        // Only a single row is centred, and its width uses the actual control count rather than
        // the column count. With more rows, or no controls at all, start.x stays 0.
        if (numRows == 1)
        {
            float width = (padding.x + margin.x) * Controls.Count + margin.x;
            start.x = (size.x - width) / 2;
        }

        int i = 0;
        for (int row = 0; row < numRows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                if (i < Controls.Count)
                {
                    PlaceControl(Controls[i].UIObject, scroll,
                        start, margin, padding,
                        row, column);
                }
                i++;
            }
        }
    }

    private void PlaceControl(
        GameObject control,
        UIScrollView scroll,
        Vector2 start, Vector2 margin, Vector2 size,
        int row, int column)
    {
        // Cell centre: one margin plus half a cell, then one margin-plus-cell per step. For margin
        // 30, size 428 and column 1: 30 + 214 + 458 = 702. y is computed the same way going down,
        // hence the minus sign.
        float xOffset = start.x + (margin.x + (size.x / 2F) + (margin.x + size.x) * column);
        float yOffset = start.y - (margin.y + (size.y / 2F) + (margin.y + size.y) * row);

        control.transform.localPosition = new Vector3((int)xOffset, (int)yOffset, 0);
        UIWidget widget = control.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.width = MathUtils.NextEven((int)size.x);
            widget.height = MathUtils.NextEven((int)size.y);
        }

        // Links the control to the shared scroll view, so dragging on a tile scrolls the grid.
        UIDragScrollView drag = control.GetComponent<UIDragScrollView>();
        if (drag != null)
        {
            drag.scrollView = scroll;
        }
    }

    private void UpdateCityStats()
    {
        // Each of the four labels sits under the options strip, in a child named by the same
        // string table entry that the change handler matches. City gold, crystal and mithril and
        // the player's gems all share one format string.
        DialogObject.GetChild<UILabel>(
            StringTable.Get2(1990697025),
            StringTable.Get2(1990697867),
            StringTable.Get2(1990699542)
        ).text = Player.Current.MainCity.Gold.ToString(
            StringTable.Get2(1990700658)
        );

        DialogObject.GetChild<UILabel>(
            StringTable.Get2(1990697025),
            StringTable.Get2(1990697941),
            StringTable.Get2(1990699542)
        ).text = Player.Current.MainCity.Crystal.ToString(
            StringTable.Get2(1990700658)
        );

        DialogObject.GetChild<UILabel>(
            StringTable.Get2(1990697025),
            StringTable.Get2(1990697981),
            StringTable.Get2(1990699542)
        ).text = Player.Current.MainCity.Mithril.ToString(
            StringTable.Get2(1990700658)
        );

        DialogObject.GetChild<UILabel>(
            StringTable.Get2(1990697025),
            StringTable.Get2(1990720721),
            StringTable.Get2(1990699542)
        ).text = Player.Current.Gem.ToString(
            StringTable.Get2(1990700658)
        );
    }

    private void OnPlayerPropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs ev)
    {
        PropertyNameCollection names = new PropertyNameCollection(ev);
        // Refreshes only when one of the four watched names is among the changed properties. Any
        // other change is ignored.
        if (names.Contains(
            StringTable.Get2(1990697867),
            StringTable.Get2(1990697941),
            StringTable.Get2(1990697981),
            StringTable.Get2(1990720721)
        ))
        {
            UpdateCityStats();
        }
    }

    protected override void _DestroyDialog()
    {
        foreach (UIControl control in Controls)
        {
            control.Dispose();
        }
        Controls.Clear();

        Player.Current.PropertyChanged -= OnPlayerPropertyChanged;
        Player.Current.MainCity.PropertyChanged -= OnPlayerPropertyChanged;
    }

}

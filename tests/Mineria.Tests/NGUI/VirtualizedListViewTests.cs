/*
 * Checks VirtualizedListView with a factory that records every row it makes. Only rows touching
 * the clip are created, each placed by ItemHeight and stretched to the clip's width. Scrolling
 * hands existing rows new indices instead of creating more rows.
 */
using System.Collections.Generic;
using System.Linq;
using Mineria.GUI;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class VirtualizedListViewTests
{
    /// <summary>
    /// Bare list item; the test reads Index to see which data slot a row currently shows.
    /// </summary>
    class Row : IVirtualizedListItem
    {
        public UIWidget Item { get; set; }
        public object Data { get; set; }
        public int Index { get; set; }
        public int Total { get; set; }
    }

    class Rows : IVirtualizedItemFactory
    {
        /// <summary>
        /// Every row ever created, so a count above 11 after scrolling would mean rows were made
        /// instead of reused.
        /// </summary>
        public List<Row> Made = new List<Row>();

        public IVirtualizedListItem Create(GameObject parent)
        {
            GameObject go = new GameObject("row");
            go.transform.parent = parent.transform;
            Row row = new Row { Item = go.AddComponent<UIWidget>() };
            Made.Add(row);
            return row;
        }
    }

    [Fact]
    public void OnlyRowsInTheClipExistAndScrollingReusesThem()
    {
        // A 300x400 clip whose container starts at the clip's top edge.
        GameObject view = new GameObject("list");
        UIPanel panel = view.AddComponent<UIPanel>();
        panel.baseClipRegion = new Vector4(0, 0, 300, 400);
        UIScrollView scroll = view.AddComponent<UIScrollView>();
        scroll.movement = UIScrollView.Movement.Vertical;
        UIWidget container = new GameObject("container").AddComponent<UIWidget>();
        container.transform.parent = view.transform;
        // The clip is 400 high and centred on the view, so its top edge is at y 200; the container
        // is placed there.
        container.transform.localPosition = new Vector3(0, 200, 0);

        VirtualizedListView list = view.AddComponent<VirtualizedListView>();
        list.Panel = panel;
        list.ScrollView = scroll;
        list.Container = container;
        list.ItemHeight = 40;
        Rows rows = new Rows();
        list.Factory = rows;
        // 100 items of height 40 give the container the height of 4000 checked below.
        list.Data = Enumerable.Range(0, 100).Cast<object>().ToList();
        UnityHost.Frame();

        // Rows 0..10 cover the 400 high clip; row 2 is centred 100 below the top.
        Assert.Equal(4000, container.height);
        Assert.Equal(Enumerable.Range(0, 11), rows.Made.Select(r => r.Index).OrderBy(i => i));
        Row second = rows.Made.First(r => r.Index == 2);
        Assert.Equal(-100f, second.Item.transform.localPosition.y);
        Assert.Equal(300, second.Item.width);
        Assert.Equal(10, list.EndIndex);

        // Ten rows further down the rows that left the clip are reused for the new ones.
        scroll.MoveRelative(new Vector3(0, 400, 0));
        // The 400 move scrolls ten 40-high rows past the top; after the frame, rows 0..9 are
        // reused for 11..20 while row 10 stays.
        UnityHost.Frame();
        Assert.Equal(11, rows.Made.Count);
        Assert.Equal(Enumerable.Range(10, 11), rows.Made.Select(r => r.Index).OrderBy(i => i));
        Assert.Equal(20, list.EndIndex);
        Object.DestroyImmediate(view);
    }
}

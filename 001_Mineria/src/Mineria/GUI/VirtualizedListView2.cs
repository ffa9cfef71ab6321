/*
 * Lists items of different sizes while keeping only the visible ones alive. _MeasureItemSizes runs
 * one temporary item from the factory over every data element and records each element's span
 * along the scroll axis in _rgSize. The container is then sized to the total span. Each frame,
 * Update turns the panel offset into a first and last visible index by binary search over _rgSize,
 * and _UpdateItemInView recycles, creates or disposes items for that range. Collection changes are
 * deferred to a later update cycle, then re-measured and stabilized so the first visible surviving
 * item stays where it was on screen. _rgSize must be rebuilt before any index lookup, because
 * every lookup reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;
using UnityEngine;
using Mineria.Utils;
namespace Mineria.GUI
{
    /// <summary>
    /// Virtualized list view.  Only item managed to be displayed in the view is created.  This means that the view 
    /// can support a large number of item without impacting performance.
    /// The panel and the scroll view of this view is expected to be set up as 1/4 size of the container to work properly.
    /// The panel is expected to be the child of the container, and the scroll view is expected to the the child of the 
    /// panel, aligning at the center.
    /// The panel is expected to be a clipping panel.
    /// </summary>
    public class VirtualizedListView2 : DisposableMonoBehavior
    {
        /// <summary>
        /// Clipping panel whose size and clip offset define the visible window; Update copies its
        /// width and height into ViewSize whenever they differ.
        /// </summary>
        public UIPanel Panel;
        public UIScrollView ScrollView;
        public UIWidget Container;
        public float LeftMargin;
        public float TopMargin;
        public float RightMargin;
        public float BottomMargin;
        /// <summary>
        /// Only used for vertical movement, where it is subtracted from the minimum container
        /// height.
        /// </summary>
        public float BottomPadding;

        #region Helper Classes

        /// <summary>
        /// Measured size of one item and its span along the scroll axis, counted from the
        /// container's top (vertical) or left (horizontal) edge and including the leading margin.
        /// With TopMargin 10 and heights 30 and 40, item 0 spans 10 to 40 and item 1 spans 40 to
        /// 80.
        /// </summary>
        public class VirtualizedItemSize
        {
            public int Width;
            public int Height;
            public float MinOffset;
            public float MaxOffset;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Cached visible range; Update compares freshly computed indices against these to decide
        /// whether a rebuild is needed.
        /// </summary>
        private int _StartIndex;
        private int _EndIndex;
        private IVirtualizedItemFactory2 _factory;
        private Vector2 _size;
        /// <summary>
        /// Panel offset captured at the last _UpdateItemInView; Update compares it with the current
        /// offset to detect scrolling.
        /// </summary>
        private float _viewOffset;
        /// <summary>
        /// Live items keyed by data index; after each update only indices inside
        /// StartIndex..EndIndex remain.
        /// </summary>
        private Dictionary<int, IVirtualizedListItem2> _mapItems;
        /// <summary>
        /// One entry per data element in data order, and each MinOffset equals the previous entry's
        /// MaxOffset, so offsets ascend as the binary search in _GetIndex requires.
        /// </summary>
        private List<VirtualizedItemSize> _rgSize;
        private IList _rgData;
        private DisposableEvent _OnStartIndexChanged = new DisposableEvent();
        private DisposableEvent _OnEndIndexChanged = new DisposableEvent();

        #endregion

        #region Constructor

        /// <summary>
        /// _rgSize must exist before Data is assigned, because the Data setter reaches
        /// _MeasureItemSizes, which clears it.
        /// </summary>
        public VirtualizedListView2()
        {
            _mapItems = new Dictionary<int, IVirtualizedListItem2>();
            _rgSize = new List<VirtualizedItemSize>();
            Data = new ObservableList<object>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The event fires when the <see cref="StartIndex"/> has changed
        /// </summary>
        public event Action OnStartIndexChanged
        {
            add { _OnStartIndexChanged.Register(value); }
            remove { _OnStartIndexChanged.Unregister(value); }
        }
        /// <summary>
        /// The event fires when the <see cref="EndIndex"/> has changed
        /// </summary>
        public event Action OnEndIndexChanged
        {
            add { _OnEndIndexChanged.Register(value); }
            remove { _OnEndIndexChanged.Unregister(value); }
        }
        /// <summary>
        /// The start index in the current view.  The value of this property triggers event, so make
        /// caching this value of performance.
        /// </summary>
        public int StartIndex
        {
            get { return _StartIndex; }
            set
            {
                // Fires only on a real change; the next _UpdateItemInView overwrites any value
                // assigned from outside.
                if (value != _StartIndex)
                {
                    _StartIndex = value;
                    _OnStartIndexChanged.Invoke();
                }
            }
        }

        /// <summary>
        /// The end index in the current view.  The value of this property triggers event, so make
        /// caching this value of performance.
        /// </summary>
        public int EndIndex
        {
            get { return _EndIndex; }
            set
            {
                if (value != _EndIndex)
                {
                    _EndIndex = value;
                    _OnEndIndexChanged.Invoke();
                }
            }
        }

        /// <summary>
        /// Gets or sets the factory for the generation of view item.
        /// </summary>
        public IVirtualizedItemFactory2 Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if (_factory != value)
                {
                    // Items built by the previous factory are disposed and forgotten so the next
                    // update creates fresh ones; setting null releases them and rebuilds nothing.
                    if (_factory != null)
                    {
                        _ReleaseItem(_mapItems.Values);
                        _mapItems.Clear();
                    }
                    _factory = value;
                    if (_factory != null)
                    {
                        // Item sizes come from the factory's items, so the whole table is
                        // re-measured.
                        _AdjustContainerSize(false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the view size
        /// </summary>
        public Vector2 ViewSize
        {
            get
            {
                return _size;
            }
            set
            {
                // The cross-axis size constrains each measured item, so a size change re-measures
                // every element.
                if (_size != value)
                {
                    _size = value;
                    _AdjustContainerSize(false);
                }
            }
        }

        /// <summary>
        /// Gets the panel offset
        /// </summary>
        private float _panelOffset
        {
            get
            {
                // Converts the container's position in panel space into a scroll distance along
                // the active axis; _GetStartIndex negates the vertical value and uses the
                // horizontal one directly.
                var pos = Panel.transform.InverseTransformPoint(Container.transform.position);
                var half = Panel.GetViewSize() / 2f;
                pos.x = half.x + (pos.x - Panel.baseClipRegion.x) + Panel.clipOffset.x;
                pos.y = half.y - (pos.y - Panel.baseClipRegion.y) + Panel.clipOffset.y;
                return ScrollView.movement == UIScrollView.Movement.Vertical ? pos.y : pos.x;
            }
        }

        /// <summary>
        /// Gets the minimum panel size
        /// </summary>
        private Vector2 _minPanelSize
        {
            get
            {
                // Half the view size, shifted by the container's offset from the clip region
                // centre, minus 10 and clamped at 0. With ViewSize 400x600 and the container at
                // the clip centre, this gives (190, 290).
                var pos = Panel.transform.InverseTransformPoint(Container.transform.position);
                var size = ViewSize / 2f;
                size.y += (pos.y - Panel.baseClipRegion.y);
                size.x -= (pos.x - Panel.baseClipRegion.x);
                size.y = Math.Max(0, size.y - 10f);
                size.x = Math.Max(0, size.x - 10f);
                return size;
            }
        }

        /// <summary>
        /// Gets or sets the data source
        /// </summary>
        public IList Data
        {
            get
            {
                return _rgData;
            }
            set
            {
                // Assigning the same list does nothing even if its contents changed; a null value
                // becomes a new empty ObservableList. The old list is unsubscribed first so its
                // changes stop reaching this view, and its items are released because their
                // indices refer to the old data.
                if (_rgData != value)
                {
                    if (_rgData != null)
                    {
                        var list = _rgData as INotifyCollectionChanged;
                        if (list != null)
                            list.CollectionChanged -= _HandleCollectionChanged;
                    }
                    _ReleaseItem(_mapItems.Values);
                    _mapItems.Clear();
                    _rgData = (value ?? new ObservableList<object>());
                    if (_rgData != null)
                    {
                        var list = _rgData as INotifyCollectionChanged;
                        if (list != null)
                            list.CollectionChanged += _HandleCollectionChanged;
                    }
                    _AdjustContainerSize(false);
                }
            }
        }

        /// <summary>
        /// Data is cleared first, so the container has already been resized when the scroll
        /// position is reset and clamped.
        /// </summary>
        public void Reset()
        {
            Data = null;
            ScrollView.ResetPosition();
            ScrollView.RestrictWithinBounds(true);
        }

        #endregion

        #region DisposableMonoBehavior Methods

        /// <summary>
        /// Unsubscribing here matters because deferred handlers may still run later;
        /// _AdjustContainerSize checks _isDisposed and then returns without acting.
        /// </summary>
        protected override void _DisposeInternal()
        {
            _OnStartIndexChanged.Dispose();
            _OnEndIndexChanged.Dispose();
            if (_rgData != null)
            {
                var list = _rgData as INotifyCollectionChanged;
                if (list != null)
                    list.CollectionChanged -= _HandleCollectionChanged;
                _rgData = null;
            }
            if (_mapItems != null)
            {
                _ReleaseItem(_mapItems.Values);
                _mapItems.Clear();
            }
            _rgSize.Clear();
        }

        /// <summary>
        /// The ViewSize assignment measures and lays out items unless the panel size equals the
        /// current value; the offset is cached afterwards so the first Update sees no scroll.
        /// </summary>
        private void Start()
        {
            ViewSize = new Vector2(Panel.width, Panel.height);
            _viewOffset = _panelOffset;
        }

        private void Update()
        {
            if (!_isDisposed)
            {
                // A size change takes priority and is handled entirely by the ViewSize setter;
                // scrolling is only checked when the size is unchanged.
                if (ViewSize.y != Panel.height || ViewSize.x != Panel.width)
                {
                    ViewSize = new Vector2(Panel.width, Panel.height);
                }
                else if (_viewOffset != _panelOffset)
                {
                    // Item positions do not depend on the scroll offset, so scrolling that keeps
                    // the same index range needs no rebuild.
                    if (_StartIndex != _GetStartIndex(_panelOffset) || _EndIndex != _GetEndIndex(_panelOffset))
                    {
                        _UpdateItemInView();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Measure the item sizes
        /// </summary>
        /// <returns>Size of the item in the view orientation</returns>
        private float _MeasureItemSizes()
        {
            // Cost grows with the full data count on every call, not just the visible range. The
            // return value is the leading margin plus the sum of all extents. With TopMargin 10
            // and heights 30 and 40, it returns 80.
            _rgSize.Clear();
            var offset = 0f;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    offset = TopMargin;
                    break;
                case UIScrollView.Movement.Horizontal:
                    offset = LeftMargin;
                    break;
            }
            // Without a factory the table stays empty, and _GetIndex then returns 0 for both ends
            // of the range.
            if (_factory != null)
            {
                // A single item is reused to measure every element and is never added to
                // _mapItems.
                var item = _factory.Create(Container.gameObject);
                {
                    for (var i = 0; i < _rgData.Count; ++i)
                    {
                        switch (ScrollView.movement)
                        {
                            case UIScrollView.Movement.Vertical:
                                // The cross-axis size is fixed before measuring so the item can
                                // work out its extent along the scroll axis.
                                item.Width = (int)(ViewSize.x - LeftMargin - RightMargin);
                                break;
                            case UIScrollView.Movement.Horizontal:
                                item.Height = (int)(ViewSize.y - TopMargin - BottomMargin);
                                break;
                        }
                        // Index and Total are set so the measurement can depend on the element's
                        // position in the list.
                        item.Index = i;
                        item.Total = _rgData.Count;
                        item.MeasureSize(_rgData[i]);
                        var size = new VirtualizedItemSize();
                        size.Width = item.Width;
                        size.Height = item.Height;
                        size.MinOffset = offset;
                        switch (ScrollView.movement)
                        {
                            case UIScrollView.Movement.Vertical:
                                offset += size.Height;
                                break;
                            case UIScrollView.Movement.Horizontal:
                                offset += size.Width;
                                break;
                        }
                        // This end offset becomes the next element's MinOffset, keeping spans
                        // contiguous.
                        size.MaxOffset = offset;
                        _rgSize.Add(size);
                    }
                }
                ReferenceUtil.DestroyAndClear<IVirtualizedListItem2>(ref item);
            }
            return offset;
        }

        /// <summary>
        /// Handle the event when collection has changed
        /// </summary>
        private void _HandleCollectionChanged(object sender, CollectionChangedEventArgs args)
        {
            // Carry out the update on next update cycles, which gives the original
            // collection sender time to update its value instead of stilll seeing
            // the old value - it is caller's responsibility to update self contained data.
            UpdateManager.BeginInvoke(new Action(
                () =>
                {
                    // Only this path passes true: the data changed under the view, so the visible
                    // content is pinned before re-layout.
                    _AdjustContainerSize(true);
                }
             ));
        }

        /// <summary>
        /// Adjust the size of the container base on data source
        /// </summary>
        /// <param name="stablized"> true if the container view should be stablized right after the adustment</param>
        private void _AdjustContainerSize(bool stablized)
        {
            // The object.Equals test catches a true null, and Unity's bool conversion also rejects
            // a destroyed Container.
            if (!_isDisposed && !object.Equals(Container, null) && Container && _rgData != null)
            {
                switch (ScrollView.movement)
                {
                    case UIScrollView.Movement.Vertical:
                        Container.width = (int)_size.x;
                        // The container is at least the visible area minus BottomPadding, so a
                        // short list still fills the view. _MeasureItemSizes runs only for
                        // vertical and horizontal movement; other modes leave _rgSize as it was.
                        Container.height = (int)Math.Max(_minPanelSize.y - BottomPadding, _MeasureItemSizes() + BottomMargin);
                        break;
                    case UIScrollView.Movement.Horizontal:
                        Container.height = (int)_size.y;
                        Container.width = (int)Math.Max(_minPanelSize.x, _MeasureItemSizes() + RightMargin);
                        break;
                }
                // Stabilizing must come before _UpdateItemInView, because it compares the
                // positions items still hold from the previous layout with the newly measured
                // offsets.
                if (stablized)
                {
                    _StablizeView();
                }
                _UpdateItemInView();
                // Force component update
                UiRefresh.ResetAnchorsRecursive(ScrollView.gameObject);
            }
        }

        /// <summary>
        /// Gets the item size at the given index
        /// </summary>
        private VirtualizedItemSize _GetItemSize(int idx)
        {
            // An out-of-range index yields a zero-size entry, placing the item at offset 0 with
            // zero extent instead of throwing.
            var size = (VirtualizedItemSize)null;
            if (0 <= idx && idx < _rgSize.Count)
            {
                size = _rgSize[idx];
            }
            else
            {
                size = new VirtualizedItemSize();
            }
            return size;
        }

        /// <summary>
        /// Stablize the view
        /// </summary>
        private void _StablizeView()
        {
            // Nothing happens when the view is at index 0. Otherwise the first live item in
            // StartIndex..EndIndex-1 whose data object is still in the list is located. The view
            // then moves by the gap between its old position and its new measured position.
            // Vertical example: the item was at y -120 and its data now has MinOffset 150 and
            // Height 40, so dest is -170 and the view moves by (0, 50).
            if (StartIndex > 0)
            {
                var other = (IVirtualizedListItem2)null;
                for (var i = StartIndex; i < EndIndex; ++i)
                {
                    if (_mapItems.TryGetValue(i, out other)
                        && _rgData != null
                        && _rgData.IndexOf(other.Data) >= 0)
                    {
                        break;
                    }
                    // A found item whose data was removed must not survive the loop, so it is
                    // cleared unless the loop broke on a match.
                    other = null;
                }
                if (other != null)
                {
                    var dest = 0f;
                    var src = 0f;
                    var idx = _rgData.IndexOf(other.Data);
                    var size = _GetItemSize(idx);
                    switch (ScrollView.movement)
                    {
                        case UIScrollView.Movement.Vertical:
                            src = other.Item.transform.localPosition.y;
                            // Height is an int, so Height / 2 truncates; a height of 41 gives 20,
                            // matching the layout in _UpdateItemInView.
                            dest = ((size.MinOffset + size.Height / 2) * -1);
                            if (src != dest)
                            {
                                ScrollView.MoveRelative(new Vector3(0, src - dest, 0));
                            }
                            break;
                        case UIScrollView.Movement.Horizontal:
                            src = other.Item.transform.localPosition.x;
                            dest = size.MinOffset + size.Width / 2;
                            if (src != dest)
                            {
                                ScrollView.MoveRelative(new Vector3(src - dest, 0, 0));
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Update items in the view
        /// </summary>
        private void _UpdateItemInView()
        {
            // Assigning StartIndex and EndIndex fires their events before any item is touched.
            _viewOffset = _panelOffset;
            StartIndex = _GetStartIndex(_viewOffset);
            EndIndex = _GetEndIndex(_viewOffset);
            var other = (IVirtualizedListItem2)null;
            var size = (VirtualizedItemSize)null;
            var remove = new List<int>();
            // Keys outside the range are collected first because the dictionary cannot be modified
            // while being enumerated.
            foreach (var index in _mapItems.Keys)
            {
                // The Count check also drops items whose index disappeared when the data shrank.
                if (index < StartIndex || index > EndIndex || index < 0 || index >= _rgData.Count)
                {
                    remove.Add(index);
                }
            }
            var removedItems = new List<IVirtualizedListItem2>();
            for (var i = 0; i < remove.Count; ++i)
            {
                var index = remove[i];
                removedItems.Add(_mapItems[index]);
                _mapItems.Remove(index);
            }
            for (var i = StartIndex; i <= EndIndex; ++i)
            {
                if (0 <= i && i < _rgData.Count)
                {
                    other = null;
                    if (!_mapItems.TryGetValue(i, out other))
                    {
                        // Items leaving the range are reused for newly visible indices before the
                        // factory is called. Moving from range 3..8 to 5..10 reuses the items at 3
                        // and 4 for 9 and 10.
                        if (removedItems.Count > 0)
                        {
                            other = removedItems[0];
                            removedItems.RemoveAt(0);
                        }
                        else if (_factory != null)
                        {
                            // New items have their drag component pointed at this ScrollView so
                            // dragging an item scrolls the list.
                            other = _factory.Create(Container.gameObject);
                            var scrollView = other.Item.GetComponentInChildren<UIDragScrollView>();
                            if (scrollView != null)
                            {
                                scrollView.scrollView = ScrollView;
                            }
                        }
                        if (other != null)
                        {
                            _mapItems.Add(i, other);
                        }
                    }
                    if (other != null)
                    {
                        // position of the item must take into account the offset
                        // based on the current item size and the margin
                        size = _GetItemSize(i);
                        switch (ScrollView.movement)
                        {
                            case UIScrollView.Movement.Vertical:
                                // The item is centred on its span: MinOffset 40 and Height 40 give
                                // y -60. x is shifted by half the margin difference.
                                other.Item.transform.localPosition = new Vector3((LeftMargin - RightMargin) / 2f, (size.MinOffset + size.Height / 2) * -1, 0f);
                                other.Width = (int)(ViewSize.x - LeftMargin - RightMargin);
                                other.Height = size.Height;
                                break;
                            case UIScrollView.Movement.Horizontal:
                                other.Item.transform.localPosition = new Vector3(size.MinOffset + size.Width / 2, (BottomMargin - TopMargin) / 2f, 0f);
                                other.Height = (int)(ViewSize.y - TopMargin - BottomMargin);
                                other.Width = size.Width;
                                break;
                        }
                        // Index, Total and Data are reassigned on every update, even for items
                        // that kept their index, so content changes show up.
                        other.Index = i;
                        other.Total = _rgData.Count;
                        other.Data = _rgData[i];
                        // Force update
                        UiRefresh.ResetAnchorsRecursive(other.Item.gameObject);
                        UiRefresh.SnapToPixels(other.Item.transform);
                    }
                }
            }
            _ReleaseItem(removedItems);
        }

        /// <summary>
        /// Gets the starting index of the view container based on the current view offset
        /// </summary>
        private int _GetStartIndex(float offset)
        {
            var idx = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    // Finds the item whose span contains the leading edge of the view.
                    idx = _GetIndex(-offset, 0, _rgSize.Count - 1);
                    break;
                case UIScrollView.Movement.Horizontal:
                    idx = _GetIndex(offset, 0, _rgSize.Count - 1);
                    break;
            }
            return idx;
        }

        /// <summary>
        /// Gets the ending index of the view container based on the current view offset
        /// </summary>
        private int _GetEndIndex(float offset)
        {
            var idx = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                    // Finds the item whose span contains the trailing edge, one view length past
                    // the leading edge.
                    idx = _GetIndex(ViewSize.y - offset, 0, _rgSize.Count - 1);
                    break;
                case UIScrollView.Movement.Horizontal:
                    idx = _GetIndex(ViewSize.x + offset, 0, _rgSize.Count - 1);
                    break;
            }
            return idx;
        }

        /// <summary>
        /// Gets the index of the item in the array at a given offset
        /// </summary>
        private int _GetIndex(float offset, int start, int end)
        {
            // Binary search over _rgSize; span bounds are inclusive. With spans 10–40, 40–80 and
            // 80–130, offset 60 returns 1. Offsets past the last span end on the empty range
            // (Count, Count-1) and return Count-1. Offsets before the first span end on (0, -1)
            // and return 0, because -1 / 2 truncates to 0.
            var idx = (start + end) / 2;
            if (start <= end)
            {
                var size = _rgSize[idx];
                if (offset < size.MinOffset)
                {
                    idx = _GetIndex(offset, start, idx - 1);
                }
                else if (offset > size.MaxOffset)
                {
                    idx = _GetIndex(offset, idx + 1, end);
                }
            }
            return idx;
        }

        /// <summary>
        /// Release the item
        /// </summary>
        private void _ReleaseItem(ICollection<IVirtualizedListItem2> items)
        {
            // Items that do not implement IDisposable are simply dropped from tracking.
            foreach (var item in items)
            {
                var disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        #endregion
    }
}

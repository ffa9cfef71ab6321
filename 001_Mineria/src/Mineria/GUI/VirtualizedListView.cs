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
    public class VirtualizedListView : DisposableMonoBehavior
    {
        public UIPanel Panel;
        public UIScrollView ScrollView;
        public UIWidget Container;
        public float LeftMargin;
        public float TopMargin;
        public float RightMargin;
        public float BottomMargin;
        public float ItemHeight;
        public float ItemWidth;
        public float BottomPadding;

        #region Helper

        private int _EndIndex;
        private IVirtualizedItemFactory _factory;
        private Vector2 _size;
        private float _viewOffset;
        private Dictionary<int, IVirtualizedListItem> _mapItems;
        private IList _rgData;
        private DisposableEvent _OnEndIndexChanged = new DisposableEvent();

        #endregion

        #region Constructor

        /// <summary>
        /// Runs when Unity constructs the component, before any inspector field is assigned, so
        /// Container is still null and _AdjustContainerSize skips its work; Data is never null
        /// after this.
        /// </summary>
        public VirtualizedListView()
        {
            _mapItems = new Dictionary<int, IVirtualizedListItem>();
            Data = new ObservableList<object>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The event fires when the <see cref="EndIndex"/> has changed
        /// </summary>
        public event Action OnEndIndexChanged
        {
            add { _OnEndIndexChanged.Register(value); }
            remove { _OnEndIndexChanged.Unregister(value); }
        }

        /// <summary>
        /// The end index in the current view.  The value of this property triggers event, so make
        /// caching this value of performance.
        /// </summary>
        public int EndIndex
        {
            get { return _EndIndex; }
        }

        /// <summary>
        /// Fires the event only on a real change, so repeated layout passes over the same range do
        /// not notify listeners.
        /// </summary>
        private void _UpdateEndIndex(int val)
        {
            if (val != _EndIndex)
            {
                _EndIndex = val;
                _OnEndIndexChanged.Invoke();
            }
        }

        /// <summary>
        /// Gets or sets the factory for the generation of view item.
        /// </summary>
        public IVirtualizedItemFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                // Items made by the previous factory are disposed and forgotten before the new one
                // is set, so no item from two factories is ever mixed in the map.
                if (_factory != value)
                {
                    if (_factory != null)
                    {
                        _ReleaseItem(_mapItems.Values);
                        _mapItems.Clear();
                    }
                    _factory = value;
                    if (_factory != null)
                    {
                        _UpdateItemInView();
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
                if (_size != value)
                {
                    _size = value;
                    _AdjustContainerSize();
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
                // Returns the scroll distance of the container from the top (vertical) or left
                // (horizontal) edge of the clip region, adding clipOffset so that dragging changes
                // the value.
                var pos = Panel.transform.InverseTransformPoint(Container.transform.position);
                var half = Panel.GetViewSize() / 2f;
                pos.x = half.x + (pos.x - Panel.baseClipRegion.x) + Panel.clipOffset.x;
                pos.y = half.y - (pos.y - Panel.baseClipRegion.y) + Panel.clipOffset.y;
                // Only one axis is returned; a list that scrolls on both axes, or on neither, is
                // measured vertically.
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
                var pos = Panel.transform.InverseTransformPoint(Container.transform.position);
                // Half the view size is the floor for the container, matching the quarter-size
                // panel layout from the class summary; the extra 10 units keep a short list from
                // filling the panel exactly.
                var size = ViewSize / 2f;
                size.y += (pos.y - Panel.baseClipRegion.y);
                size.x -= (pos.x - Panel.baseClipRegion.x);
                // Clamped at zero so a container placed far from the clip centre never gives a
                // negative size.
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
                if (_rgData != value)
                {
                    if (_rgData != null)
                    {
                        var list = _rgData as INotifyCollectionChanged;
                        if (list != null)
                            list.CollectionChanged -= _HandleCollectionChanged;
                    }
                    // Items are released on every data swap, even when the new list has the same
                    // rows, because the index-to-item map is only valid for the old list.
                    _ReleaseItem(_mapItems.Values);
                    _mapItems.Clear();
                    // A null value becomes a fresh empty list, so Count and indexing never meet a
                    // null source.
                    _rgData = (value ?? new ObservableList<object>());
                    if (_rgData != null)
                    {
                        var list = _rgData as INotifyCollectionChanged;
                        if (list != null)
                            list.CollectionChanged += _HandleCollectionChanged;
                    }
                    _AdjustContainerSize();
                }
            }
        }

        public void Reset()
        {
            // Setting null swaps in an empty list, so the container shrinks to its minimum before
            // the scroll position goes back to the start.
            Data = null;
            ScrollView.ResetPosition();
            ScrollView.RestrictWithinBounds(true);
        }

        #endregion

        #region DisposableMonoBehavior Methods

        protected override void _DisposeInternal()
        {
            _OnEndIndexChanged.Dispose();
            // Unsubscribes before clearing the reference, so the list cannot call back into a
            // disposed view.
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
        }

        private void Start()
        {
            ViewSize = new Vector2(Panel.width, Panel.height);
            // Stores the starting offset so the first Update does not treat the initial position
            // as a scroll.
            _viewOffset = _panelOffset;
        }

        private void Update()
        {
            if (!_isDisposed)
            {
                // A resize takes priority: the ViewSize setter relayouts everything, so the scroll
                // check waits for the next frame.
                if (ViewSize.y != Panel.height || ViewSize.x != Panel.width)
                {
                    ViewSize = new Vector2(Panel.width, Panel.height);
                }
                else if (_viewOffset != _panelOffset)
                {
                    // Relayout happens only when the visible index range changes, not on every
                    // pixel of scrolling. _viewOffset is updated only inside _UpdateItemInView, so
                    // small moves keep comparing against the last laid-out offset.
                    if (_GetStartIndex(_viewOffset) != _GetStartIndex(_panelOffset) || _GetEndIndex(_viewOffset) != _GetEndIndex(_panelOffset))
                    {
                        _UpdateItemInView();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handle the event when collection has changed
        /// </summary>
        private void _HandleCollectionChanged(object sender, CollectionChangedEventArgs args)
        {
            // Carry out the update on next update cycles, which gives the original
            // collection sender time to update its value instead of stilll seeing
            // the old value - it is caller's responsibility to update self contained data.
            UpdateManager.BeginInvoke(new Action(
                () => {
                    _AdjustContainerSize();
                }
             ));
        }

        /// <summary>
        /// Adjust the size of the container base on data source
        /// </summary>
        private void _AdjustContainerSize()
        {
            // Both null checks are needed: object.Equals catches a true null reference, and
            // Unity's bool conversion catches a destroyed component.
            if (!_isDisposed && !object.Equals(Container, null) && Container && _rgData != null)
            {
                switch (ScrollView.movement)
                {
                    case UIScrollView.Movement.Vertical:
                        Container.width = (int)_size.x;
                        // With ItemHeight 40, 10 rows and margins 5 + 5, the height is 410 unless
                        // the minimum panel height minus BottomPadding is larger.
                        Container.height = (int)Math.Max(_minPanelSize.y - BottomPadding, ItemHeight * _rgData.Count + TopMargin + BottomMargin);
                        break;
                    case UIScrollView.Movement.Horizontal:
                        Container.height = (int)_size.y;
                        // Horizontal lists have no BottomPadding counterpart; only the margins are
                        // added.
                        Container.width = (int)Math.Max(_minPanelSize.x, ItemWidth * _rgData.Count + LeftMargin + RightMargin);
                        break;
                }
                _UpdateItemInView();
                // Force component update
                UiRefresh.ResetAnchorsRecursive(ScrollView.gameObject);
            }
        }

        /// <summary>
        /// Update items in the view
        /// </summary>
        private void _UpdateItemInView()
        {
            // The offset is cached here, so Update compares against the last layout and not the
            // last frame.
            _viewOffset = _panelOffset;
            var other = (IVirtualizedListItem)null;
            var start = _GetStartIndex(_viewOffset);
            var end = _GetEndIndex(_viewOffset);
            _UpdateEndIndex(end);
            var remove = new List<int>();
            foreach (var index in _mapItems.Keys)
            {
                // Counts below zero or past the end are also dropped, because the data may have
                // shrunk since the last layout.
                if (index < start || index > end || index < 0 || index >= _rgData.Count)
                {
                    remove.Add(index);
                }
            }
            // Items that leave the view are kept here first and reused for rows that enter it, and
            // only the rest are disposed at the end. Rows already on screen keep their item and
            // are not redrawn with other data.
            var removedItems = new List<IVirtualizedListItem>();
            for (var i = 0; i < remove.Count; ++i)
            {
                var index = remove[i];
                removedItems.Add(_mapItems[index]);
                _mapItems.Remove(index);
            }
            for (var i = start; i <= end; ++i)
            {
                if (0 <= i && i < _rgData.Count)
                {
                    other = null;
                    if (!_mapItems.TryGetValue(i, out other))
                    {
                        if (removedItems.Count > 0)
                        {
                            other = removedItems[0];
                            removedItems.RemoveAt(0);
                        }
                        else if (_factory != null)
                        {
                            other = _factory.Create(Container.gameObject);
                            // Only new items are wired to this scroll view; reused items already
                            // carry it.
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
                        switch (ScrollView.movement)
                        {
                            case UIScrollView.Movement.Vertical:
                                // Items are centred on their slot: row 2 with ItemHeight 40 and
                                // TopMargin 5 sits at y = -(5 + 80 + 20) = -105. Y is negated
                                // because the rows run downward from the container top.
                                other.Item.transform.localPosition = new Vector3((LeftMargin - RightMargin) / 2f, (TopMargin + ItemHeight * i + ItemHeight / 2f) * -1f, 0f);
                                other.Item.height = (int)ItemHeight;
                                other.Item.width = (int)(ViewSize.x - LeftMargin - RightMargin);
                                break;
                            case UIScrollView.Movement.Horizontal:
                                other.Item.transform.localPosition = new Vector3(LeftMargin + ItemWidth * i + ItemWidth / 2f, (BottomMargin - TopMargin) / 2f, 0f);
                                other.Item.width = (int)ItemWidth;
                                other.Item.height = (int)(ViewSize.y - TopMargin - BottomMargin);
                                break;
                        }
                        // Data is set after the size and position, so the item lays out its
                        // content at its final size.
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
            // The result is floored, so the row cut off at the top edge stays in view. A zero
            // ItemHeight or ItemWidth would divide by zero.
            return ScrollView.movement != UIScrollView.Movement.Vertical
                ? (int)Math.Max(0, (offset - LeftMargin) / ItemWidth) : (int)Math.Max(0, (-offset - TopMargin) / ItemHeight);
        }

        /// <summary>
        /// Gets the ending index of the view container based on the current view offset
        /// </summary>
        private int _GetEndIndex(float offset)
        {
            // Rounding adds up to one extra row past the bottom edge. The value is capped at Count
            // - 1, so an empty list gives -1 and the fill loop does nothing.
            return ScrollView.movement != UIScrollView.Movement.Vertical
                ? (int)Math.Min(((IList)_rgData).Count - 1, Math.Round((offset + ViewSize.x) / ItemWidth))
                : (int)Math.Min(((IList)_rgData).Count - 1, Math.Round((-offset + ViewSize.y) / ItemHeight));
        }

        /// <summary>
        /// Release the item
        /// </summary>
        private void _ReleaseItem(ICollection<IVirtualizedListItem> items)
        {
            // Only items that implement IDisposable are cleaned up; the rest are simply dropped
            // from the map.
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

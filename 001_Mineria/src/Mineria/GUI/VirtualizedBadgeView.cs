/*
 * Shows a large list as a grid of recycled badge widgets inside a scroll view, keeping live
 * widgets only for the rows or columns in sight. Changes in panel size, the data list or its
 * contents recompute badges per line, badge size, margins and container size, then
 * _UpdateItemInView. That method turns the scroll offset into a start and end index, returns
 * off-screen widgets to a pool, and fills and positions the visible ones from the pool or the
 * factory. Update rebuilds on scrolling only when the visible index range changes. EndIndexChanged
 * reports the last visible index.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.Utils;
using Guid = System.Guid;
using Random = System.Random;

namespace Mineria.GUI
{
    public class VirtualizedBadgeView : DisposableMonoBehavior
    {
        /// <summary>
        /// Field initializers have already run, so the effective size and margin start as the
        /// inspector defaults. Assigning Data also subscribes to the new list, while the missing
        /// Container makes the resize a no-op.
        /// </summary>
        public VirtualizedBadgeView()
        {
            _badgeSize = BadgeSize;
            _badgeMargin = BadgeMargin;
            _badgesPerLine = 1;
            _mapItems = new Dictionary<int, IVirtualizedBadge>();
            _rgAvailable = new List<IVirtualizedBadge>();
            this.Data = new ObservableList<object>();
        }

        #region OnEndIndexChanged event

        DisposableEvent _OnEndIndexChanged = new DisposableEvent();

        public event Action OnEndIndexChanged
        {
            add
            {
                _OnEndIndexChanged.Register(value);
            }
            remove
            {
                _OnEndIndexChanged.Unregister(value);
            }
        }

        public int EndIndex
        {
            get
            {
                return _EndIndex;
            }
        }

        /// <summary>
        /// Fires only on a real change, once per layout pass at most.
        /// </summary>
        void _UpdateEndIndex(int value)
        {
            if (value != _EndIndex)
            {
                _EndIndex = value;
                _OnEndIndexChanged.Invoke();
            }
        }
        #endregion

        #region Public Fields

        /// <summary>
        /// Inspector values; _UpdateBadgeSize derives the effective _badgeSize and _badgeMargin
        /// from them.
        /// </summary>
        public Vector2 BadgeMargin = new Vector2(30, 30);
        public Vector2 BadgeSize = new Vector2(580, 600);
        public UIPanel Panel;
        public UIScrollView ScrollView;
        public UIWidget Container;
        public bool ResizeToFit;

        #endregion

        #region Public Properties

        public IVirtualizedBadgeFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if (_factory != value)
                {
                    // Old items are disposed but not pooled, and the new factory fills the view
                    // again.
                    if (_factory != null)
                    {
                        _ReleaseItem(_mapItems.Values);
                        _mapItems.Clear();
                    }
                    _factory = value;
                    if (_factory != null)
                        _UpdateItemInView();
                }
            }
        }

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
        /// Scroll distance of the container's top-left corner inside the panel clip region, along
        /// the scroll axis; the index helpers convert it to rows or columns.
        /// </summary>
        float _panelOffset
        {
            get
            {
                Vector2 clipTopLeft = Panel.transform.InverseTransformPoint(Container.transform.position);
                Vector2 dist = Panel.GetViewSize() / 2f;
                clipTopLeft.x = dist.x + (clipTopLeft.x - Panel.baseClipRegion.x) + Panel.clipOffset.x;
                clipTopLeft.y = dist.y - (clipTopLeft.y - Panel.baseClipRegion.y) + Panel.clipOffset.y;
                return ScrollView.movement != UIScrollView.Movement.Vertical ? clipTopLeft.x : clipTopLeft.y;
            }
        }

        /// <summary>
        /// Half the view size corrected for where the container sits, minus 10 units and never
        /// below 0; this is the floor for the container's length.
        /// </summary>
        Vector2 _minPanelSize
        {
            get
            {
                Vector2 clipTopLeft = Panel.transform.InverseTransformPoint(Container.transform.position);
                Vector2 dist = ViewSize / 2f;
                dist.y += (clipTopLeft.y - Panel.baseClipRegion.y);
                dist.x -= (clipTopLeft.x - Panel.baseClipRegion.x);
                dist.y = Math.Max(0, dist.y - 10);
                dist.x = Math.Max(0, dist.x - 10);
                return dist;
            }
        }

        public IList Data
        {
            get
            {
                return _rgData;
            }
            set
            {
                // Visible items are disposed and unsubscribed from the old list, and null becomes
                // a new empty list, so _rgData is not left null.
                if (_rgData != value)
                {
                    if (_rgData != null)
                    {
                        var cc = _rgData as INotifyCollectionChanged;
                        if (cc != null)
                            cc.CollectionChanged -= _HandleCollectionChanged;
                    }
                    _ReleaseItem(_mapItems.Values);
                    _mapItems.Clear();
                    _rgData = value ?? new ObservableList<object>();
                    if (_rgData != null)
                    {
                        var cc = _rgData as INotifyCollectionChanged;
                        if (cc != null)
                            cc.CollectionChanged += _HandleCollectionChanged;
                    }
                    _AdjustContainerSize();
                }
            }
        }

        #endregion

        #region Public Methods

        public void Reset()
        {
            // Goes through the Data setter, so all visible items are released and the list becomes
            // empty.
            Data = null;
            ScrollView.ResetPosition();
            ScrollView.RestrictWithinBounds(true);
        }

        public void UpdateView()
        {
            _AdjustContainerSize();
        }

        #endregion

        #region Implementation of DisposableObject

        /// <summary>
        /// Disposes both the visible items and the pooled ones.
        /// </summary>
        protected override void _DisposeInternal()
        {
            _OnEndIndexChanged.Dispose();
            if (_rgData != null)
            {
                var inc = _rgData as INotifyCollectionChanged;
                if (inc != null)
                    inc.CollectionChanged -= _HandleCollectionChanged;
                _rgData = null;
            }
            if (_mapItems != null)
            {
                _ReleaseItem(_mapItems.Values);
                _mapItems.Clear();
            }
            if (_rgAvailable != null)
            {
                _ReleaseItem(_rgAvailable);
                _rgAvailable.Clear();
            }
        }

        #endregion

        #region MonoBehavior implementation

        void Start()
        {
            ViewSize = new Vector2(Panel.width, Panel.height);
            _viewOffset = _panelOffset;
        }

        void Update()
        {
            if (_isDisposed)
                return;

            var SizeTemp = ViewSize;
            // A size change comes first, because it recomputes everything.
            if (SizeTemp.y != Panel.height || ViewSize.x != Panel.width)
            {
                ViewSize = new Vector2(Panel.width, Panel.height);
            }
            else if (_viewOffset != _panelOffset && (_GetStartIndex(_viewOffset) != _GetStartIndex(_panelOffset) || _GetEndIndex(_viewOffset) != _GetEndIndex(_panelOffset)))
            {
                // Small scrolls that stay within the same index range cause no rebuild.
                _UpdateItemInView();
            }
        }

        #endregion

        #region Event Handling

        void _HandleCollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            // The resize is handed to UpdateManager.BeginInvoke instead of running inside the
            // collection event.
            UpdateManager.BeginInvoke(() =>
            {
                _AdjustContainerSize();
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fits badges on the cross axis. With a view width of 1280, margin 30 and size 580:
        /// (1280-30)/610 gives 2 per line. ResizeToFit stretches the size to 1250/2-30 = 595;
        /// otherwise the margin spreads to (1280-1160)/3 = 40.
        /// </summary>
        void _UpdateBadgeSize()
        {
            _badgeSize = BadgeSize;
            _badgeMargin = BadgeMargin;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                {
                    // Max(1, ...) keeps at least one badge per line, so the later divisions by
                    // _badgesPerLine cannot divide by zero.
                    int newBadgesPerLine = Math.Max(1, (int)((ViewSize.x - _badgeMargin.x) / (_badgeMargin.x + _badgeSize.x)));
                    if (ResizeToFit)
                    {
                        _badgeSize.x = ((ViewSize.x - _badgeMargin.x) / newBadgesPerLine) - _badgeMargin.x;
                    }
                    else
                    {
                        _badgeMargin.x = (ViewSize.x - (_badgeSize.x * newBadgesPerLine)) / (newBadgesPerLine + 1);
                    }
                    _badgesPerLine = newBadgesPerLine;
                    break;
                }
                case UIScrollView.Movement.Horizontal:
                {
                    int newBadgesPerLine = Math.Max(1, (int)((ViewSize.y - _badgeMargin.y) / (_badgeMargin.y + _badgeSize.y)));
                    if (ResizeToFit)
                    {
                        _badgeSize.y = ((ViewSize.y - _badgeMargin.y) / newBadgesPerLine) - _badgeMargin.y;
                    }
                    else
                    {
                        _badgeMargin.y = (ViewSize.y - (_badgeSize.y * newBadgesPerLine)) / (newBadgesPerLine + 1);
                    }
                    _badgesPerLine = newBadgesPerLine;
                    break;
                }
            }
        }

        void _AdjustContainerSize()
        {
            // The first test catches a plain null reference and the second a destroyed Unity
            // object.
            if (!_isDisposed && !object.Equals(Container, null) && Container && _rgData != null)
            {
                _UpdateBadgeSize();
                switch (ScrollView.movement)
                {
                    case UIScrollView.Movement.Vertical:
                    {
                        Container.width = (int)_size.x;
                        // Lines times pitch plus a trailing margin: 5 items at 2 per line give
                        // ceil(2.5) = 3 rows, and 630*3+30 = 1920.
                        Container.height = (int)Math.Max(_minPanelSize.y, (_badgeSize.y + _badgeMargin.y) *
                            Math.Ceiling((float)_rgData.Count / _badgesPerLine) + _badgeMargin.y);
                        break;
                    }
                    case UIScrollView.Movement.Horizontal:
                    {
                        Container.height = (int)_size.y;
                        Container.width = (int)Math.Max(_minPanelSize.x, (_badgeSize.x + _badgeMargin.x) *
                            Math.Ceiling((float)_rgData.Count / _badgesPerLine) + _badgeMargin.x);
                        break;
                    }
                }
                _UpdateItemInView();
                UiRefresh.ResetAnchorsRecursive(ScrollView.gameObject);
            }
        }

        void _UpdateItemInView()
        {
            // Saves the offset so Update can tell when the range has moved.
            _viewOffset = _panelOffset;
            int startIndex = _GetStartIndex(_viewOffset);
            int endIndex = _GetEndIndex(_viewOffset);
            _UpdateEndIndex(endIndex);

            var rgRemoved = new List<int>();

            foreach (var nKey in _mapItems.Keys)
            {
                // Keys outside the visible range or outside the current data bounds are recycled,
                // which also covers a list that shrank.
                if (nKey < startIndex || nKey > endIndex || nKey < 0 || nKey >= _rgData.Count)
                {
                    rgRemoved.Add(nKey);
                }
            }

            // Collected first, because the dictionary cannot change during the loop above.
            for(int i = 0; i < rgRemoved.Count; i++)
            {
                int nKey = rgRemoved[i];
                var item = _mapItems[nKey];
                // Clearing Data detaches the item's listener before it waits in the pool.
                item.Data = null;
                item.Item.gameObject.SetActive(false);
                _rgAvailable.Add(item);
                _mapItems.Remove(nKey);
            }

            for (int i = startIndex; i <= endIndex; ++i)
            {
                if (0 <= i && i < _rgData.Count)
                {
                    IVirtualizedBadge item = null;
                    if (!_mapItems.TryGetValue(i, out item))
                    {
                        // get or create from pool
                        if (_rgAvailable.Count > 0)
                        {
                            // The pool is used before the factory; with no pool item and no
                            // factory the index is skipped.
                            item = _rgAvailable[0];
                            item.Item.gameObject.SetActive(true);
                            _rgAvailable.RemoveAt(0);
                        }
                        else if (_factory != null)
                        {
                            item = _factory.Create(Container.gameObject);
                            var dsv = item.Item.gameObject.GetComponentInChildren<UIDragScrollView>();
                            // Lets drags on a new badge scroll this view.
                            if (dsv != null)
                                dsv.scrollView = ScrollView;
                        }
                        if (item != null)
                            _mapItems.Add(i, item);
                    }

                    if (item != null)
                    {
                        // Row and column in a vertical grid, swapped for horizontal scrolling. At
                        // 2 per line, index 3 is row 1, column 1.
                        int vertical = i / _badgesPerLine;
                        int horizontal = i % _badgesPerLine;
                        if (ScrollView.movement == UIScrollView.Movement.Horizontal)
                        {
                            horizontal = i / _badgesPerLine;
                            vertical = i % _badgesPerLine;
                        }

                        item.Data = _rgData[i];

                        item.Item.width = MathUtils.NextEven((int)_badgeSize.x);
                        item.Item.height = MathUtils.NextEven((int)_badgeSize.y);
                        // Positions are badge centres measured from the container's top-left, with
                        // y negated so rows go downward. With margin 40x30 and size 580x600, index
                        // 3 lands at (950, -960).
                        item.Item.transform.localPosition = new Vector3(
                            _badgeMargin.x + 
                            _badgeSize.x/2f + (_badgeMargin.x + _badgeSize.x) * horizontal,
                            (
                                _badgeMargin.y + 
                                _badgeSize.y/2f + (_badgeMargin.y + _badgeSize.y) * vertical
                            ) * -1, 0);

                        UiRefresh.ResetAnchorsRecursive(item.Item.gameObject);
                        UiRefresh.SnapToPixels(item.Item.transform);
                    }
                }
            }
        }

        int _GetStartIndex(float offset)
        {
            int startIndex = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                {
                    // Whole rows scrolled past, times badges per line. The cast applies before the
                    // multiply: an offset of -1300 with pitch 630 gives 2 rows, so index 4.
                    startIndex = (int)Math.Max(0, -offset / (_badgeSize.y + _badgeMargin.y)) * _badgesPerLine;
                    break;
                }
                case UIScrollView.Movement.Horizontal:
                {
                    startIndex = (int)Math.Max(0, offset / (_badgeSize.x + _badgeMargin.x)) * _badgesPerLine;
                    break;
                }
            }
            return startIndex;
        }

        int _GetEndIndex(float offset)
        {
            int endIndex = 0;
            switch (ScrollView.movement)
            {
                case UIScrollView.Movement.Vertical:
                {
                    // Rounds the rows reaching past the view's far edge plus half a badge, then
                    // caps at the last item. With offset -1300, height 1000 and pitch 630:
                    // round(4.13) = 4, and 4*2-1 = 7. Empty data gives -1, so no item is laid out.
                    endIndex = (int)Math.Min(_rgData.Count - 1, Math.Round((-offset + ViewSize.y + _badgeSize.y / 2) / (_badgeSize.y + _badgeMargin.y)) * _badgesPerLine - 1);
                    break;
                }
                case UIScrollView.Movement.Horizontal:
                {
                    endIndex = (int)Math.Min(_rgData.Count - 1, Math.Round((offset + ViewSize.x + _badgeSize.x / 2)/ (_badgeSize.x + _badgeMargin.x)) * _badgesPerLine - 1);
                    break;
                }
            }
            return endIndex;
        }

        /// <summary>
        /// Disposes only items that implement IDisposable, and leaves the collection itself
        /// unchanged.
        /// </summary>
        void _ReleaseItem(ICollection<IVirtualizedBadge> rgItems)
        {
            foreach (var item in rgItems)
            {
                var disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Maps each data index to the badge showing it; only visible indices have entries.
        /// </summary>
        Dictionary<int, IVirtualizedBadge> _mapItems;
        /// <summary>
        /// Deactivated badges waiting for reuse.
        /// </summary>
        List<IVirtualizedBadge> _rgAvailable;
        IList _rgData;
        int _EndIndex;
        IVirtualizedBadgeFactory _factory;
        Vector2 _size;
        /// <summary>
        /// Offset used by the last layout, compared against the live offset in Update.
        /// </summary>
        float _viewOffset;

        /// <summary>
        /// Effective size and margin after fitting; BadgeSize and BadgeMargin stay as entered.
        /// </summary>
        Vector2 _badgeSize;
        Vector2 _badgeMargin;
        int _badgesPerLine;

        #endregion
    }
}

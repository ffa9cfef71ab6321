/*
 * Base for list rows that show one data object on a widget. Setting Data moves the property-change
 * listener from the old object to the new one and refreshes the row, and every later property
 * change on the object refreshes it again. Index and Total call _UpdateButton when they change.
 * Subclasses also measure the row and report its width and height.
 */
using System;
using UnityEngine;
using Mineria.Data;

namespace Mineria.GUI
{
    public abstract class VirtualizedListItem2Base : UIControl, IVirtualizedListItem2
    {
        #region Public Properties

        public UIWidget Item
        {
            get
            {
                return _widget;
            }
        }

        public object Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Object != is reference equality, so assigning the same boxed value again still
                // counts as a change.
                if (_data != value)
                {
                    // The old listener is detached before the field changes, because afterwards
                    // the old object can no longer be reached.
                    _DetachEventListener();
                    _data = value;
                    _AttachEventListener();
                    _UpdateItem();
                }
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    _UpdateButton();
                }
            }
        }

        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                if (_total != value)
                {
                    _total = value;
                    _UpdateButton();
                }
            }
        }

        public abstract void MeasureSize(object oi);

        public abstract int Width { get; set; }

        public abstract int Height { get; set; }
        #endregion

        #region Protected Methods

        protected abstract void _UpdateButton();

        protected abstract void _UpdateItem();

        #endregion

        #region Implementation of DisposableObject

        protected override void _DisposeInternal()
        {
            // Goes through the Data setter so the listener on the current object is removed before
            // disposal.
            this.Data = null;
            base._DisposeInternal();
        }

        #endregion

        #region Private Methods

        protected void _AttachEventListener()
        {
            // Only ObservableEntity data is watched; any other object is shown once and not
            // refreshed.
            var opne = _data as ObservableEntity;
            if (opne != null)
                opne.PropertyChanged += _HandlePropertyChanged;
        }

        protected void _DetachEventListener()
        {
            var opne = _data as ObservableEntity;
            if (opne != null)
                opne.PropertyChanged -= _HandlePropertyChanged;
        }

        protected void _HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _UpdateItem();
        }

        #endregion

        #region Private Fields

        UIWidget _widget;
        object _data;
        int _index;
        int _total;

        #endregion

        public VirtualizedListItem2Base(string eid, GameObject go) : base(eid, go)
        {
            // Taken from the row's UI object once, at construction; Item returns null if that
            // object has no UIWidget.
            _widget = UIObject.GetComponent<UIWidget>();
        }
    }
}

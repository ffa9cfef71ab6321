/*
 * Base for list rows that show one data object on a widget. Setting Data swaps the property-change
 * subscription to the new object and redraws the row through _UpdateItem, which also runs on each
 * later change. Index and Total call _UpdateButton when their values actually change.
 */
using System;
using UnityEngine;
using Mineria.Data;

namespace Mineria.GUI
{
    public abstract class VirtualizedListItemBase : UIControl, IVirtualizedListItem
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
                // Reference comparison: only a different object, or a distinct box around the same
                // value, triggers a refresh.
                if (_data != value)
                {
                    // Detaching comes first, while _data still points at the old object.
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
                    // Runs only on a real change, so setting the same index again does no work.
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

        #endregion

        #region Protected Methods

        protected abstract void _UpdateButton();

        protected abstract void _UpdateItem();

        #endregion

        #region Implementation of DisposableObject

        protected override void _DisposeInternal()
        {
            // Clearing Data through its setter drops the subscription to the current object before
            // the base disposal.
            this.Data = null;
            base._DisposeInternal();
        }

        #endregion

        #region Private Methods

        protected void _AttachEventListener()
        {
            // Data that is not an ObservableEntity is drawn once and never refreshed.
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
        UIButton _button;
        object _data;
        int _index;
        int _total;

        #endregion

        public VirtualizedListItemBase(string eid, GameObject go) : base(eid, go)
        {
            // Read from the row's UI object at construction; Item is null if no UIWidget is found
            // there.
            _widget = UIObject.GetComponent<UIWidget>();
        }
    }
}

/*
 * Event data that holds a change action and the lists of new and old items, as public fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mineria.Data
{
    public class CollectionChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedAction Action;
        public IList NewItems;
        public IList OldItems;
    }
}

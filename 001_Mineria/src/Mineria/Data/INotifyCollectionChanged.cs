/*
 * Exposes a CollectionChanged event, typed with the generic EventHandler from System, that carries
 * CollectionChangedEventArgs.
 */
using System;

namespace Mineria.Data {

    public interface INotifyCollectionChanged {        
        event EventHandler<CollectionChangedEventArgs> CollectionChanged;        
    }

}

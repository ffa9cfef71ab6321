/*
 * Factory that builds an IVirtualizedListItem from a given Unity GameObject.
 */
using UnityEngine;

namespace Mineria.GUI {
    public interface IVirtualizedItemFactory {
        IVirtualizedListItem Create(GameObject gameObject);
    }
}

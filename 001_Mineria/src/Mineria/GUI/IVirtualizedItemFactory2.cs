using UnityEngine;

namespace Mineria.GUI {
    /// <summary>
    /// Virtualized list item factory for items listed in a grid.
    /// </summary>
    public interface IVirtualizedItemFactory2 {
        /// <summary>
        /// The grid variant of IVirtualizedItemFactory. It returns IVirtualizedListItem2, which
        /// carries Width and Height.
        /// </summary>
        IVirtualizedListItem2 Create(GameObject gameObject);
    }
}

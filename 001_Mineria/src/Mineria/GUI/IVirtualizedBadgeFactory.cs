/*
 * Factory that builds an IVirtualizedBadge from a given Unity GameObject.
 */
using UnityEngine;

namespace Mineria.GUI {

    public interface IVirtualizedBadgeFactory {
        IVirtualizedBadge Create(GameObject gameObject);
    }

}

using UnityEngine;

namespace Mineria.GUI {
    /// <summary>
    /// A badge stuck to the items of the virtualized list.
    /// </summary>
    public interface IVirtualizedBadge {
        /// <summary>
        /// Data is assigned from outside, so a badge should refresh its display whenever Data is
        /// set.
        /// </summary>
        UIWidget Item {  get;  }
        object Data {  get; set; }
    }

}

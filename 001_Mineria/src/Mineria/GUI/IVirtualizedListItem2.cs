using UnityEngine;

namespace Mineria.GUI {
    /// <summary>
    /// The grid list item. Unlike IVirtualizedListItem, it also stores its own size.
    /// </summary>
    public interface IVirtualizedListItem2 {
        UIWidget Item {  get;  }
        object Data {  get; set; }
        int Index {  get; set; }
        int Total {  get; set; }
        /// <summary>
        /// Width and Height are written by MeasureSize and are also publicly settable. Read them
        /// only after a measure or an explicit set.
        /// </summary>
        int Width {  get; set; }
        int Height {  get; set; }

        /// <summary>
        /// Measures the size of the item and store it to the <see cref="Width"/> and <see cref="Height"/> properties.
        /// </summary>
        /// <param name="data">Data.</param>
        void MeasureSize(object data);
    }
}

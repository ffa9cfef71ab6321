/*
 * List item contract: a UIWidget plus settable data, index and total count.
 */
using UnityEngine;

namespace Mineria.GUI {
    public interface IVirtualizedListItem {
        UIWidget Item {  get;  }
        object Data {  get; set; }
        int Index {  get; set; }
        int Total {  get; set; }
    }
}

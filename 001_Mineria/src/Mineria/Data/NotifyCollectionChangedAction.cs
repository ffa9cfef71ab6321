/*
 * Four kinds of collection change: add, remove, move and replace.
 */
namespace Mineria.Data {

    public enum NotifyCollectionChangedAction {
        Add,
        Remove,
        Move,
        Replace,
    }

}

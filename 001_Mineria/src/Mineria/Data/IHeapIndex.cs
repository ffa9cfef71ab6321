namespace Mineria.Data {
    /// <summary>
    /// Interface for object tracking it's index in a list.
    /// </summary>
    public interface IHeapIndex {
        /// <summary>
        /// Gets or sets the heap index.
        /// </summary>
        /// <value>The index.</value>
        int HeapIndex {  get; set;  }
    }

}

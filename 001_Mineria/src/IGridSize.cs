/// <summary>
/// Exposes a grid's column and row counts.
/// </summary>
public interface IGridSize {
    int Columns { get; }
    int Rows { get; }
}

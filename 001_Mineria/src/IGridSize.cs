/// <summary>
/// Grid of Columns by Rows with a cell membership test and an int value per cell.
/// </summary>
public interface IGridSize {
    int Columns { get; }
    int Rows { get; }
    bool HasCell(int x, int y);
    int GetCellValue(int x, int y);
}

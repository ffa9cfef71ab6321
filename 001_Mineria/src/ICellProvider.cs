/// <summary>
/// Contract for looking up a GridCell by integer x and y coordinates.
/// </summary>
public interface ICellProvider {
    GridCell GetCell(int x, int y);
}

/// <summary>
/// Stores a width-by-height grid of bytes in one row-major array and reads cell (x, y) at y *
/// columns + x. Reads outside what MathUtils.IsInBounds accepts return 0, and writes there are
/// dropped. HasCell and GetCellValue treat 255 as an empty cell. The copy constructor duplicates
/// another grid's cells, and disposal releases the array.
/// </summary>
public sealed class ByteGrid : Mineria.Data.DisposableObject, IGridSize {
    private byte[] cells;
    private int columnCount;
    private int rowCount;

    public ByteGrid(int width, int height) {
        columnCount = width;
        rowCount = height;
        cells = new byte[columnCount * rowCount];
    }

    public ByteGrid(ByteGrid mask) {
        columnCount = mask.columnCount;
        rowCount = mask.rowCount;
        cells = new byte[mask.cells.Length];
        // Copies into a new array, so later writes to either grid stay separate.
        System.Array.Copy(mask.cells, cells, mask.cells.Length);
    }

    [System.Runtime.CompilerServices.IndexerName("jqp")]
    public byte this[int indexX, int indexY] {
        get {
            byte r = 0;
            if (MathUtils.IsInBounds(indexX, indexY, columnCount, rowCount)) {
                // Example: on a 4-column grid, (1, 2) maps to index 2 * 4 + 1 = 9.
                r = cells[indexY * columnCount + indexX];
            }
            return r;
        }
        set {
            if (MathUtils.IsInBounds(indexX, indexY, columnCount, rowCount)) {
                cells[indexY * columnCount + indexX] = value;
            }
        }
    }

    public void Clear() {
        System.Array.Clear(cells, 0, cells.Length);
    }

    public bool HasCell(int indexX, int indexY) {
        bool r = false;
        if (MathUtils.IsInBounds(indexX, indexY, columnCount, rowCount)) {
            r = cells[indexY * columnCount + indexX] != 255;
        }
        return r;
    }

    public int GetCellValue(int indexX, int indexY) {
        int r;
        if (HasCell(indexX, indexY)) {
            r = cells[indexY * columnCount + indexX];
        }
        else {
            // Out-of-range cells and cells holding 255 both report 255, so a caller cannot tell
            // them apart from this value alone.
            r = 255;
        }
        return r;
    }

    public IRankable GetRegion(int indexX, int indexY) {
        return null;
    }

    public int Columns {
        get {
            return columnCount;
        }
    }

    public int Rows {
        get {
            return rowCount;
        }
    }

    protected override void _DisposeInternal() {
        cells = null;
    }
}

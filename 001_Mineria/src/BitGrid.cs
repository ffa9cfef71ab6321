/*
 * Stores a width-by-height grid of booleans in one BitArray, row-major at index y * width + x,
 * where a set bit marks a blocked cell. The indexer and IsWalkable accept any coordinate.
 * Out-of-range reads return false and out-of-range writes are ignored. GetTile and the IGridSize
 * members turn the bits into 0 for walkable and 255 for blocked.
 */
using Mineria.Data;

public sealed class BitGrid: DisposableObject, IGridSize {
	private System.Collections.BitArray _board;
	private int _width;
	private int _height;
	public BitGrid(int width, int height) {
		this._width = width;
		this._height = height;
		this._board = new System.Collections.BitArray( this._width * this._height );
	}
	public BitGrid(BitGrid copy) {
		_width = copy._width;
		_height = copy._height;
		_board = new System.Collections.BitArray( copy._board );
	}
	/// <summary>
	/// map is read in the same row-major order, so any positive entry becomes a blocked cell. For
	/// example, with width 3, map[4] sets cell (1,1). map must hold at least width * height
	/// entries.
	/// </summary>
	public static BitGrid FromValues(int width, int height, int[] map) {
		BitGrid b = new BitGrid( width, height );
		for( int i = 0; i < width; ++i ) {
			for( int j = 0; j < height; ++j ) {
				b[i, j] = map[j * width + i] > 0;
			}
		}
		return b;
	}

	public bool this[int x, int y] {
		get {
			bool res = false;
			if( MathUtils.IsInBounds( x, y, _width, _height ) ) {
				res = _board[y * _width + x];
			}
			return res;
		}

		set {
			if( MathUtils.IsInBounds( x, y, _width, _height ) ) {
				_board[y * _width + x] = value;
			}
		}
	}

	public void Clear() {
		_board.SetAll( false );
	}

	public bool IsWalkable(int x, int y) {
		bool res = false;
		if( MathUtils.IsInBounds( x, y, _width, _height ) ) {
			res = !_board[y * _width + x];
		}
		return res;
	}

	public int GetTile(int x, int y) {
		// An out-of-range cell is not walkable, so it reports 255 like a blocked one.
		return IsWalkable( x, y ) ? 0 : byte.MaxValue;
	}

	bool IGridSize.HasCell(int x, int y) {
		return IsWalkable( x, y );
	}

	int IGridSize.GetCellValue(int x, int y) {
		return GetTile( x, y );
	}

	public IRankable GetGridPathfinder(int x, int y) {
		return null;
	}

	public int Columns {
		get {
			return _width;
		}
	}

	public int Rows {
		get {
			return _height;
		}
	}

	protected override void _DisposeInternal() {
		_board = null;
	}
}

/*
 * Builds one flat mesh in the XZ plane with one quad for each cell of a width-by-height grid, and
 * textures each quad from a cell of a rows-by-columns texture atlas. Callers place Tile objects in
 * the exposed Tiles array. UpdateTileMap writes vertex and UV data only for tiles that are
 * non-null and dirty, then clears their flag. The first UpdateTileMap call allocates the buffers,
 * writes the triangle indices, creates the Mesh on a child GameObject and assigns the material.
 * Later calls push the edited vertex and UV arrays into that same mesh. Disposing destroys the
 * GameObject and drops the buffers.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

namespace Mineria.GUI
{
    public class TileMap : DisposableObject
    {
        private Material _matTile;
        /// <summary>
        /// Size of the atlas grid in the material's texture. A TileID indexes cells of this grid.
        /// </summary>
        private int _matRows;
        private int _matColumns;
        /// <summary>
        /// World-space size of one grid cell along X (width) and Z (height).
        /// </summary>
        private float _tileWidth;
        private float _tileHeight;

        /// <summary>
        /// Only stores the sizes and creates the child object; no mesh exists until the first
        /// UpdateTileMap call. Every entry of the Tiles array starts null.
        /// </summary>
        public TileMap(Transform parent, Material rendermat, int rows, int columns, int mapWidth, int mapHeight, float tileWidth, float tileHeight)
        {
            _matTile = rendermat;
            _matRows = rows;
            _matColumns = columns;
            _mapWidth = mapWidth;
            _mapHeight = mapHeight;
            _tileWidth = tileWidth;
            _tileHeight = tileHeight;
            // Indexed [x, y], with x below mapWidth and y below mapHeight.
            _mapTiles = new Tile[_mapWidth, _mapHeight];
            _fInitialized = false;
            _goTile = new GameObject(StringTable.Get2(1990702403));
            _goTile.transform.parent = parent;
        }

        public GameObject TileObject
        {
            get
            {
                return _goTile;
            }
        }

        public int Width
        {
            get
            {
                return _mapWidth;
            }
        }

        public int Height
        {
            get
            {
                return _mapHeight;
            }
        }

        public Tile[,] Tiles
        {
            get
            {
                return _mapTiles;
            }
        }

        /// <summary>
        /// Reading this property adds a MeshRenderer when the object has none, so it has a side
        /// effect.
        /// </summary>
        public MeshRenderer Renderer
        {
            get
            {
                MeshRenderer _renderer = _goTile.GetComponent<MeshRenderer>();
                if (_renderer == null)
                {
                    _renderer = _goTile.AddComponent<MeshRenderer>();
                }
                return _renderer;
            }
        }
   
        protected override void _DisposeInternal()
        {
            ReferenceUtil.DestroyAndClear(ref _goTile);
            _mapTiles = null;
            _rgVertex = null;
            _rgUV = null;
            _rgTriangle = null;
            _mapTiles = null;
        }

        public void UpdateTileMap()
        {
            UpdateTileMap(false);
        }

        /// <summary>
        /// _matTile must have a mainTexture, because its pixel size is read below. With
        /// calculateNormals false, the mesh gets no normals from this method.
        /// </summary>
        public void UpdateTileMap(bool calculateNormals)
        {
            if (!_fInitialized)
            {
                // Each cell gets 4 vertices, 4 UVs and 6 triangle indices. Cell i = x * mapHeight
                // + y, so its vertices start at 4 * i, the same order the tile loop below uses.
                _rgVertex = new Vector3[_mapWidth * _mapHeight * 4];
                _rgTriangle = new int[_mapWidth * _mapHeight * 6];
                _rgUV = new Vector2[_mapWidth * _mapHeight * 4];

                // Every tile's indices are written here, so a tile placed after this call is drawn
                // once it is dirty. The order 0,2,1 and 2,3,1 makes recalculated normals face +Y.
                for (int i = 0; i < _mapWidth * _mapHeight; i++)
                {
                    _rgTriangle[i * 6] = i * 4;
                    _rgTriangle[i * 6 + 1] = i * 4 + 2;
                    _rgTriangle[i * 6 + 2] = i * 4 + 1;
                    _rgTriangle[i * 6 + 3] = i * 4 + 2;
                    _rgTriangle[i * 6 + 4] = i * 4 + 3;
                    _rgTriangle[i * 6 + 5] = i * 4 + 1;
                }
            }
            
            int x, y;

            // One texel expressed in UV units, used below to pull some UV corners one texel in
            // from the atlas cell's edges.
            float oneW = 1.0f / _matTile.mainTexture.width;
            float oneH = 1.0f / _matTile.mainTexture.height;

            // Only non-null, dirty tiles are rewritten; every other cell keeps its earlier data.
            // Cells that never held a tile keep the zero vectors from allocation, so their two
            // triangles collapse to a point at the origin.
            for (x = 0; x < _mapWidth; x++)
            {
                for (y = 0; y < _mapHeight; y++)
                {
                    if (_mapTiles[x, y] != null && _mapTiles[x, y].IsDirty)
                    {
                        Vector2 offset = _mapTiles[x, y].Offset;

                        // The quads lie flat, so the tile's Offset.y moves the quad along world Z.
                        Vector3 translate = new Vector3(offset.x, 0f, _mapTiles[x, y].Offset.y);

                        // Corners are 0 (x, y), 1 (x+1, y), 2 (x, y+1) and 3 (x+1, y+1), with the
                        // grid centred on the origin: for mapWidth 4 and tileWidth 1, column 0
                        // spans X from -2 to -1. The Scale term moves every corner inward by (1 -
                        // Scale) of a tile on both axes, so Scale 0.75 leaves a quad 0.5 wide and
                        // Scale 1 leaves it full size.
                        _rgVertex[(x * _mapHeight + y) * 4] = new Vector3(_tileWidth * (x - _mapWidth / 2f), 0f, _tileHeight * (y - _mapHeight / 2f)) + translate + new Vector3(_tileWidth, 0, _tileHeight) * (1f - _mapTiles[x, y].Scale);
                        _rgVertex[(x * _mapHeight + y) * 4 + 1] = new Vector3(_tileWidth * (x + 1 - _mapWidth / 2f), 0, _tileHeight * (y - _mapHeight / 2f)) + translate + new Vector3(_tileWidth * -1f, 0, _tileHeight) * (1 - _mapTiles[x, y].Scale);
                        _rgVertex[(x * _mapHeight + y) * 4 + 2] = new Vector3(_tileWidth * (x - _mapWidth / 2f), 0, _tileHeight * (y + 1 - _mapHeight / 2f)) + translate + new Vector3(_tileWidth, 0, _tileHeight * -1f) * (1 - _mapTiles[x, y].Scale);
                        _rgVertex[(x * _mapHeight + y) * 4 + 3] = new Vector3(_tileWidth * (x + 1 - _mapWidth / 2f), 0, _tileHeight * (y + 1 - _mapHeight / 2f)) + translate + new Vector3(_tileWidth * -1f, 0, _tileHeight * -1f) * (1 - _mapTiles[x, y].Scale);
                        
                        int row = 0, col = 0;

                        // An ID outside the atlas falls back to cell 0, 0. Here "row" selects the
                        // U column and "col" selects the V band: with 8 columns, TileID 10 gives
                        // row 2 and col 1, so U runs from 2/8 to 3/8.
                        if (_mapTiles[x, y].TileID < _matRows * _matColumns)
                        {
                            col = _mapTiles[x, y].TileID / _matColumns;
                            row =  _mapTiles[x, y].TileID % _matColumns;
                        }

                        Vector2 uvPos1;
                        Vector2 uvPos2; 
                        Vector2 uvPos3;
                        Vector2 uvPos4;

                        // Each case gives the same four atlas corners to different uvPos slots.
                        // The default, which covers no rotation, gives uvPos1 to uvPos4 in
                        // vertex-corner order.
                        switch (_mapTiles[x, y].Rotation)
                        {
                            case Tile.ROTATION.ClockWise_90:
                                {
                                    uvPos2 = new Vector2((float)row / (float)_matColumns + oneW, (float)col / (float)_matRows + oneH);
                                    uvPos4 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)col / (float)_matRows);
                                    uvPos1 = new Vector2((float)row / (float)_matColumns, (float)(col + 1) / (float)_matRows - oneH);
                                    uvPos3 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)(col + 1) / (float)_matRows - oneH);
                                    break;
                                }
                            case Tile.ROTATION.ClockWise_180:
                                {
                                    uvPos4 = new Vector2((float)row / (float)_matColumns + oneW, (float)col / (float)_matRows + oneH);
                                    uvPos3 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)col / (float)_matRows);
                                    uvPos2 = new Vector2((float)row / (float)_matColumns, (float)(col + 1) / (float)_matRows - oneH);
                                    uvPos1 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)(col + 1) / (float)_matRows - oneH);
                                    break;
                                }
                            case Tile.ROTATION.ClockWise_270:
                                {
                                    uvPos3 = new Vector2((float)row / (float)_matColumns + oneW, (float)col / (float)_matRows + oneH);
                                    uvPos1 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)col / (float)_matRows);
                                    uvPos4 = new Vector2((float)row / (float)_matColumns, (float)(col + 1) / (float)_matRows - oneH);
                                    uvPos2 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)(col + 1) / (float)_matRows - oneH);
                                    break;
                                }
                            default:
                                {
                                    uvPos1 = new Vector2((float)row / (float)_matColumns + oneW, (float)col / (float)_matRows + oneH);
                                    uvPos2 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)col / (float)_matRows);
                                    uvPos3 = new Vector2((float)row / (float)_matColumns, (float)(col + 1) / (float)_matRows - oneH);
                                    uvPos4 = new Vector2((float)(row + 1) / (float)_matColumns - oneW, (float)(col + 1) / (float)_matRows - oneH);
                                    break;
                                }
                        }
                            
                        // flip y-axis and/or x-axis.
                        if (_mapTiles[x, y].FlipX)
                        {
                            if (_mapTiles[x, y].FlipY)
                            {
                                // With both flips set the slots are reversed, which matches a
                                // 180-degree turn. FlipX alone swaps corners within each pair (0
                                // with 1, 2 with 3) to mirror U. FlipY alone swaps the pair (0, 1)
                                // with (2, 3) to mirror V.
                                _rgUV[(x * _mapHeight + y) * 4] = uvPos4;
                                _rgUV[(x * _mapHeight + y) * 4 + 1] = uvPos3;
                                _rgUV[(x * _mapHeight + y) * 4 + 2] = uvPos2;
                                _rgUV[(x * _mapHeight + y) * 4 + 3] = uvPos1;
                            }
                            else
                            {
                                _rgUV[(x * _mapHeight + y) * 4] = uvPos2;
                                _rgUV[(x * _mapHeight + y) * 4 + 1] = uvPos1;
                                _rgUV[(x * _mapHeight + y) * 4 + 2] = uvPos4;
                                _rgUV[(x * _mapHeight + y) * 4 + 3] = uvPos3;
                            }
                        }
                        else
                        {
                            if (_mapTiles[x, y].FlipY)
                            {
                                _rgUV[(x * _mapHeight + y) * 4] = uvPos3;
                                _rgUV[(x * _mapHeight + y) * 4 + 1] = uvPos4;
                                _rgUV[(x * _mapHeight + y) * 4 + 2] = uvPos1;
                                _rgUV[(x * _mapHeight + y) * 4 + 3] = uvPos2;
                            }
                            else
                            {
                                _rgUV[(x * _mapHeight + y) * 4] = uvPos1;
                                _rgUV[(x * _mapHeight + y) * 4 + 1] = uvPos2;
                                _rgUV[(x * _mapHeight + y) * 4 + 2] = uvPos3;
                                _rgUV[(x * _mapHeight + y) * 4 + 3] = uvPos4;
                            }                            
                        }

                        // After this the tile is skipped on later calls until it is marked dirty
                        // again.
                        _mapTiles[x, y].ClearDirtyFlag();
                    }
                } 
            }

            if (!_fInitialized)
            {
                MeshFilter _filter = _goTile.GetComponent<MeshFilter>();

                if (_filter == null)
                    _filter = _goTile.AddComponent<MeshFilter>();

                // Vertices are set before triangles, because Unity checks that triangle indices
                // refer to existing vertices.
                Mesh mesh = new Mesh();
                mesh.vertices = _rgVertex;
                mesh.uv = _rgUV;
                mesh.triangles = _rgTriangle;
                _filter.mesh = mesh;

                if (calculateNormals)
                {
                    _filter.mesh.RecalculateNormals();
                }

                // This is the only place the material is set. The renderer, added by the property
                // if missing, draws the mesh from this call on.
                Renderer.sharedMaterial = _matTile;
                _fInitialized = true;
            }
            else
            {
                // Later calls reuse the mesh created above. The triangles stay as they are because
                // the grid size is fixed. The arrays are assigned again so that the mesh picks up
                // the edits made to _rgVertex and _rgUV.
                MeshFilter _filter = _goTile.GetComponent<MeshFilter>();
                _filter.mesh.uv = _rgUV;
                _filter.mesh.vertices = _rgVertex;

                if (calculateNormals) 
                    _filter.mesh.RecalculateNormals();
            }
        }

        /// <summary>
        /// Set after the first mesh build; it decides whether a call builds the mesh or updates it.
        /// </summary>
        private bool _fInitialized;
        private Vector3[] _rgVertex;
        private Vector2[] _rgUV;
        private int[] _rgTriangle;
        private GameObject _goTile;
        private int _mapWidth;
        private int _mapHeight;
        private Tile[,] _mapTiles;
    }
}

/*
 * Shows a selection marker made of two child circles scaled to a tile footprint, with the outer
 * circle spun continuously, plus an optional tile grid whose tiles reflect a valid or invalid
 * placement. Init must run first because the Size setter and Update use the circles it finds. Size
 * and IsGridVisible rebuild the grid only when their value changes, while IsValid refreshes it on
 * every assignment.
 */
using Mineria.GUI;
using UnityEngine;

namespace SH.GUI.Control
{
    public class SelectionRing 
        : MonoBehaviour
    {
        #region Fields

        public int MillisecondsPerCircle = 1000;

        public Material Grid;

        #endregion Fields

        #region Properties

        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                if (_size != value)
                {
                    _size = value;

                    // Example: size 2 gives 2 × TileSize × 1.2 on X and Y; Z stays at 1.2.
                    Vector3 scale = new Vector3(
                        _size * CoordinateConverter.TileSize,
                        _size * CoordinateConverter.TileSize,
                        1.0f) * 1.2f;

                    _circleInner.transform.localScale = scale;
                    _circleOuter.transform.localScale = scale;
                    _UpdateTiles();
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;

                _UpdateTiles();
            }
        }

        public bool IsGridVisible
        {
            get
            {
                return _isGridVisible;
            }
            set
            {
                if (_isGridVisible != value)
                {
                    _isGridVisible = value;
                    _UpdateTiles();
                }
            }
        }

        public TileMap Tiles;

        #endregion Properties

        #region Methods

        public void Init()
        {
            _circleInner = this.FindChildByName("Circle.A");

            _circleOuter = this.FindChildByName("Circle.B");

            _circleInner.renderer.sortingLayerName = "GUI.Selection";
            _circleOuter.renderer.sortingLayerName = "GUI.Selection";
        }

        private void Update()
        {
            // Degrees through the current turn. With 1000 ms per circle and Time.time 1.25 s, 1250
            // % 1000 = 250, giving 90 degrees.
            int vAngle = (int)Mathf.Ceil(((Mathf.CeilToInt(Time.time * 1000) % MillisecondsPerCircle) / (float)MillisecondsPerCircle) * 360.0f);

            _circleOuter.transform.localRotation = Quaternion.Euler(new Vector3(90, vAngle, 0));
        }

        private void _UpdateTiles()
        {
            if (_isGridVisible)
            {
                // An existing map whose Width or Height differs from _size is destroyed so the
                // next block builds a new one.
                if (Tiles != null &&
                    (Tiles.Width != _size ||
                    Tiles.Height != _size))
                {
                    ReferenceUtil.DestroyAndClear(ref Tiles);
                }

                if (Tiles == null)
                {
                    Tiles = new TileMap(
                        this.transform,
                        Grid,
                        3,
                        4,
                        _size / 2,
                        _size / 2,
                        CoordinateConverter.TileSize * 2,
                        CoordinateConverter.TileSize * 2);
                    Tiles.TileObject.transform.localPosition = Vector3.zero;
                }

                for (int vI = 0; vI < Tiles.Width; vI++)
                {
                    for (int vJ = 0; vJ < Tiles.Height; vJ++)
                    {
                        // Empty slots get a tile object before their ID is set.
                        if (Tiles.Tiles[vI, vJ] == null)
                        {
                            Tiles.Tiles[vI, vJ] = new Mineria.GUI.Tile();
                        }
                        Tiles.Tiles[vI, vJ].TileID = (byte)(_isValid ? 0 : 3);
                    }
                }

                Tiles.UpdateTileMap();
            }
            else
            {
                // Hiding the grid destroys the map; it is rebuilt when shown again.
                ReferenceUtil.DestroyAndClear(ref Tiles);
            }
        }

        #endregion Methods

        #region Private Members

        private GameObject _circleInner;
        private GameObject _circleOuter;
        private int _size;
        private bool _isValid;
        private bool _isGridVisible;

        #endregion
    }
}

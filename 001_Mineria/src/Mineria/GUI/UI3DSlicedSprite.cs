/*
 * Lays out a three-part horizontal sprite: fixed-size left and right caps around a middle piece
 * stretched to Width pixels. The whole group is then shifted according to Align. Setting Align or
 * Width redoes the layout only when the value changes, and Start does it once. Pixel sizes are
 * turned into local units by dividing by PixelToUnits, which must be nonzero.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class UI3DSlicedSprite : MonoBehaviour
    {
        public enum HorizontalAlignment
        {
            Left = 0,
            Middle = 1,
            Right = 2
        }

        public SpriteRenderer Left;
        public SpriteRenderer Middle;
        public SpriteRenderer Right;
        public int PixelToUnits;

        public HorizontalAlignment Align
        {
            get { return _alignment; }
            set
            {
                if (_alignment != value)
                {
                    _alignment = value;
                    _AdjustLayout();
                }
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    _AdjustLayout();
                }
            }
        }

        /// <summary>
        /// Total width in local units; for example, 8-pixel caps, Width 48 and PixelToUnits 16 give
        /// (8 + 8 + 48) / 16 = 4.
        /// </summary>
        public float PhysicalWidth
        {
            get
            {
                return
                    (Left.sprite.rect.width + Right.sprite.rect.width + _width) / PixelToUnits;
            }
        }

        private void _AdjustLayout()
        {
            // Scales the middle so its sprite covers _width pixels; a 10-pixel sprite with Width
            // 50 gets an X scale of 5.
            Middle.transform.localScale = new Vector3(_width / Middle.sprite.rect.width, 1.0f, 1.0f);
            Middle.transform.localPosition = Vector3.zero;
            
            // Middle width in units. Each cap's centre sits half the middle width plus half its
            // own width from the centre, so the caps touch the middle's edges.
            float position = (float)_width / (float)PixelToUnits;
            
            Left.transform.localScale = Vector3.one;
            Left.transform.localPosition = new Vector3((position + Left.sprite.rect.width / PixelToUnits) / -2f, 0, 0);
           
            Right.transform.localScale = Vector3.one;
            Right.transform.localPosition = new Vector3((position + Right.sprite.rect.width / PixelToUnits) / 2f, 0, 0);

            // Left alignment moves the left cap's outer edge to local X 0, so the group extends to
            // +X. Right alignment moves the right cap's outer edge to 0. Middle leaves the group
            // centred.
            switch (_alignment)
            {
                case HorizontalAlignment.Left:
                    {
                        position = Left.sprite.rect.width / PixelToUnits / 2f - Left.transform.localPosition.x;
                        break;
                    }
                case HorizontalAlignment.Middle:
                    {
                        position = 0;
                        break;
                    }
                case HorizontalAlignment.Right:
                    {
                        position = Right.sprite.rect.width / PixelToUnits / -2f - Right.transform.localPosition.x;
                        break;
                    }
            }

            Left.transform.localPosition += new Vector3(position, 0f, 0f);
            Middle.transform.localPosition += new Vector3(position, 0f, 0f);
            Right.transform.localPosition += new Vector3(position, 0f, 0f);  
        }

        private void Start()
        {
            _AdjustLayout();
        }

        private HorizontalAlignment _alignment;
        private int _width;
    }
}

/*
 * Holds a badge's look as three byte indices into the current game data's shape, symbol and colour
 * tables. It resolves those indices to a shape string, a symbol string and a Unity colour, and
 * packs all three into one int and back.
 */
using UN = UnityEngine;


public sealed class BadgeStyle
{
    private byte _shape;
    private byte _symbol;
    private byte _color;

    public BadgeStyle(byte shape, byte symbol, byte color)
    {
        _shape = shape;
        _symbol = symbol;
        _color = color;
    }

    public string Shape
    {
        get
        {
            // An index past the end of the table falls back to entry 0, so an unknown index still
            // gives a value.
            string shape = GameData.Current.BadgeShapes[0];
            if ((0 <= _shape) && (_shape < GameData.Current.BadgeShapes.Length))
            {
                shape = GameData.Current.BadgeShapes[_shape];
            }

            return (shape);
        }
    }
    public byte ShapeIndex { get { return _shape; } set { _shape = value; } }

    public string Symbol
    {
        get
        {
            string symbol = GameData.Current.BadgeSymbols[0];
            if ((0 <= _symbol) && (_symbol < GameData.Current.BadgeSymbols.Length))
            {
                symbol = GameData.Current.BadgeSymbols[_symbol];
            }

            return (symbol);
        }
    }
    public byte SymbolIndex { get { return _symbol; } set { _symbol = value; } }

    public UN.Color32 Color
    {
        get
        {
            ColorEntry color = GameData.Current.BadgeColors[0];
            if ((0 <= _color) && (_color < GameData.Current.BadgeColors.Length))
            {
                color = GameData.Current.BadgeColors[_color];
            }

            return (new UN.Color32((byte)color.R, (byte)color.G, (byte)color.B, (byte)color.A));
        }
    }
    public byte ColorIndex { get { return _color; } set { _color = value; } }

    public int Pack()
    {
        // Shape takes bits 0–7, symbol bits 8–15 and colour bits 16–23. For example, shape 3,
        // symbol 1 and colour 2 pack to 3 + 256 + 131072 = 131331 (0x020103), and Unpack splits
        // that back into the same three bytes.
        return (_shape + (_symbol << 8) + (_color << 16));
    }
    public static BadgeStyle Unpack(int flags)
    {
        return (new BadgeStyle((byte)(flags & 0xFF), (byte)((flags & 0xFF00) >> 8), (byte)((flags & 0xFF0000) >> 16)));
    }
}

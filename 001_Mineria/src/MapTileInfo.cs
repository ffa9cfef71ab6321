using System;

using fastJSON;

/// <summary>
/// Describes one map tile type at one level, deserialized from short field names, with derived
/// properties computed from those fields. Find looks up an entry in TileTable.Current.Tiles by type
/// and clamps the level into that row's range.
/// </summary>
public sealed class MapTileInfo {
    [SerializedName( "A" )] public int      typeId;
    [SerializedName( "B" )] public int      size;
    [SerializedName( "C" )] public string   nameKey;
    [SerializedName( "D" )] public ArmyRenderData tileVisual;
    [SerializedName( "F" )] public int      flags;
    [SerializedName( "G" )] public int      level;
    [SerializedName( "H" )] public int[]    shapeCells;
    [SerializedName( "I" )] public byte     terrainLevel;
    [SerializedName( "K" )] public long     seed;

    [Transient] public long TempleTroopCap {
        get {
            long l_Cap = 0L;
            // Only type 8 has a troop cap, looked up by level; every other type reports 0.
            if ( typeId == 8 ) {
                l_Cap = GameConfig.Find( GameConfig.Current.TempleTroopCaps, level );
            }
            return l_Cap;
        }
    }

    [Transient] public float ViewScale {
        get { return GameConfig.Current.BaseViewScale * tileVisual.Scale / 2f; }
    }

    [Transient] public int TileSize { get { return size; } }
    [Transient] public int Footprint { get { return size; } }
    [Transient] public int bjz { get { return size; } }
    [Transient] public ArmyRenderData Visual { get { return tileVisual; } }

    [Transient] public string Name {
        get { return Localization.Get( nameKey ); }
    }

    [Transient] public int Kind {
        // Kind is the low three bits of flags, giving 0 to 7, and bit value 8 clears IsSelectable.
        // For example, flags 13 gives Kind 5 and is not selectable.
        get { return flags & 7; }
    }

    [Transient] public bool IsTerrain {
        get { return terrainLevel > 10; }
    }

    [Transient] public bool IsSelectable {
        get { return ( flags & 8 ) == 0; }
    }

    [Transient] public BitGrid ShapeMask {
        // shapeCells is read as a size-by-size grid; a tile without shape data yields null.
        get { return shapeCells == null ? null : BitGrid.FromValues( size, size, shapeCells ); }
    }

    public static MapTileInfo Find( int a_Type, int a_Level ) {
        MapTileInfo l_Info = null;
        if ( 0 <= a_Type && a_Type < TileTable.Current.Tiles.Length ) {
            // The level is clamped to the range 1 to the row length, so level 0 returns the first
            // entry and a too-high level returns the last; a type outside the table returns null.
            a_Level = Math.Max( 1, Math.Min( a_Level, TileTable.Current.Tiles[a_Type].Length ) );
            l_Info = TileTable.Current.Tiles[a_Type][a_Level - 1];
        }
        return l_Info;
    }
}

/*
 * Holds one world-map tile as an observable, JSON-serialized entity. Setters for Type, Level, Lord
 * and the other backed properties go through _SetProperty, while plain fields such as X, Y, CityID
 * and LastUpdate are assigned directly. Derived values are recomputed on every read from
 * WorldMap.Current, Player.Current, ServerClock, GameConfig.Current and the MapTileInfo selected
 * by Type and Level, so those must be available before such properties are read. Cells are built
 * by Create, either from coordinates or by parsing a cell ID string, and are refreshed in place by
 * Assign from another cell at the same coordinates. Ownership, protection and attack state come
 * from Lord and the DateTime fields compared against server time.
 */
using System;
using Mineria.Data;
using UnityEngine;
using fastJSON;

namespace SH.Model
{
    public class MapCell : ObservableEntity, IAssignable, ITimestampBasedCacheItem
    {
        /// <summary>
        /// Values stored in Type. Together with Level they select the MapTileInfo that supplies the
        /// tile's name, size, kind and shape mask.
        /// </summary>
        public const int MAP_CELL_TYPE_LAND = 0;                       
        public const int MAP_CELL_TYPE_CITY = 1;                       
        public const int MAP_CELL_TYPE_LAKE = 2;                       
        public const int MAP_CELL_TYPE_MOUNTAIN = 3;                   
        public const int MAP_CELL_TYPE_FOREST = 4;                     
        public const int MAP_CELL_TYPE_NPC_MINE = 5;                   
        public const int MAP_CELL_TYPE_CRYSTAL = 6;                    
        public const int MAP_CELL_TYPE_MITHRIL = 7;                    
        public const int MAP_CELL_TYPE_TEMPLE = 8;                     
        public const int MAP_CELL_TYPE_NPC_BARRACK = 9;                
        public const int MAP_CELL_TYPE_NPC_HUT = 10;                   
        public const int MAP_CELL_TYPE_TELEPORT = 11;                  
        public const int MAP_CELL_TYPE_BOUNDARY = 12;
        public const int MAP_CELL_TYPE_MARCH = 13;                     
        public const int MAP_CELL_TYPE_DESTROYED = 14;                 
        public const int MAP_CELL_TYPE_MARK = 15;                      
        public const int MAP_CELL_TYPE_KINGDOM = 16;
        public const int MAP_CELL_TYPE_GOLD = 17;                      
        
        /// <summary>
        /// Values for the transient ChangeType field. Assign carries this field over from the
        /// source cell even though it is not serialized.
        /// </summary>
        public const int MAP_CELL_CHANGE_NONE = 0;
        public const int MAP_CELL_CHANGE_NEW = 1;
        public const int MAP_CELL_CHANGE_UPDATE = 2;
        public const int MAP_CELL_CHANGE_REMOVE = 3;
        
        public const int MAP_CELL_WALL_S = 1;
        public const int MAP_CELL_WALL_E = 2;
        public const int MAP_CELL_WALL_N = 3;
        public const int MAP_CELL_WALL_W = 4;
        public const int MAP_CELL_WALL_S_RED = 5;
        public const int MAP_CELL_WALL_E_RED = 6;
        public const int MAP_CELL_WALL_N_RED = 7;
        public const int MAP_CELL_WALL_W_RED = 8;
                
        /// <summary>
        /// Each area flag is a distinct power of two, so one flags value can hold several areas.
        /// Each IsInside property tests one bit of the value returned by
        /// Continent.GetContinentFlagsByLocation.
        /// </summary>
        public const int MAP_AREA_HOMELAND = 1;
        public const int MAP_AREA_FOREIGN_LAND = 2;
        public const int MAP_AREA_WARZONE = 4;
        public const int MAP_AREA_BEHIND_WALL = 8;
        public const int MAP_AREA_TEMPLE = 16;

        /// <summary>The cell types under the names the cell dialog reads.</summary>
        public static class Land
        {
            public const int Plot = MAP_CELL_TYPE_LAND, Village = MAP_CELL_TYPE_CITY, Monument = MAP_CELL_TYPE_NPC_MINE, CrystalMine = MAP_CELL_TYPE_CRYSTAL, MithrilMine = MAP_CELL_TYPE_MITHRIL;
            public const int CityCenter = MAP_CELL_TYPE_TEMPLE, Relic = MAP_CELL_TYPE_NPC_BARRACK, Pyramids = MAP_CELL_TYPE_NPC_HUT, Capital = MAP_CELL_TYPE_KINGDOM, GoldMine = MAP_CELL_TYPE_GOLD;
        }
        
        /// <summary>
        /// Holds the string built by CreateMapCellID. It is also returned as ItemID and Key and
        /// used to look up Continent.
        /// </summary>
        [SerializedName("ID")]
        public string MapCellID;
        
        [SerializedName("A")]
        public int Type { get { return _type; } set { _SetProperty(StringTable.Get2(1990702886), ref _type, value); } }
        [Transient]
        private int _type;
        
        [SerializedName("B")]
        public int X;
        
        [SerializedName("C")]
        public int Y;
        
        [SerializedName("D")]
        public int Level { get { return _level; } set { _SetProperty(StringTable.Get2(1990702876), ref _level, value); } }
        [Transient]
        private int _level;
        
        [SerializedName("E")]
        public LordInfo Lord { get { return _lord; } set { _SetProperty(StringTable.Get2(1990718810), ref _lord, value); } }
        [Transient]
        private LordInfo _lord;
        
        [SerializedName("F")]
        public string CityID;
        
        /// <summary>
        /// Exposed below as the cache Timestamp. It is set directly, not through _SetProperty.
        /// </summary>
        [SerializedName("G")]
        public DateTime LastUpdate;
        
        [SerializedName("H")]
        public DateTime ProtectedUntil { get { return _protectedUntil; } set { _SetProperty(StringTable.Get2(1990685973), ref _protectedUntil, value); } }
        [Transient]
        private DateTime _protectedUntil;
        
        [SerializedName("I")]
        public DateTime LastAttack { get { return _lastAttack; } set { _SetProperty(StringTable.Get2(1990686010), ref _lastAttack, value); } }
        [Transient]
        private DateTime _lastAttack;
        
        [SerializedName("J")]
        public DateTime LastSpy { get { return _lastSpy; } set { _SetProperty(StringTable.Get2(1990685899), ref _lastSpy, value); } }
        [Transient]
        private DateTime _lastSpy;
        
        [SerializedName("K")]
        public ResourceLoot Loot { get { return _loot; } set { _SetProperty(StringTable.Get2(1990697142), ref _loot, value); } }
        [Transient]
        private ResourceLoot _loot;
        
        [SerializedName("L")]
        public DateTime AttackLock { get { return _attackLock; } set { _SetProperty(StringTable.Get2(1990685913), ref _attackLock, value); } }
        [Transient]
        private DateTime _attackLock;
        
        [SerializedName("M")]
        public ResourceInfo Resource { get { return _resource; } set { _SetProperty(StringTable.Get2(1990697025), ref _resource, value); } }
        [Transient]
        private ResourceInfo _resource;
        
        [SerializedName("N")]
        public DateTime LastOwned { get { return _lastOwned; } set { _SetProperty(StringTable.Get2(1990685930), ref _lastOwned, value); } }
        [Transient]
        private DateTime _lastOwned;
        
        /// <summary>
        /// Holds one of the MAP_CELL_CHANGE values.
        /// </summary>
        [Transient]
        public int ChangeType;
        
        /// <summary>
        /// Army is transient and Assign does not copy it, so a refresh keeps whatever army is
        /// already attached to this cell.
        /// </summary>
        [Transient]
        public Army Army { get { return _army; } set { _SetProperty(StringTable.Get2(1990685946), ref _army, value); } }
        [Transient]
        private Army _army;
        
        /// <summary>
        /// Looked up through WorldMap.Current by MapCellID on every read rather than stored, so it
        /// follows whatever map is current at the time of the read.
        /// </summary>
        [Transient]
        public Continent Continent { get { return WorldMap.Current.GetContinentByMapCellID(this.MapCellID); } }
        
        public MapCell()
        {
            
        }
        
        /// <summary>
        /// Copies state only when the argument is a MapCell with the same X and Y; any other
        /// object, null included, leaves this cell unchanged. X, Y and Army are never copied.
        /// BeginUpdate and EndUpdate bracket all the setters, so the changes raised through
        /// _SetProperty fall within one update.
        /// </summary>
        public void Assign(object obj)
        {
            MapCell srcCell = obj as MapCell;
            
            if (srcCell != null && X == srcCell.X && Y == srcCell.Y)
            {
                this.BeginUpdate();
                
                this.MapCellID = srcCell.MapCellID;
                this.Type = srcCell.Type;
                this.Level = srcCell.Level;
            
                // Lord and Loot receive the source's own objects, whereas Clone passes them
                // through ReferenceUtil.CloneIfCloneable.
                this.Lord = srcCell.Lord;
                this.Loot = srcCell.Loot;
                this.CityID = srcCell.CityID;
                this.LastUpdate = srcCell.LastUpdate;
                this.ChangeType = srcCell.ChangeType;
                this.ProtectedUntil = srcCell.ProtectedUntil; 
                this.LastAttack = srcCell.LastAttack;
                this.LastSpy = srcCell.LastSpy;
                this.AttackLock = srcCell.AttackLock;    
                this.Resource = srcCell.Resource;
                this.LastOwned = srcCell.LastOwned;
                
                this.EndUpdate();
            }
        }
        
        /// <summary>
        /// ItemID and Timestamp implement ITimestampBasedCacheItem using the cell ID and
        /// LastUpdate.
        /// </summary>
        public string ItemID { get { return this.MapCellID; } }
        
        public System.DateTime Timestamp { get { return this.LastUpdate; } }
        
        [Transient]
        public Vector2 Center { get { return (Vector2)new Point(this.X + this.Info.TileSize / 2, this.Y + this.Info.TileSize / 2); } }
        
        /// <summary>
        /// Converts Center through the continent's GetMapCellCenterMapLocation, while
        /// CenterMapPoint below keeps Center paired with the continent as locator.
        /// </summary>
        [Transient]
        public Vector2 CenterMapLocation { get { return Continent.GetMapCellCenterMapLocation(this.Center); } }
        
        [Transient]
        public MapPoint CenterMapPoint { get { Vector2 center = this.Center; return new MapPoint() { locator = this.Continent, X = center.x, Y = center.y }; } }
        
        /// <summary>
        /// Section indices divide tile coordinates by the section size with integer division. For
        /// example, with a section width of 50, X 120 falls in section 2.
        /// </summary>
        [Transient]
        public int SectionX { get { return this.X / WorldMap.Current.SECTION_TILE_WIDTH; } }
         
        [Transient]
        public int SectionY { get { return this.Y / WorldMap.Current.SECTION_TILE_HEIGHT; } }
        
        /// <summary>
        /// Compared against ServerClock.Now rather than the local clock. A ProtectedUntil left at
        /// its default value is never in the future.
        /// </summary>
        [Transient]
        public bool IsProtected { get { return this._protectedUntil > ServerClock.Now(); } }
        
        [Transient]
        public int ContestPeriod
        {
            get
            {
                int ret = 0;
                // Only an owned temple has a contest period. It depends on the section and the
                // owner's faction, and is zero for every other cell.
                if (Type == MapCell.MAP_CELL_TYPE_TEMPLE && HasOwner)
                {
                    ret = WorldMap.Current.GetContestPeriodBySection(this.SectionX, this.SectionY, Lord.Faction);
                }
                    
                return ret;
            }
        }
        
        [Transient]
        public bool IsTempleContested
        {
            get
            {
                // A temple counts as contested for ContestPeriod seconds after LastOwned. For
                // example, with a period of 600 it stays contested until LastOwned plus 600
                // seconds, judged by server time.
                return Type == MapCell.MAP_CELL_TYPE_TEMPLE && HasOwner && ServerClock.Now() < this.LastOwned.AddSeconds(ContestPeriod);
            }
        }
        
        [Transient]
        public bool IsTempleProtected
        {
            get
            {
                return Type == MapCell.MAP_CELL_TYPE_TEMPLE && IsProtected;
            }
        }
        
        [Transient]
        public bool IsHomeland
        {
            get
            {
                // Compares the cell's continent with the current player's continent by ID.
                return this.Continent.ContinentID == Player.Current.Continent.ContinentID;
            }
        }
        
        [Transient]
        public bool IsResource
        {
            get
            {
                return this.Info.Kind == 3;
            }
        }
        
        [Transient]
        public bool IsMonster
        {
            get
            {
                return this.Info.Kind == 2;
            }
        }
        
        [Transient]
        public string Coords
        {
            // When the cell has a continent, the localized format receives the continent name and
            // the truncated center. When it has none, the text falls back to LocalCoords, which is
            // "(x,y)" of the center.
            get { return this.Continent == null ? this.LocalCoords : string.Format(Localization.Get("COORDINATES_FORMAT"), this.Continent.Name, (int) this.Center.x, (int) this.Center.y); }
        }
        
        [Transient]
        public string LocalCoords
        {
            get { return string.Format("({0},{1})", (int) this.Center.x, (int) this.Center.y); }
        }
        
        [Transient]
        public bool IsUnderAttack
        {
            get
            {
                bool ret = false;
                // The lock period depends on type: temples use the temple period and every other
                // type uses the city period. The cell is under attack while AttackLock plus that
                // many seconds is later than server now.
                switch (this.Type)
                {
                    case MapCell.MAP_CELL_TYPE_TEMPLE:
                        ret = this.AttackLock.AddSeconds(GameConfig.Current.LordAttackLockPeriodForTemple) > ServerClock.Now();
                        break;
                    default:
                        ret = this.AttackLock.AddSeconds(GameConfig.Current.LordAttackLockPeriodForCity) > ServerClock.Now();
                        break;
                }
                
                return ret;
            }
        }

        [Transient]
        public int TempleOwnerFaction
        {
            get
            {
                // Returns -1 when there is no lord.
                return Lord == null ? -1 : Lord.Faction;
            }
        }
        
        
        [Transient]
        public int OwnerFaction
        {
            get
            {
                // Reads the faction from the MiscFlags of the region at the cell's X, Y. Returns
                // -1 when the continent has no Region.
                return this.Continent.Region == null ? -1 : this.Continent.Region.GetRegionByLocation((int) X, (int) Y).MiscFlags;
            }
        }
        
        [Transient]
        public bool IsInsideWarzone
        {
            get { return (this.Continent.GetContinentFlagsByLocation((int)this.X, (int)this.Y, Player.Current) & MapCell.MAP_AREA_WARZONE) > 0; }
        }
        
        [Transient]
        public bool IsInsideHomeland
        {
            get { return (this.Continent.GetContinentFlagsByLocation((int)this.X, (int)this.Y, Player.Current) & MapCell.MAP_AREA_HOMELAND) > 0; }
        }
        
        [Transient]
        public bool IsInsideForeignLand
        {
            get { return (this.Continent.GetContinentFlagsByLocation((int)this.X, (int)this.Y, Player.Current) & MapCell.MAP_AREA_FOREIGN_LAND) > 0; }
        }
        
        [Transient]
        public bool IsInsideTempleArea
        {
            get { return (this.Continent.GetContinentFlagsByLocation((int)this.X, (int)this.Y, Player.Current) & MapCell.MAP_AREA_TEMPLE) > 0; }
        }
        
        [Transient]
        public bool IsBehindHomelandWall
        {
            get { return (this.Continent.GetContinentFlagsByLocation((int)this.X, (int)this.Y, Player.Current) & MapCell.MAP_AREA_BEHIND_WALL) > 0; }
        }
        
        [Transient]
        public int Zone
        {
            // Zone is 1-based: section X times ContinentSectionWidth, plus section Y, plus 1. For
            // example, with a width of 4 and section (2,3), the zone is 2*4+3+1 = 12.
            get { return (this.X / WorldMap.Current.SECTION_TILE_WIDTH * WorldMap.Current.ContinentSectionWidth + this.Y / WorldMap.Current.SECTION_TILE_HEIGHT + 1); }
        }

        public static Point ZoneToSection(int Zone)
        {
            Point ret = new Point();
            // Inverts Zone. With a width of 4, zone 12 gives (11/4, 11%4) = (2,3).
            ret.X = (Zone-1) / WorldMap.Current.ContinentSectionWidth;
            ret.Y = (Zone-1) % WorldMap.Current.ContinentSectionWidth;
            return ret;
        }

        public static string CreateMapCellID(string continent, int x, int y)
        {
            // Places the continent ID directly before x, then a comma, then y, with no separator
            // after the ID. Create(type, level, cellID) parses this format back.
            return string.Format("{0}{1},{2}", continent, x, y);
        }
        
        /// <summary>
        /// X is read from just after the continent ID up to the first comma; Y is
        /// everything after that comma. int.Parse throws on a non-numeric part.
        /// </summary>
        public static MapCell Create(int type, int level, string cellID)
        {
            // Worked example: if the continent ID has 3 characters and is followed by "12,34",
            // IndexOf(",") is 5, so Substring(3, 2) yields x 12 and Substring(6) yields y 34.
            string continentid = Continent.GetContinentIDFromName(cellID);

            int x = int.Parse(cellID.Substring(continentid.Length, cellID.IndexOf(",") - continentid.Length));
            int y = int.Parse(cellID.Substring(cellID.IndexOf(",") + 1));

            return Create(type, x, y, level, continentid);
        }

        public static MapCell Create(int type, int x, int y, int level, string continentid)
        {
            // LastUpdate starts at DateTime.MinValue, the earliest possible value. Lord, Loot,
            // Resource and the other DateTime properties keep their defaults.
            MapCell cell = new MapCell();
            cell.MapCellID = CreateMapCellID(continentid, x, y);
            cell.Type = type;
            cell.X = x;
            cell.Y = y;
            cell.Level = level;
            cell.CityID = null;
            cell.LastUpdate = DateTime.MinValue;

            return cell;
        }

        [Transient]
        public string Name
        {
            get
            {
                // Starts from the tile's Info name and replaces it only for the cases below.
                string ret = Info.Name;
                switch (Type)
                {
                    case MapCell.MAP_CELL_TYPE_LAND:
                        // For an owned plot, a null lord or the current player gets the
                        // placeholder text, and any other lord gets the lord-name format. An
                        // attached Army's name is then added through a second format.
                        if (HasOwner)
                        {
                            ret = Lord == null || Lord.UserID == Player.Current.UserID ? Localization.Get("OUTPOST_PLACE_HOLDER_TEXT") : string.Format(Localization.Get("LORD_OWNED_OUTPOST_FORMAT"), Lord.Name);
                            if (this.Army != null)
                                ret = string.Format(StringTable.Get2(1990718203), ret, this.Army.Name);
                        }
                        break;
                    case MapCell.MAP_CELL_TYPE_TEMPLE:
                        // Only level-3 temples get a direction. The cell is compared with four
                        // section temple locations in turn, and if more than one matches, the last
                        // match wins.
                        if (Level == 3)
                        {
                            Point p = WorldMap.Current.GetMapCellSectionLDTempleLocation();
                            if (p.X == X && p.Y == Y)
                                ret = string.Format(Localization.Get("PCMESSAGEBOX_STR_TEMPLE_NAME_FORMAT"), Info.Name, Localization.Get("PCMESSAGEBOX_STR_TEMPLE_DIRECTION_LEFT"));

                            p = WorldMap.Current.GetMapCellSectionRDTempleLocation();
                            if (p.X == X && p.Y == Y)
                                ret = string.Format(Localization.Get("PCMESSAGEBOX_STR_TEMPLE_NAME_FORMAT"), Info.Name, Localization.Get("PCMESSAGEBOX_STR_TEMPLE_DIRECTION_RIGHT"));

                            p = WorldMap.Current.GetMapCellSectionLUTempleLocation();
                            if (p.X == X && p.Y == Y)
                                ret = string.Format(Localization.Get("PCMESSAGEBOX_STR_TEMPLE_NAME_FORMAT"), Info.Name, Localization.Get("PCMESSAGEBOX_STR_TEMPLE_DIRECTION_TOP"));

                            p = WorldMap.Current.GetMapCellSectionRUTempleLocation();
                            if (p.X == X && p.Y == Y)
                                ret = string.Format(Localization.Get("PCMESSAGEBOX_STR_TEMPLE_NAME_FORMAT"), Info.Name, Localization.Get("PCMESSAGEBOX_STR_TEMPLE_DIRECTION_BOTTOM"));
                        }
                        break;
                    case MapCell.MAP_CELL_TYPE_KINGDOM:
                        // A kingdom cell with a CityID takes KingdomNameWithID from GetMiscCity.
                        // Without a CityID it keeps the Info name.
                        if (!string.IsNullOrEmpty(this.CityID))
                        {
                            Continent kingdom = WorldMap.Current.GetMiscCity(this.CityID);
                            ret = kingdom.KingdomNameWithID;
                        }
                        break;
                    // Cities, lakes, mountains and forests keep the Info name. Every other type
                    // falls to the default case, which adds Level through the NPC name format.
                    case MapCell.MAP_CELL_TYPE_CITY:
                    case MapCell.MAP_CELL_TYPE_LAKE:
                    case MapCell.MAP_CELL_TYPE_MOUNTAIN:
                    case MapCell.MAP_CELL_TYPE_FOREST:
                        break;
                    default:
                        ret = string.Format(Localization.Get("PCMESSAGEBOX_STR_NPC_NAME_FORMAT"), Info.Name, Level);
                        break;
                } // switch
                return ret;
            }
        }
        
        [Transient]
        public string NameWithRegion
        {
            get
            {
                string name = Name;
                // Only temples get the zone appended, giving for example "name (12)".
                if (Type == MapCell.MAP_CELL_TYPE_TEMPLE)
                    name = string.Format("{0} ({1})", name, this.Zone);

                return name;
            }
        }
        
        [Transient]
        public string Key { get { return this.MapCellID; } }
        
        /// <summary>
        /// Found again from Type and Level on every read, so changing either one changes the name,
        /// size and shape mask.
        /// </summary>
        [Transient]
        public MapTileInfo Info { get { return MapTileInfo.Find(this.Type, this.Level); } }
        
        [Transient]
        public MapTileInfo SectionTempleInfo
        {
            get
            {
                // Gives the level of the temple in the section containing this cell, whatever this
                // cell's own type is.
                int level = WorldMap.Current.GetMapCellSectionTempleLevel(this.X / WorldMap.Current.SECTION_TILE_WIDTH, this.Y / WorldMap.Current.SECTION_TILE_HEIGHT);
                return MapTileInfo.Find(MapCell.MAP_CELL_TYPE_TEMPLE, level);
            }
        }
        
        
        [Transient]
        public Rectangle BoundingBox
        {
            get
            {
                // A square of TileSize whose top-left corner is at X, Y in continent tile
                // coordinates.
                Rectangle rect = new Rectangle();
                rect.X = X;
                rect.Y = Y;
                rect.Width = Info.TileSize;
                rect.Height = Info.TileSize;
                
                return rect;
            }
        }   
        
        [Transient]
        public Rectangle MapBoundingBox
        {
            get
            {
                Continent continent = this.Continent; // Must get local veraible for thread mode
                Rectangle rect = BoundingBox;
                // Shifts the box to world-map coordinates using the continent offset times the
                // continent tile size. For example, with OffsetX 2, a width of 500 and X 10, the
                // box starts at x 1010.
                rect.X += continent.OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH;
                rect.Y += continent.OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT;

                return rect;
            }
        }

        [Transient]
        public MapPoint Location
        {
            get
            {
                // Uses the top-left X, Y, while CenterMapPoint uses Center.
                MapPoint location = new MapPoint();
                location.locator = this.Continent;
                location.X = this.X;
                location.Y = this.Y;
                return location;
            }
        }
        
        [Transient]
        public Vector2 MapLocation
        {
            get
            {
                Continent continent = this.Continent;
                // Applies the same continent offset shift as MapBoundingBox, but to the top-left
                // point.
                return new Vector2(
                    (this.X + continent.OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH), 
                    (this.Y + continent.OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT));
            }
        }
        
        [Transient]
        public bool HasOwner
        {
            get
            {
                // A lord with an empty UserID counts as no owner, which also makes such a plot
                // open for march.
                return this.Lord != null && !string.IsNullOrEmpty(this.Lord.UserID);
            }
        }
        
        public bool IsOwnedBy(Player user)
        {
            return this.Lord != null && this.Lord.UserID == user.UserID;
        }
        
        public bool IsOwnedBy(LordInfo lord)
        {
            return this.Lord != null && this.Lord.UserID == lord.UserID;
        }

        public bool IsOwnedByGuildMember(Player user)
        {
            // Both lords need guild info. A null anywhere in the chain gives false.
            return this.Lord != null && this.Lord.GuildInfo != null && user != null && user.GuildInfo != null && this.Lord.GuildInfo.GuildID == user.GuildInfo.GuildID;
        }
        
        public bool IsOwnedByGuildMember(LordInfo lord)
        {
            return this.Lord != null && this.Lord.GuildInfo != null && lord != null && lord.GuildInfo != null && this.Lord.GuildInfo.GuildID == lord.GuildInfo.GuildID;
        }
        
        
        public bool IsOwnedByOtherFaction(Player user)
        {
            // True for any lord of a faction different from the user's. A cell with no lord gives
            // false.
            return this.Lord != null && this.Lord.Faction != user.Faction;
        }
        
        /// <summary>
        /// Only cities and plots can be open. A city must be owned by the player, and a plot must
        /// have no owner. Every other type gives false.
        /// </summary>
        public bool IsOpenForMarch(Player player)
        {
            bool ret = false;
            switch (this.Type)
            {
                case MapCell.MAP_CELL_TYPE_CITY:
                    ret = IsOwnedBy(player);
                    break;
                case MapCell.MAP_CELL_TYPE_LAND:
                    ret = !HasOwner;
                    break;
            }
            return ret;
        }

        public override string ToString()
        {
            return string.Format("[{0}](level:{1},x:{2},y:{3})[{4}x{4}]", Info.Name, Level, X, Y, Info.TileSize);
        }

        /// <summary>
        /// The bounding box is tested first. Inside it, the shape mask is indexed by the truncated
        /// offset from the top-left corner, so X 10 and loc.x 12.7 give column 2. A null mask
        /// counts the whole square.
        /// </summary>
        public bool Contains(Vector2 loc)
        {
            bool ret = false;
            if (this.BoundingBox.Contains(loc))
            {
                BitGrid mask = this.Info.ShapeMask;
                ret = mask == null || mask[(int)(loc.x - X), (int)(loc.y - Y)];
            }
            return ret;
        }

        public override object Clone()
        {
            // Starts from base.Clone, then replaces Lord and Loot with the results of
            // ReferenceUtil.CloneIfCloneable.
            MapCell ret = (MapCell)base.Clone();
            ret.Lord = ReferenceUtil.CloneIfCloneable(this.Lord);
            ret.Loot = ReferenceUtil.CloneIfCloneable(this.Loot);

            return ret;
        }
    }
}

/*
 * Client-side model of an army on the world map. It is deserialized from single-letter keys, and
 * most property setters route through _SetProperty. DOB and OperationReady, compared against
 * ServerClock, give elapsed, remaining and total seconds, and those decide IsMarching, the spy
 * phase and where the army is drawn. Position queries go through Internal_GetCurrentLocation,
 * which interpolates along WayPoints or the straight source-to-target line, and through
 * Internal_GetCurrentMapPoint, which turns that location into a continent-relative MapPoint; the
 * display variants first pass the endpoints through GetAdjustedPosition. Assign refreshes an
 * instance in place from another copy that has the same ArmyID.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;
using UnityEngine;

namespace SH.Model
{
	public partial class Army : ObservableEntity, IAssignable, ITimestampBasedCacheItem
	{
		/// <summary>
		/// Values held in State; IsReadyForMarch, IsReadyForSpeedUp, IsSpy and the other predicates
		/// below group them by switch or equality.
		/// </summary>
		public const int ARMY_STATE_STATION = 0;
		public const int ARMY_STATE_ATTACK = 1;
		public const int ARMY_STATE_MARCH = 2;
		public const int ARMY_STATE_DISMISSED = 3;
		public const int ARMY_STATE_RETURN = 4;
		public const int ARMY_STATE_SPY = 5;
		public const int ARMY_STATE_ATTACKING = 6;

		public const int ARMY_FLAG_AUTO_HARVEST = 1;

		static char[] TitleChars = new char[] { 
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
			'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

		[SerializedName("ID")]
		public string ArmyID;
		[SerializedName("A")]
		public string Name;
		[SerializedName("B")]
		public int State
		{
			get { return _State; }
			set { _SetProperty(StringTable.Get2(1990711486), ref _State, value); }
		}
		[Transient]
		int _State;
		[SerializedName("C")]
		public Troop[] Troops
		{
			get { return _Troops; }
			// Assigned directly rather than through _SetProperty, unlike the neighbouring
			// properties.
			set
			{
				_Troops = value;
			}
		}
		Troop[] _Troops;
		[SerializedName("D")]
		public MapCell Source
		{
			get { return _Source; }
			set { _SetProperty(StringTable.Get2(1990672808), ref _Source, value); }
		}
		[Transient]
		MapCell _Source;
		[SerializedName("E")]
		public MapCell Target
		{
			get { return _Target; }
			set { _SetProperty(StringTable.Get2(1990672805), ref _Target, value); }
		}
		[Transient]
		MapCell _Target;
		[SerializedName("F")]
		public DateTime DOB
		{
			get { return _DOB; }
			set { _SetProperty(StringTable.Get2(1990672818), ref _DOB, value); }
		}
		[Transient]
		DateTime _DOB;
		[SerializedName("G")]
		public DateTime OperationReady
		{
			get { return _OperationReady; }
			set { _SetProperty(StringTable.Get2(1990672716), ref _OperationReady, value); }
		}
		[Transient]
		DateTime _OperationReady;
		[SerializedName("H")]
		public DateTime LastUpdate;
		[SerializedName("I")]
		public LordInfo Lord
		{
			get { return _Lord; }
			set { _SetProperty(StringTable.Get2(1990718810), ref _Lord, value); }
		}
		[Transient]
		LordInfo _Lord;
		[Transient]
		public Continent Continent
		{
			// Resolved on every read by looking up ArmyID in the current world map, not stored on
			// the army.
			get { return WorldMap.Current.GetContinentForEntity(ArmyID); }
		}

		[SerializedName("J")]
		public Point Affected;

		[SerializedName("K")]
		public long Crystal
		{
			get { return _Crystal; }
			set { _SetProperty(StringTable.Get2(1990697941), ref _Crystal, value); }
		}
		[Transient]
		long _Crystal;
		[SerializedName("L")]
		public long Mithril
		{
			get { return _Mithril; }
			set { _SetProperty(StringTable.Get2(1990697981), ref _Mithril, value); }
		}
		[Transient]
		long _Mithril;
		[SerializedName("M")]
		public long Gold
		{
			get { return _Gold; }
			set { _SetProperty(StringTable.Get2(1990697867), ref _Gold, value); }
		}
		[Transient]
		long _Gold;
		[SerializedName("N")]
		public bool IsRead
		{
			get { return _IsRead; }
			set { _SetProperty(StringTable.Get2(1990672721), ref _IsRead, value); }
		}
		[Transient]
		bool _IsRead;
		[SerializedName("O")]
		public WayPoint[] WayPoints
		{
			get { return _WayPoints; }
			set { _SetProperty(StringTable.Get2(1990672750), ref _WayPoints, value); }
		}
		[Transient]
		WayPoint[] _WayPoints;
		[SerializedName("P")]
		public int SpeedUpCount
		{
			get { return _SpeedUpCount; }
			set { _SetProperty(StringTable.Get2(1990672766), ref _SpeedUpCount, value); }
		}
		[Transient]
		int _SpeedUpCount;
		[SerializedName("Q")]
		/// <summary>
		/// This field has the following flags:
		/// ARMY_FLAG_AUTO_HARVEST	1	Army will automatically harvest when it arrive camping at resource cell
		/// </summary>
		public int Flag
		{
			get { return _Flag; }
			set { _SetProperty(StringTable.Get2(1990672641), ref _Flag, value); }
		}
		[Transient]
		int _Flag;
        /// <summary>
        /// Time elapsed since the army left
        /// </summary>
        [Transient]
		public float ElapsedTime { get { return (float)Math.Max(0, (ServerClock.GetUtcNow() - DOB).TotalSeconds); } }
		/// <summary>
		/// Time left until the army arrives at its destination
		/// </summary>
		[Transient]
		public float RemainingTime { get { return (float)Math.Max(0, (OperationReady - ServerClock.GetUtcNow()).TotalSeconds); } }

		/// <summary>
		/// Planned duration from departure to arrival, clamped at zero. It is the denominator for
		/// the straight-line interpolation and the base for the spy phase split.
		/// </summary>
		[Transient]
		public float TotalTime { get { return (float)Math.Max(0, (OperationReady - DOB).TotalSeconds); } }

		/// <summary>
		/// ItemID and Timestamp satisfy ITimestampBasedCacheItem using the army's ID and its
		/// LastUpdate.
		/// </summary>
		public string ItemID { get { return ArmyID; } }
		public DateTime Timestamp { get { return LastUpdate; } }
		
		/// <summary>
		/// Does nothing unless the argument is an Army with the same ArmyID. The copies run between
		/// BeginUpdate and EndUpdate; Flag and Affected are not among the fields copied.
		/// </summary>
		public void Assign(object a)
		{
			var army = a as Army;
			if (army != null && ArmyID == army.ArmyID)
			{
				BeginUpdate();
				IsRead = army.IsRead;
				SpeedUpCount = army.SpeedUpCount;
				Name = army.Name;
				State = army.State;
				Troops = army.Troops;
				Source = army.Source;
				Target = army.Target;
				DOB = army.DOB;
				OperationReady = army.OperationReady;
				LastUpdate = army.LastUpdate;
				Lord = army.Lord;
				Crystal = army.Crystal;
				Mithril = army.Mithril;
				Gold = army.Gold;
				WayPoints = army.WayPoints;
				EndUpdate();
			}
		}

		/// <summary>
		/// Argument order is reversed, so sorting puts the latest LastUpdate first;
		/// CompareByOperationReady below does the same.
		/// </summary>
		public static int CompareByLastUpdate(Army a, Army b)
		{
			return b.LastUpdate.CompareTo(a.LastUpdate);
		}

		public static int CompareByOperationReady(Army a, Army b)
		{
			return b.OperationReady.CompareTo(a.OperationReady);
		}

		/// <summary>
		/// Ascending by name; a.Name must be non-null, because calling CompareTo on a null string
		/// reference throws.
		/// </summary>
		public static int CompareByName(Army a, Army b)
		{
			return a.Name.CompareTo(b.Name);
		}

		[Transient]
		public string NameWithOwner
		{
			get 
			{
				// Without a lord, the owner text is the localized entry for the same key as
				// LordInfo.SYSTEM_JOURNAL_ENTITY_ID. Otherwise the lord's name is formatted into a
				// localized template before "'s " and the army name are appended.
				if(Lord == null)
				{
					return string.Format("{0}'s {1}", Localization.Get("sys-jnl"), Name);
				}
				return string.Format("{0}'s {1}", string.Format(Localization.Get(StringTable.Get2(1990672668)), Lord.Name),
			                     	Name);
			}
		}

		/// <summary>
		/// Mark a local army instance as read
		/// </summary>
		public void MarkAsRead()
		{
			// The guard keeps repeated calls from sending more than one request. IsRead flips
			// locally before the request carrying ArmyID is sent.
			if (!IsRead)
			{
				IsRead = true;
				var msg = new ArmyService();
				var req = new TrainTroopsRequest();
				req.Label = ArmyID;
				msg.Send(req);
			}
		}

		[Transient]
		public WayPoint NextWayPoint
		{ 
			get
			{
				var wp = default(WayPoint);
				if(WayPoints != null)
				{
					var t = ServerClock.GetUtcNow();
					// Starts at index 1, so the first waypoint is never returned. The result is
					// the first later waypoint whose Time is still in the future, or
					// default(WayPoint) if none remains or WayPoints is null.
					for(var i = 1; i < WayPoints.Length; i++)
					{
						if(t < WayPoints[i].Time)
						{
							wp = WayPoints[i];
							break;
						}
					}
				}
				return wp;
			}
		}

		[Transient]
		public bool ShowLoadingProgress
		{
			get { return _ShowLoadingProgress; }
			set { _SetProperty(StringTable.Get2(1990672700), ref _ShowLoadingProgress, value); }
		}
		[Transient]
		bool _ShowLoadingProgress;

		[Transient]
		public bool IsHarvestReady
		{
			get { return _IsHarvestReady; }
			set { _SetProperty(StringTable.Get2(1990672582), ref _IsHarvestReady, value); }
		}
		[Transient]
		bool _IsHarvestReady;

		[Transient]
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { _SetProperty(StringTable.Get2(1990672619), ref _IsSelected, value); }
		}
		[Transient]
		bool _IsSelected;

		[Transient]
		public SpyStatus SpyState
		{
			get 
			{
				// Non-spy armies get Remove. For a spy, (TotalTime - SpyTimeOffset) / 2 splits the
				// trip: with a total of 100 s and an offset of 20 s, the half is 40 s. Elapsed
				// under 40 gives Heading, remaining under 40 gives Returning, and the 20 s between
				// gives Spying.
				var state = SpyStatus.Remove;
				if(State == Army.ARMY_STATE_SPY)
				{
					if(ElapsedTime < (TotalTime - GameConfig.Current.SpyTimeOffset) / 2)
					{
						state = SpyStatus.Heading;
					}
					else if (RemainingTime < (TotalTime - GameConfig.Current.SpyTimeOffset) / 2)
					{
						state = SpyStatus.Returning;
					}
					else
					{
						state = SpyStatus.Spying;
					}
				}
				return state; 
			}
		}
		
		[Transient]
		public string ArmyIcon
		{ 
			get
			{
				// The fallback icon is replaced by the leading troop's icon when there is one. A
				// stationary army then overrides it: camping first, otherwise a type-8 target of
				// level 1 to 4. Any other level keeps the troop icon.
				var icon = "map_icon_m13-1";
				var troop = Troop.GetLeadingTroop(Troops);

				if (troop != null)
				{
					icon = troop.Data.Icon;
				}

				if(!IsMarching)
				{
					if(IsCamping)
					{
						icon = "map_icon_s25-1";
					}
					else if(Target != null && Target.Type == 8)
					{
						switch(Target.Level)
						{
						case 1: icon = "map_icon_m13-2"; break;
						case 2: icon = "map_icon_d8-1"; break;
						case 3: icon = "map_icon_d13-1"; break;
						case 4: icon = "map_icon_d9-1"; break;
						}
					}
				}

				return icon;
			}
		}

		[Transient]
		public MapPoint SelectionMapPoint
		{
			get
			{
				// Source and Target must both be set, since every branch reads them. The final
				// +0.5 on each axis shifts the chosen point onto the middle of its cell.
				var pos = Internal_GetCurrentMapPoint(false);
				if(IsMarching)
				{
					pos = Internal_GetCurrentMapPoint(true);
				}
				else switch(State)
				{
				case Army.ARMY_STATE_ATTACK: pos = Source.CenterMapPoint; break;
				case Army.ARMY_STATE_RETURN: pos = Target.CenterMapPoint; break;
				}

				pos.X = pos.X + .5f;
				pos.Y = pos.Y + .5f;

				return pos;
			}
		}

		[Transient]
		public MapPoint CurrentMapPoint
		{
			get { return Internal_GetCurrentMapPoint(false); }
		}

		[Transient]
		public MapPoint CurrentDisplayMapPoint
		{
			get { return Internal_GetCurrentMapPoint(true); }
		}

		[Transient]
		public Vector2 SourceDisplayLocation
		{
			get
			{
				var loc = Source.Continent.ToDisplayLocation(Internal_AdjustMapPoint((Vector2)(PointF)Source.Location, true));
				// While marching with waypoints, the path's first waypoint replaces the source
				// cell as the starting point of the drawn route.
				if(IsMarching && WayPoints != null && WayPoints.Length > 0)
				{
					loc = WayPoints[0].Position;
				}

				return loc;
			}
		}

		[Transient]
		public Vector2 TargetDisplayLocation
		{
			get
			{
				return Target.Continent.ToDisplayLocation(Internal_AdjustMapPoint((Vector2)(PointF)Target.Location, true));
			}
		}

		[Transient]
		public Vector2 CurrentLocation
		{
			get { return Internal_GetCurrentLocation(false); }
		}

		[Transient]
		public Vector2 CurrentDisplayLocation
		{
			get { return Internal_GetCurrentLocation(true); }
		}

		/// <summary>
		/// Stationed on a resource cell counts as camping; stationed anywhere else does not.
		/// </summary>
		[Transient]
		public bool IsCamping { get { return State == Army.ARMY_STATE_STATION && Target != null && Target.IsResource; } }

		[Transient]
		public bool IsDismissed { get { return State == ARMY_STATE_DISMISSED; } }
		
		[Transient]
		public bool IsSpy
		{
			get
			{
				var isSpy = State == Army.ARMY_STATE_SPY;

				// A dismissed army still counts as a spy if any of its troops has Type 9. This
				// keeps spy handling, such as skipping the move to the target in the position
				// helpers, after dismissal.
				if(!isSpy && State == ARMY_STATE_DISMISSED && Troops != null)
				{
					for(var i = 0; i < Troops.Length; i++)
					{
						if(Troops[i].Type == 9)
						{
							isSpy = true;
							break;
						}
					}
				}

				return isSpy;
			}
		}

		/// <summary>
		/// True only before OperationReady, so an army whose arrival time has passed is treated as
		/// stopped whatever its State.
		/// </summary>
		[Transient]
		public bool IsMarching { get { return RemainingTime > 0; } }

		/// <summary>
		/// Uses the same empty-display-coordinates test that GetAdjustedPosition applies, at the
		/// rounded current map point.
		/// </summary>
		[Transient]
		public bool IsInsideTemple { get { return !IsMarching && WorldMap.Current.IsDisplayMapCoordsEmpty(Mathf.RoundToInt(CurrentMapPoint.X), Mathf.RoundToInt(CurrentMapPoint.Y)); } }

		[Transient]
		public bool IsReadyForMarch
		{
			get
			{
				var isReady = false;
				// Any State value outside the seven constants falls through the switch and stays
				// false.
				switch (State) 
				{
				case ARMY_STATE_STATION:
				case ARMY_STATE_ATTACK:
				case ARMY_STATE_MARCH:
				case ARMY_STATE_RETURN:
					isReady = true; break;
				case ARMY_STATE_DISMISSED:
				case ARMY_STATE_SPY:
				case ARMY_STATE_ATTACKING:
					isReady = false; break;
				}
				return isReady;
			}
		}

		[Transient]
		public bool IsReadyForSpeedUp
		{
			get
			{
				var isReady = false;
				// Only attack, march and return qualify; station, dismissed, spy, attacking and
				// unknown values give false.
				switch (State)
				{
				case ARMY_STATE_ATTACK:
				case ARMY_STATE_MARCH:
				case ARMY_STATE_RETURN:
					isReady = true;
					break;
				}
				return isReady;
			}
		}

		[Transient]
		public bool ShowAttackAnimOnTemple
		{ 
			get
			{
				var show = false;

				// The difference is negative before arrival, so with a positive AttackTimeOffset
				// the check also passes during the march, not only for AttackTimeOffset seconds
				// afterwards. The cell is then looked up at the current map point.
				if ((ServerClock.GetUtcNow() - OperationReady).TotalSeconds < GameConfig.Current.AttackTimeOffset)
				{
					var pos = CurrentMapPoint;
					var cell = MapViewCache.Instance.FindCellInContinent(pos.locator, (Vector2)(PointF)pos);
					show = cell != null && cell.Type == 8 && !cell.IsOwnedByGuildMember(Lord);
				}

				return show;
			}
		}

		[Transient]
		public bool ShowAttackAnimOnLand
		{
			get
			{
				var show = false;

				// Only after arrival in march state, and only on a type-0 cell owned by someone
				// who is neither this lord nor in this lord's guild.
				if(!IsMarching && State == Army.ARMY_STATE_MARCH)
				{
					var pos = CurrentMapPoint;
					var cell = MapViewCache.Instance.FindCellInContinent(pos.locator, (Vector2)(PointF)pos);
					show = cell != null && cell.Type == 0 && cell.HasOwner && !cell.IsOwnedBy(Lord) && !cell.IsOwnedByGuildMember(Lord);
				}
				
				return show;
			}
		}

		[Transient]
		public long TotalUnitCount
		{
			get { return Troop.CalculateUnitCount(Troops); }
		}

		[Transient]
		public bool IsCrossContinents
		{
			get { return Source != null && Target != null && Source.Continent.ID != Target.Continent.ID; }
		}

		[Transient]
		public HashSet<Continent> AffectedContinents
		{
			get
			{
				// The HashSet removes duplicates, so a source and target on the same continent add
				// one entry. When the route crosses continents, every continent whose bounding box
				// meets the straight route is added too.
				var islandSet = new HashSet<Continent>();
				islandSet.Add(Continent);

				if(Source != null)
				{
					islandSet.Add(Source.Continent);
				}
				if(Target != null)
				{
					islandSet.Add(Target.Continent);
				}
				if(IsCrossContinents)
				{
					foreach(var island in WorldMap.Current.Continents)
					{
						if(IsCrossContinent(island))
						{
							islandSet.Add(island);
						}
					}
				}
				
				return islandSet;
			}
		}

		/// <summary>
		/// Tests only the straight segment between the source and target map locations, not the
		/// waypoint path. Source and Target must both be non-null.
		/// </summary>
		public bool IsCrossContinent(Continent continent)
		{
			var box = continent.BoundingBox;
			var seg = new SegmentF(Source.MapLocation, Target.MapLocation);
			return box.GetIntersectSegment(seg) != null;
		}

		/// <summary>
		/// The lord argument must be non-null, since its UserID is read directly; the LordInfo
		/// overload below returns false on null instead.
		/// </summary>
		public bool IsOwnedBy(Player lord)
		{
			return Lord != null && Lord.UserID == lord.UserID;
		}

		public bool IsOwnedBy(LordInfo l)
		{
			return Lord != null && l != null && Lord.UserID == l.UserID;
		}

		public bool IsOwnedByGuildMember(Player lord)
		{
			return Lord != null && Lord.GuildInfo != null && lord.CurrentGuild != null && Lord.GuildInfo.GuildID == lord.CurrentGuild.Id;
		}

		/// <summary>
		/// True for another owner's army whose target cell belongs to this player.
		/// </summary>
		public bool IsTargeting(Player lord)
		{
			return !IsOwnedBy(lord) && Target != null && Target.Lord != null && Target.Lord.UserID == lord.UserID;
		}
		
		public bool IsRetreat(Player lord)
		{
			var ret = false;
			if(IsOwnedBy(lord))
			{
				if(lord.MainCity != null && Target != null)
				{
					var pos = Target.CenterMapPoint;
					var mainCity = lord.MainCity.MapPoint;
					// A retreat means the owner's army is heading for the center of the owner's
					// main city, matched by X, Y and continent ID.
					ret = pos.X == mainCity.X && pos.Y == mainCity.Y && pos.locator.ID == mainCity.locator.ID;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Sums each troop's level-0 cell Power times its Amount; Troops must be non-null. Example:
		/// 100 units at power 5 plus 10 units at power 8 give 500 + 80 = 580.
		/// </summary>
		public long CalculatePower(ICellProvider config)
		{
			long power = 0;
			foreach(var troop in Troops)
			{
				var info = config.GetCell(troop.Type, 0);
				power += (info.Power * troop.Amount);
			}
			return power;
		}

		public long GetArmyResourceLoad(ICellProvider config)
		{
			return Troop.CalculateResourceLoad(Troops, config);
		}
		
		public long GetArmyGoldLoad(ICellProvider config)
		{
			return Troop.CalculateGoldLoad(Troops, config);
		}
		
		MapPoint Internal_GetCurrentMapPoint(bool isDisplay)
		{
			var sourceLoc = Internal_AdjustMapPoint((Vector2)(PointF)Source.Location, isDisplay);
			var targetLoc = Internal_AdjustMapPoint((Vector2)(PointF)Target.Location, isDisplay);
			var point = new MapPoint();
			point.locator = Source.Continent;
			point.X = sourceLoc.x;
			point.Y = sourceLoc.y;
			var remain = RemainingTime;
			var total = TotalTime;
			
			// Remaining exceeds total only before DOB, so an army that has not yet departed stays
			// at its source point.
			if(remain <= total)
			{
				if (IsMarching)
				{
					var loc = Internal_GetCurrentLocation(isDisplay);
					point.locator = WorldMap.Current.GetContinent((int)loc.x, (int)loc.y);
					loc = point.locator.ToMapLocation(loc);
					point.X = loc.x;
					point.Y = loc.y;
				}
				else if(!IsSpy)
				{
					// A spy that has finished its trip stays at its source rather than snapping to
					// the target.
					point.locator = Target.Continent;
					point.X = targetLoc.x;
					point.Y = targetLoc.y;
				}
			}
			return point;
		}
		
		/// <summary>
		/// Produces a display-space location. Before departure it is the source; during the march
		/// it is interpolated; afterwards it is the target, or the source for a spy.
		/// </summary>
		Vector2 Internal_GetCurrentLocation(bool isDisplay)
		{
			var sourceLoc = Source.Continent.ToDisplayLocation(Internal_AdjustMapPoint((Vector2)(PointF)Source.Location, isDisplay));
			var targetLoc = Target.Continent.ToDisplayLocation(Internal_AdjustMapPoint((Vector2)(PointF)Target.Location, isDisplay));
			var location = sourceLoc;
			var remain = RemainingTime;
			var total = TotalTime;
			
			if(remain <= total)
			{
				if (IsMarching)
				{
					var now = ServerClock.GetUtcNow();
					if(WayPoints != null && WayPoints.Length > 1)
					{
						// Each passed waypoint moves the location onto that waypoint. The first
						// future waypoint interpolates from the previous one by elapsed fraction:
						// previous at 10 s, next at 30 s and now at 15 s give (15-10)/(30-10) =
						// 0.25.
						for(var i = 1; i < WayPoints.Length; i++)
						{
							if(WayPoints[i].Time >= now)
							{								
								location = Vector2.Lerp(WayPoints[i - 1].Position, WayPoints[i].Position, (float)((now - WayPoints[i - 1].Time).TotalSeconds 
								                                                                                 / (WayPoints[i].Time - WayPoints[i - 1].Time).TotalSeconds));
								break;
							}
							else
							{
								location = WayPoints[i].Position;
							}
						}
					}
					else
					{
						// Lerp runs from target to source by the remaining fraction, so 30 s
						// remaining of 120 s gives 0.25, which is three quarters of the way from
						// the source.
						location = Vector2.Lerp(targetLoc, sourceLoc, remain / total);
					}
				}
				else if(!IsSpy)
				{
					location = targetLoc;
				}
			}
			
			return location;
		}

		Vector2 Internal_AdjustMapPoint(Vector2 point, bool isDisplay)
		{
			return isDisplay ? Army.GetAdjustedPosition(point) : point;
		}

		/// <summary>
		/// Points that are not on empty display coordinates pass through unchanged. Otherwise the
		/// point snaps to its cell's center minus 0.5 per axis. The cell index is the coordinate
		/// divided by the cell size and truncated: with a cell width of 3, an x of 7.2 lands in
		/// column 2.
		/// </summary>
		public static Vector2 GetAdjustedPosition(Vector2 point)
		{
			// adjust the location by half length if location is within the temples
			var adjustedPoint = point;
			if (WorldMap.Current.IsDisplayMapCoordsEmpty((int)point.x, (int)point.y))
			{
				var center = WorldMap.Current.GetMapCellByDisplayCoords((int)(point.x / WorldMap.Current.MapCellWidth), (int)(point.y / WorldMap.Current.MapCellHeight)).Center;
				adjustedPoint = new Vector2(center.x - .5f, center.y - .5f);
			}
			return adjustedPoint;
		}

		/// <summary>
		/// Integer Random.Range excludes its upper bound, so the name is one letter A to Z followed
		/// by one digit 1 to 9, for example "K7".
		/// </summary>
		public static string GetRandomName()
		{
			return String.Format("{0}{1}", TitleChars[UnityEngine.Random.Range(0, TitleChars.Length)], UnityEngine.Random.Range(1, 10));
		}
	}
}

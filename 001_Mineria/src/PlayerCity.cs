/*
 * Holds one city's client-side state: its buildings, healthy and wounded troops, stored resources
 * and occupancy grids. It applies player actions locally and sends batch commands or map requests
 * to the server. Stored resources are not kept as counters. Each total is summed from
 * storage-building inventories plus the city hall's loot, and writing a total spreads the
 * difference back over those buildings, with any surplus parked in the hall's loot. Most action
 * methods first call RefreshBuildingState at server time so timers and the spy, attack and shield
 * flags are current, then check that the building is in Buildings. When no builder or sage is
 * free, they offer a dialog on the earliest running timer whose retry context repeats the action.
 * Any change to Buildings rebuilds both grids and the storage-full flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using fastJSON;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using SH.Protocol;
using UnityEngine;
using Math = System.Math;

public sealed partial class PlayerCity : ObservableEntity, IUpdatable, IRecordQuery, ICellProvider
{
	/// <summary>
	/// Server id of this city. It is sent in every BatchCommandRequest built here, and it serves as
	/// the continent key when MapCellId is empty.
	/// </summary>
	[SerializedName("ID")]
	public string CityId;

	/// <summary>
	/// A value of 1 makes IsArmy true. Any non-zero value selects the other localized fallback in
	/// DisplayName.
	/// </summary>
	[SerializedName("A")]
	public long OwnerKind;

	/// <summary>
	/// Cell coordinates on the continent. MapLocation converts them, and the teleport and
	/// relocation reply handlers overwrite them from the server's cell.
	/// </summary>
	[SerializedName("B")]
	public long MapX;

	[SerializedName("C")]
	public long MapY;

	/// <summary>
	/// Continent key that the Continent property prefers. When it is empty, CityId is used instead.
	/// </summary>
	[SerializedName("D")]
	public string MapCellId;

	/// <summary>
	/// Every building of the city, including one placed but not yet confirmed (State -1). Resource,
	/// capacity, builder and grid figures are all recomputed from this list on demand.
	/// </summary>
	[Transient]
	public ObservableList<Building> Buildings;

	/// <summary>
	/// Healthy troops. Any property change on the list recounts TotalTroopCount through
	/// OnTroopsChanged.
	/// </summary>
	[Transient]
	public ObservableList<Troop> troops;

	[Transient]
	private string name;

	[Transient]
	private int size;

	[Transient]
	public ResourceInfo resources;

	/// <summary>
	/// Chooses where resources and storage are read. In Field mode with a linked army, the resource
	/// properties read and write the army instead of the buildings, and Field or Preview does the
	/// same for storage.
	/// </summary>
	[Transient]
	public CityMode mode;

	[Transient]
	private bool isMovingBuilding;

	/// <summary>
	/// These three fields hold the last totals handed out by the resource getters. Zero counts as
	/// not yet set, so the first read fills them without raising a change.
	/// </summary>
	[Transient]
	private long crystal;

	[Transient]
	private long mithril;

	[Transient]
	private long gold;

	/// <summary>
	/// The army whose carried resources stand in for the city's in Field and Preview modes; while
	/// it is null the buildings are used.
	/// </summary>
	[Transient]
	public Army linkedArmy;

	[Transient]
	private long troopCount;

	[Transient]
	private long woundedTroopsCount;

	[Transient]
	private int background;

	/// <summary>
	/// RecoverStart and recoverRate are set by ApplyBattleLosses. RefreshBuildingState also moves
	/// the start to the current server time.
	/// </summary>
	[Transient]
	private DateTime recoverStart;

	[Transient]
	private float recoverRate;

	[SerializedName("N")]
	public Army[] armies;

	/// <summary>
	/// Wounded troops. DeployTroops removes troops from here when deploying through a kind-17
	/// building, and AddWoundedTroop adds to it.
	/// </summary>
	[Transient]
	public ObservableList<Troop> woundedTroops;

	[Transient]
	private int battleGroupSize;

	/// <summary>
	/// Set by RebuildGrids to the last kind-0 building in list order. When no such building
	/// remains, the previous value is kept.
	/// </summary>
	[Transient]
	private Building cityHall;

	/// <summary>
	/// Occupancy grid of Size + 12 cells per side. It holds building footprints with no margin plus
	/// a six-cell frame on every edge.
	/// </summary>
	[Transient]
	private BitGrid grid;

	/// <summary>
	/// Same grid size, but footprints are stamped with margin 2, and MarkCentreCells is applied as
	/// well.
	/// </summary>
	[Transient]
	private BitGrid gridWithBorder;

	/// <summary>
	/// These storage fields cache the capacity totals from getResourceStoragePotential, with zero
	/// meaning unset. The paired bool fields are the storage-full flags.
	/// </summary>
	[Transient]
	private long goldStorage;

	[Transient]
	private bool isGoldStorageFull;

	[Transient]
	private long crystalStorage;

	[Transient]
	private bool isCrystalStorageFull;

	[Transient]
	private long mithrilStorage;

	[Transient]
	private bool isMithrilStorageFull;

	/// <summary>
	/// Building the UI has chosen. It can be the pending, unconfirmed one that PlaceNearestFree
	/// just added.
	/// </summary>
	[Transient]
	private Building selectedBuilding;

	[Transient]
	private bool hasPendingBuilding;

	/// <summary>
	/// Set together with lockedLoot by SetLockedLoot. The loot counts as locked while this time
	/// plus CombatLockTime seconds is later than server time.
	/// </summary>
	[Transient]
	private DateTime lockEndTime;

	[Transient]
	private ResourceLoot lockedLoot;

	[Transient]
	private bool isUnderAttack;

	[Transient]
	private DateTime lastSpied;

	[Transient]
	private bool isUnderSpy;

	[Transient]
	private bool isUnderShield;

	/// <summary>
	/// When set, GetCell asks this before the current player or the game catalog.
	/// </summary>
	[Transient]
	public ICellProvider buildingResolver;

	/// <summary>
	/// When set, GetRecord and GetTier ask this before the building database.
	/// </summary>
	[Transient]
	public IRecordQuery troopResolver;

	/// <summary>
	/// These six events are disposed in _DisposeInternal. Handlers are added and removed through
	/// the paired methods below.
	/// </summary>
	[Transient]
	private DisposableEvent buildingChangedEvent;

	[Transient]
	private DisposableEvent troopsAddedEvent;

	[Transient]
	private DisposableEvent sizeChangedEvent;

	[Transient]
	private DisposableEvent resourceChangedEvent;

	[Transient]
	private DisposableEvent researchChangedEvent;

	[Transient]
	private DisposableEvent buildingRemovedEvent;

	/// <summary>
	/// Creates the events and the three observable lists and hooks their callbacks. The Buildings
	/// and troops hooks are removed again in _DisposeInternal.
	/// </summary>
	public PlayerCity()
	{
		buildingChangedEvent = new DisposableEvent();
		troopsAddedEvent = new DisposableEvent();
		sizeChangedEvent = new DisposableEvent();
		resourceChangedEvent = new DisposableEvent();
		researchChangedEvent = new DisposableEvent();
		buildingRemovedEvent = new DisposableEvent();
		Buildings = new ObservableList<Building>(StringTable.Get2(1990674594), true, true);
		troops = new ObservableList<Troop>(StringTable.Get2(1990656764), true, true);
		woundedTroops = new ObservableList<Troop>(StringTable.Get2(1990674610), true, true);
		// Any change to Buildings rebuilds the grids and storage flags. This also happens while
		// BuildingsArray clears and refills the list.
		Buildings.CollectionChanged += OnBuildingsChanged;
		troops.PropertyChanged += OnTroopsChanged;
		woundedTroops.PropertyChanged += OnWoundedTroopsChanged;
	}

	/// <summary>
	/// Registration pairs for the six events. Each Add should be undone by its Remove, or by
	/// disposing the city, which disposes every event.
	/// </summary>
	public void AddBuildingChangedHandler(BuildingChangedHandler handler)
	{
		buildingChangedEvent.Register(handler);
	}

	public void RemoveBuildingChangedHandler(BuildingChangedHandler handler)
	{
		buildingChangedEvent.Unregister(handler);
	}

	public void AddTroopsAddedHandler(TroopsAddedHandler handler)
	{
		troopsAddedEvent.Register(handler);
	}

	public void RemoveTroopsAddedHandler(TroopsAddedHandler handler)
	{
		troopsAddedEvent.Unregister(handler);
	}

	public void AddSizeChangedHandler(EventHandler handler)
	{
		sizeChangedEvent.Register(handler);
	}

	public void RemoveSizeChangedHandler(EventHandler handler)
	{
		sizeChangedEvent.Unregister(handler);
	}

	public void AddResourceChangedHandler(ResourceChangedHandler handler)
	{
		resourceChangedEvent.Register(handler);
	}

	public void RemoveResourceChangedHandler(ResourceChangedHandler handler)
	{
		resourceChangedEvent.Unregister(handler);
	}

	public void AddResearchChangedHandler(ResearchChangedHandler handler)
	{
		researchChangedEvent.Register(handler);
	}

	public void RemoveResearchChangedHandler(ResearchChangedHandler handler)
	{
		researchChangedEvent.Unregister(handler);
	}

	public void AddBuildingRemovedHandler(Callback<Building> handler)
	{
		buildingRemovedEvent.Register(handler);
	}

	public void RemoveBuildingRemovedHandler(Callback<Building> handler)
	{
		buildingRemovedEvent.Unregister(handler);
	}

	/// <summary>
	/// Serialized form of Buildings. The setter empties the list even when given null. It parents
	/// every incoming building to this city before adding them, so they are parented by the time
	/// the list change rebuilds the grids.
	/// </summary>
	[SerializedName("G")]
	public Building[] BuildingsArray
	{
		get
		{
			return Buildings.ToArray();
		}
		set
		{
			Buildings.Clear();
			if (value != null)
			{
				foreach (Building building in value)
				{
					building.Parent = this;
				}
				Buildings.AddRange(value);
			}
		}
	}

	/// <summary>
	/// Serialized form of troops. The setter clears first, and null leaves the list empty; unlike
	/// BuildingsArray, no parent is set.
	/// </summary>
	[SerializedName("H")]
	public Troop[] TroopsArray
	{
		get
		{
			return troops.ToArray();
		}
		set
		{
			troops.Clear();
			if (value != null)
			{
				troops.AddRange(value);
			}
		}
	}

	[SerializedName("I")]
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990702797), ref name, value);
		}
	}

	/// <summary>
	/// Setting Size always rebuilds both grids, even when the value is unchanged, because
	/// RebuildGrids runs after _SetProperty unconditionally.
	/// </summary>
	[SerializedName("J")]
	public int Size
	{
		get
		{
			return size;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990674502), ref size, value);
			RebuildGrids();
		}
	}

	/// <summary>
	/// Marks a six-cell-thick frame on all four edges. For each i from 0 to 5 it marks column i
	/// with its mirror column, then row i with its mirror row. Example: Size 10 gives a 22 by 22
	/// grid; columns 0–5 and 16–21 and rows 0–5 and 16–21 are blocked, leaving the middle 10 by 10
	/// free.
	/// </summary>
	public static void MarkBorderCells(BitGrid grid)
	{
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < grid.Rows; j++)
			{
				grid[i, j] = true;
				grid[grid.Columns - i - 1, grid.Rows - j - 1] = true;
			}
			for (int k = 0; k < grid.Columns; k++)
			{
				grid[k, i] = true;
				grid[grid.Columns - k - 1, grid.Rows - i - 1] = true;
			}
		}
	}

	/// <summary>
	/// Marks bands four cells wide that start six cells in from the edge. RebuildGrids applies this
	/// only to gridWithBorder, after MarkBorderCells.
	/// </summary>
	public static void MarkCentreCells(BitGrid grid)
	{
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < grid.Rows; j++)
			{
				grid[i + 6, j + 6] = true;
			}
			for (int k = 0; k < grid.Columns; k++)
			{
				grid[k + 6, i + 6] = true;
				grid[grid.Columns - k - 1 - 6, grid.Rows - i - 1 - 6] = true;
			}
		}
	}

	[Transient]
	public bool IsLayoutMode
	{
		get
		{
			return mode == CityMode.Layout || mode == CityMode.FieldLayout;
		}
	}

	[Transient]
	public bool IsMovingBuilding
	{
		get
		{
			return isMovingBuilding;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990674513), ref isMovingBuilding, value);
		}
	}

	/// <summary>
	/// Looked up in the registry on every read, using MapCellId when it is non-empty and CityId
	/// otherwise.
	/// </summary>
	[Transient]
	public Continent Continent
	{
		get
		{
			return ContinentRegistry.Current.FindContinent((!string.IsNullOrEmpty(MapCellId)) ? MapCellId : CityId);
		}
	}

	/// <summary>
	/// Converts MapX and MapY through the continent on each read, so it follows any change to the
	/// coordinates or MapCellId.
	/// </summary>
	[Transient]
	public Vector2 MapLocation
	{
		get
		{
			return Continent.ToMapLocation(new Vector2((float)MapX, (float)MapY));
		}
	}

	[Transient]
	public MapPoint MapPoint
	{
		get
		{
			return new MapPoint
			{
				locator = Continent,
				X = MapX,
				Y = MapY
			};
		}
	}

	/// <summary>
	/// In Field mode with a linked army, this reads and writes the army's crystal, and writes are
	/// narrowed to int. Otherwise the getter sums storage buildings plus hall loot through
	/// getResourceStored, and the setter redistributes through setResourceStored.
	/// </summary>
	[Transient]
	public long Crystal
	{
		get
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				return linkedArmy.Crystal;
			}
			return getResourceStored(StringTable.Get2(1990697941), 3, ref crystal);
		}
		set
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				linkedArmy.Crystal = (int)value;
			}
			else
			{
				setResourceStored(StringTable.Get2(1990697941), 3, value, ref crystal);
			}
		}
	}

	/// <summary>
	/// Stored minus what an ongoing attack has locked. Example: 5000 stored with 1200 locked gives
	/// 3800. The cost checks in this class use this figure, not Crystal.
	/// </summary>
	[Transient]
	public long CrystalAvailable
	{
		get
		{
			return Crystal - LockedCrystal;
		}
	}

	/// <summary>
	/// Same routing as Crystal, using storage kind 4 and the army's mithril.
	/// </summary>
	[Transient]
	public long Mithril
	{
		get
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				return linkedArmy.Mithril;
			}
			return getResourceStored(StringTable.Get2(1990697981), 4, ref mithril);
		}
		set
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				linkedArmy.Mithril = (int)value;
			}
			else
			{
				setResourceStored(StringTable.Get2(1990697981), 4, value, ref mithril);
			}
		}
	}

	[Transient]
	public long MithrilAvailable
	{
		get
		{
			return Mithril - LockedMithril;
		}
	}

	/// <summary>
	/// Same routing as Crystal, using storage kind 18 and the army's gold.
	/// </summary>
	[Transient]
	public long Gold
	{
		get
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				return linkedArmy.Gold;
			}
			return getResourceStored(StringTable.Get2(1990697867), 18, ref gold);
		}
		set
		{
			if (mode == CityMode.Field && linkedArmy != null)
			{
				linkedArmy.Gold = (int)value;
			}
			else
			{
				setResourceStored(StringTable.Get2(1990697867), 18, value, ref gold);
			}
		}
	}

	[Transient]
	public long GoldAvailable
	{
		get
		{
			return Gold - LockedGold;
		}
	}

	/// <summary>
	/// Sums the Inventory of every built (level above 0) building of the given kind, then adds the
	/// city hall's loot for kinds 3, 4 and 18. When a list is passed, the counted buildings are
	/// appended so setResourceStored can redistribute over exactly those. Example: two kind-3
	/// buildings holding 400 and 600 plus 150 crystal of hall loot give 1150.
	/// </summary>
	private long getResourceStored(int type, List<Building> buildings)
	{
		long num = 0L;
		for (int i = 0; i < Buildings.Count; i++)
		{
			if (Buildings[i].Level > 0L && Buildings[i].BuildingKind == type)
			{
				num += Buildings[i].Inventory;
				if (buildings != null)
				{
					buildings.Add(Buildings[i]);
				}
			}
		}
		if (CityHall != null && CityHall.Loot != null)
		{
			switch (type)
			{
			case 3:
				num += CityHall.Loot.Crystal;
				break;
			case 4:
				num += CityHall.Loot.Mithril;
				break;
			case 18:
				num += CityHall.Loot.Gold;
				break;
			}
		}
		return num;
	}

	/// <summary>
	/// Moves each resource from the hall's loot into storage when there is both loot and free
	/// storage. Zeroing the loot before assigning is required: the getter adds hall loot to the
	/// total, so leaving it in place would count it twice. The setter then places the sum into
	/// buildings and parks whatever does not fit back in the loot.
	/// </summary>
	private void CollectLoot()
	{
		Building hall = CityHall;
		if (hall != null && hall.Loot != null)
		{
			bool flag = false;
			BeginUpdate();
			if (hall.Loot.Crystal > 0L && CrystalStorageAvailable > 0L)
			{
				long collected = hall.Loot.Crystal;
				hall.Loot.Crystal = 0L;
				Crystal = Crystal + collected;
				flag = true;
			}
			if (hall.Loot.Mithril > 0L && MithrilStorageAvailable > 0L)
			{
				long collected = hall.Loot.Mithril;
				hall.Loot.Mithril = 0L;
				Mithril = Mithril + collected;
				flag = true;
			}
			if (hall.Loot.Gold > 0L && GoldStorageAvailable > 0L)
			{
				long collected = hall.Loot.Gold;
				hall.Loot.Gold = 0L;
				Gold = Gold + collected;
				flag = true;
			}
			EndUpdate();
			// Sub-command 233 carries only the city id. It is sent only if at least one resource
			// actually moved.
			if (flag)
			{
				int subCommand = 233;
				BatchCommandRequest request = new BatchCommandRequest
				{
					CityId = CityId
				};
				UserBatchCommand.Execute(subCommand, request, ServerClock.Now());
				SceneServices.Instance().Refresh();
			}
		}
	}

	/// <summary>
	/// Re-reads all three totals, so the cached fields and their property notifications catch up
	/// after battle loot changed building inventories.
	/// </summary>
	private void CalculateResources()
	{
		getResourceStored(StringTable.Get2(1990697941), 3, ref crystal);
		getResourceStored(StringTable.Get2(1990697981), 4, ref mithril);
		getResourceStored(StringTable.Get2(1990697867), 18, ref gold);
	}

	/// <summary>
	/// Returns the live total and syncs the cache. A zero cache is filled silently; a differing
	/// non-zero cache raises a property change and refreshes every building's next-level readiness.
	/// Because zero means unset, a total falling to zero does notify, but one rising from zero does
	/// not.
	/// </summary>
	private long getResourceStored(string propertyName, int buildingType, ref long stored)
	{
		long num = getResourceStored(buildingType, null);
		if (stored == 0L)
		{
			stored = num;
		}
		else if (stored != num)
		{
			_SetProperty(propertyName, ref stored, num);
			NotifyStorageChanged();
		}
		return num;
	}

	/// <summary>
	/// Makes the stored total equal value. Any decrease is first taken out of the hall's loot. Then
	/// the counted buildings are walked in rounds, each building receiving an equal share of the
	/// remaining difference, clamped between 0 and its Storage, and buildings that reach a bound
	/// drop out. Whatever the buildings cannot take goes to the hall's loot. Finally the cache, the
	/// readiness and that resource's full flag are refreshed.
	/// </summary>
	private long setResourceStored(string propertyName, int buildingType, long value, ref long stored)
	{
		List<Building> buildings = new List<Building>();
		long num = getResourceStored(buildingType, buildings);
		// The hall gets an empty loot object if it has none, so both loot adjustments below can
		// write to it.
		if (CityHall != null)
		{
			if (CityHall.Loot == null)
			{
				CityHall.Loot = new ResourceLoot();
			}
			// A decrease is served from loot first. Example: total 1150 with 150 loot and value
			// 1000; min(150, 150) comes off the loot, num becomes 1000, and no building is
			// touched.
			if (value < num)
			{
				switch (buildingType)
				{
				case 3:
					if (CityHall.Loot.Crystal > 0L)
					{
						long num2 = Math.Min(CityHall.Loot.Crystal, num - value);
						CityHall.Loot.Crystal -= num2;
						num -= num2;
					}
					break;
				case 4:
					if (CityHall.Loot.Mithril > 0L)
					{
						long num2 = Math.Min(CityHall.Loot.Mithril, num - value);
						CityHall.Loot.Mithril -= num2;
						num -= num2;
					}
					break;
				case 18:
					if (CityHall.Loot.Gold > 0L)
					{
						long num2 = Math.Min(CityHall.Loot.Gold, num - value);
						CityHall.Loot.Gold -= num2;
						num -= num2;
					}
					break;
				}
			}
		}
		// Example increase: value 1200, num 1000, two buildings holding 400 and 600 with Storage
		// 700. The share is 200 / 2 = 100. The first building goes to 500; the second reaches 700
		// and drops out; num is now 1200, so the loop ends.
		while (value != num && buildings.Count > 0)
		{
			// Integer division rounds the share to 0 when the difference is smaller than the
			// building count (3 over 5 buildings gives 0). The share is then forced to 1 or -1 so
			// every pass still moves.
			long num3 = (value - num) / buildings.Count;
			if (num3 == 0L)
			{
				num3 = ((value > num) ? 1 : (-1));
			}
			int i = 0;
			while (i < buildings.Count && value != num)
			{
				Building building = buildings[i];
				RecordRange info = building.Info;
				if (num3 > 0L)
				{
					// Adding past Storage fills the building to exactly Storage and counts only
					// what fit. A full building leaves the round, and the next index is then the
					// building that followed it.
					if (building.Inventory + num3 <= info.Storage)
					{
						building.Inventory += num3;
						num += num3;
					}
					else
					{
						num += info.Storage - building.Inventory;
						building.Inventory = info.Storage;
					}
					if (building.Inventory < info.Storage)
					{
						i++;
					}
					else
					{
						buildings.RemoveAt(i);
					}
				}
				else
				{
					// Removal stops at zero, counting only what the building held. An empty
					// building leaves the round.
					if (building.Inventory > 0L)
					{
						if (building.Inventory + num3 >= 0L)
						{
							building.Inventory += num3;
							num += num3;
						}
						else
						{
							num -= building.Inventory;
							building.Inventory = 0L;
						}
					}
					if (building.Inventory > 0L)
					{
						i++;
					}
					else
					{
						buildings.RemoveAt(i);
					}
				}
			}
		}
		// A surplus the buildings could not hold, including the whole amount when there are no
		// storage buildings, lands in the hall's loot so the total reaches value. With no city
		// hall the surplus is not stored, and num stays below value. A decrease that loot and
		// buildings could not cover leaves num above value.
		if (CityHall != null && value > num)
		{
			switch (buildingType)
			{
			case 3:
				CityHall.Loot.Crystal += value - num;
				num = value;
				break;
			case 4:
				CityHall.Loot.Mithril += value - num;
				num = value;
				break;
			case 18:
				CityHall.Loot.Gold += value - num;
				num = value;
				break;
			}
		}
		// The cache receives the amount actually placed, which is what the method returns.
		_SetProperty(propertyName, ref stored, num);
		NotifyStorageChanged();
		switch (buildingType)
		{
		case 3:
			NotifyCrystalStorageChanged();
			break;
		case 4:
			NotifyMithrilStorageChanged();
			break;
		case 18:
			NotifyGoldStorageChanged();
			break;
		}
		return num;
	}

	/// <summary>
	/// Recounted on every read with Troop.CalculateUnitCount, and the result is written back
	/// through _SetProperty.
	/// </summary>
	[Transient]
	public long TotalTroopCount
	{
		get
		{
			CalculateTotalTroopCount();
			return troopCount;
		}
	}

	private void CalculateTotalTroopCount()
	{
		_SetProperty(StringTable.Get2(1990663012), ref troopCount, Troop.CalculateUnitCount(troops));
	}

	/// <summary>
	/// Sum of Info.Capacity over kind-7 buildings. Unlike the storage sums, level-0 buildings are
	/// included.
	/// </summary>
	[Transient]
	public long TotalTroopCapacity
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 7L)
				{
					num += Buildings[i].Info.Capacity;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Capacity minus the current player's troop count, then minus each building's troops in
	/// training, stopping once the figure is zero or below. Example: capacity 500, player 420,
	/// buildings training 50 and 40; 80 becomes 30, then -10. A negative result means over
	/// capacity.
	/// </summary>
	[Transient]
	public long AvailableTroopCapacity
	{
		get
		{
			long num = TotalTroopCapacity - Player.Current.TotalTroopCount;
			if (num > 0L)
			{
				for (int i = 0; i < Buildings.Count; i++)
				{
					if (num <= 0L)
					{
						break;
					}
					num -= Buildings[i].TotalTroopsInTraining;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Storage of the first kind-9 building in list order, or 0 when there is none.
	/// </summary>
	[Transient]
	public long MaxArmySize
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 9L)
				{
					num = Buildings[i].Info.Storage;
					break;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Production of the first kind-9 building in list order, or 0 when there is none.
	/// </summary>
	[Transient]
	public long MaxMarchQueue
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 9L)
				{
					num = Buildings[i].Info.Production;
					break;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Recounted from woundedTroops on every read, like TotalTroopCount.
	/// </summary>
	[Transient]
	public long TotalWoundedTroop
	{
		get
		{
			CalculateTotalWoundedTroop();
			return woundedTroopsCount;
		}
	}

	private void CalculateTotalWoundedTroop()
	{
		_SetProperty(StringTable.Get2(1990674552), ref woundedTroopsCount, Troop.CalculateUnitCount(woundedTroops));
	}

	/// <summary>
	/// A set name wins; otherwise OwnerKind picks between two localized fallbacks.
	/// </summary>
	[Transient]
	public string DisplayName
	{
		get
		{
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}
			return (OwnerKind != 0L) ? Localization.Get(StringTable.Get2(1990714565)) : Localization.Get(StringTable.Get2(1990662012));
		}
	}

	[SerializedName("K")]
	public int Background
	{
		get
		{
			return background;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990709959), ref background, value);
		}
	}

	[SerializedName("L")]
	public DateTime RecoverStart
	{
		get
		{
			return recoverStart;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990674432), ref recoverStart, value);
		}
	}

	[SerializedName("M")]
	public float RecoverRate
	{
		get
		{
			return recoverRate;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990674451), ref recoverRate, value);
		}
	}

	[SerializedName("O")]
	public Troop[] WoundedTroopsArray
	{
		get
		{
			return woundedTroops.ToArray();
		}
		set
		{
			woundedTroops.Clear();
			if (value != null)
			{
				woundedTroops.AddRange(value);
			}
		}
	}

	[SerializedName("P")]
	public int BattleGroupSize
	{
		get
		{
			return battleGroupSize;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990674469), ref battleGroupSize, value);
		}
	}

	/// <summary>
	/// Half the grid width. CanPlaceAt adds it to shift city coordinates into grid indices.
	/// Example: Size 10 gives a 22-wide grid and an offset of 11.
	/// </summary>
	[Transient]
	public int ViewOffsetX
	{
		get
		{
			return grid.Columns / 2;
		}
	}

	[Transient]
	public int ViewOffsetY
	{
		get
		{
			return grid.Rows / 2;
		}
	}

	/// <summary>
	/// Area a building's bounding box must lie inside, per IsPlacementValid and FitsInView.
	/// Example: Size 20 gives X = Y = -6, width 17 and height 13.
	/// </summary>
	[Transient]
	public Rectangle ViewRect
	{
		get
		{
			Rectangle result = new Rectangle();
			result.X = Size / -2 + 4;
			result.Y = Size / -2 + 4;
			result.Width = Size - 4 + 1;
			result.Height = Size - 8 + 1;
			return result;
		}
	}

	[Transient]
	public Building CityHall
	{
		get
		{
			return cityHall;
		}
	}

	[Transient]
	public IGridSize Grid
	{
		get
		{
			return grid;
		}
	}

	/// <summary>
	/// True when the grid tile under the shifted point is 0, that is, not covered by a footprint or
	/// the frame.
	/// </summary>
	public bool CanPlaceAt(Point point)
	{
		return grid.GetTile((int)(point.X + ViewOffsetX), (int)(point.Y + ViewOffsetX)) == 0;
	}

	[Transient]
	public IGridSize GridWithBorder
	{
		get
		{
			return gridWithBorder;
		}
	}

	[Transient]
	public bool IsArmy
	{
		get
		{
			return OwnerKind == 1L;
		}
	}

	/// <summary>
	/// In Field or Preview mode with a linked army, this is the army's gold load. Otherwise it is
	/// the summed Storage of built kind-18 buildings.
	/// </summary>
	[Transient]
	public long GoldStorage
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return linkedArmy.GetArmyGoldLoad(this);
			}
			return getResourceStoragePotential(StringTable.Get2(1990715274), 18, ref goldStorage);
		}
	}

	/// <summary>
	/// In army mode: load minus carried gold, never below zero. Otherwise free space is summed per
	/// building against EffectiveCapacity, with each building clamped at zero so an overfull one
	/// cannot cancel out room in another.
	/// </summary>
	[Transient]
	public long GoldStorageAvailable
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return Math.Max(0L, GoldStorage - linkedArmy.Gold);
			}
			return getResourceStorageAvailable(18);
		}
	}

	/// <summary>
	/// Sums Info.Capacity of built kind-18 buildings, never counting a negative value.
	/// </summary>
	[Transient]
	public long GoldStorageProtected
	{
		get
		{
			return getResourceStorageProtected(18);
		}
	}

	/// <summary>
	/// Sums Production of built kind-0 buildings. The crystal and mithril rates use kinds 1 and 2.
	/// </summary>
	[Transient]
	public long GoldProductionRate
	{
		get
		{
			return getResourceStorageProductivity(0);
		}
	}

	/// <summary>
	/// Recomputed on every read. It is full when nothing is available, so in army mode it is also
	/// true when the army has no free load.
	/// </summary>
	[Transient]
	public bool IsGoldStorageFull
	{
		get
		{
			return NotifyGoldStorageChanged();
		}
	}

	private bool NotifyGoldStorageChanged()
	{
		_SetProperty(StringTable.Get2(1990675403), ref isGoldStorageFull, GoldStorageAvailable == 0L);
		return isGoldStorageFull;
	}

	/// <summary>
	/// Army mode uses GetArmyResourceLoad here, the same call MithrilStorage uses.
	/// </summary>
	[Transient]
	public long CrystalStorage
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return linkedArmy.GetArmyResourceLoad(this);
			}
			return getResourceStoragePotential(StringTable.Get2(1990715344), 3, ref crystalStorage);
		}
	}

	[Transient]
	public long CrystalStorageAvailable
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return Math.Max(0L, CrystalStorage - linkedArmy.Crystal);
			}
			return getResourceStorageAvailable(3);
		}
	}

	[Transient]
	public long CrystalStorageProtected
	{
		get
		{
			return getResourceStorageProtected(3);
		}
	}

	[Transient]
	public long CrystalProductionRate
	{
		get
		{
			return getResourceStorageProductivity(1);
		}
	}

	[Transient]
	public bool IsCrystalStorageFull
	{
		get
		{
			return NotifyCrystalStorageChanged();
		}
	}

	private bool NotifyCrystalStorageChanged()
	{
		_SetProperty(StringTable.Get2(1990675411), ref isCrystalStorageFull, CrystalStorageAvailable == 0L);
		return isCrystalStorageFull;
	}

	[Transient]
	public long MithrilStorage
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return linkedArmy.GetArmyResourceLoad(this);
			}
			return getResourceStoragePotential(StringTable.Get2(1990715365), 4, ref mithrilStorage);
		}
	}

	[Transient]
	public long MithrilStorageAvailable
	{
		get
		{
			if ((mode == CityMode.Field || mode == CityMode.Preview) && linkedArmy != null)
			{
				return Math.Max(0L, MithrilStorage - linkedArmy.Mithril);
			}
			return getResourceStorageAvailable(4);
		}
	}

	[Transient]
	public long MithrilStorageProtected
	{
		get
		{
			return getResourceStorageProtected(4);
		}
	}

	[Transient]
	public long MithrilProductionRate
	{
		get
		{
			return getResourceStorageProductivity(2);
		}
	}

	[Transient]
	public bool IsMithrilStorageFull
	{
		get
		{
			return NotifyMithrilStorageChanged();
		}
	}

	private bool NotifyMithrilStorageChanged()
	{
		_SetProperty(StringTable.Get2(1990675454), ref isMithrilStorageFull, MithrilStorageAvailable == 0L);
		return isMithrilStorageFull;
	}

	/// <summary>
	/// Re-reads storage capacity only for the resource the given building holds. Buildings of other
	/// kinds cause no update.
	/// </summary>
	private void NotifyStorageChanged(Building building)
	{
		switch (building.BuildingKind)
		{
		case 3L:
			getResourceStoragePotential(StringTable.Get2(1990715344), 3, ref crystalStorage);
			break;
		case 4L:
			getResourceStoragePotential(StringTable.Get2(1990715365), 4, ref mithrilStorage);
			break;
		case 18L:
			getResourceStoragePotential(StringTable.Get2(1990715274), 18, ref goldStorage);
			break;
		}
	}

	/// <summary>
	/// Sums Info.Storage of built buildings of the kind and syncs the cache the same way
	/// getResourceStored does (zero meaning unset). It then recomputes that resource's full flag.
	/// </summary>
	private long getResourceStoragePotential(string propertyName, int type, ref long stored)
	{
		long num = 0L;
		foreach (Building building in Buildings)
		{
			if (building.Level > 0L && building.BuildingKind == type)
			{
				num += building.Info.Storage;
			}
		}
		if (stored == 0L)
		{
			stored = num;
		}
		else if (stored != num)
		{
			_SetProperty(propertyName, ref stored, num);
		}
		switch (type)
		{
		case 3:
			NotifyCrystalStorageChanged();
			break;
		case 4:
			NotifyMithrilStorageChanged();
			break;
		case 18:
			NotifyGoldStorageChanged();
			break;
		}
		return num;
	}

	/// <summary>
	/// Free space per built building is EffectiveCapacity minus Inventory, floored at zero before
	/// summing.
	/// </summary>
	private long getResourceStorageAvailable(int type)
	{
		long num = 0L;
		foreach (Building building in Buildings)
		{
			if (building.Level > 0L && building.BuildingKind == type)
			{
				num += Math.Max(0L, building.EffectiveCapacity - building.Inventory);
			}
		}
		return num;
	}

	private long getResourceStorageProtected(int type)
	{
		long num = 0L;
		foreach (Building building in Buildings)
		{
			if (building.Level > 0L && building.BuildingKind == type)
			{
				num += Math.Max(0L, building.Info.Capacity);
			}
		}
		return num;
	}

	private long getResourceStorageProductivity(int type)
	{
		long num = 0L;
		foreach (Building building in Buildings)
		{
			if (building.Level > 0L && building.BuildingKind == type)
			{
				num += Math.Max(0L, building.Info.Production);
			}
		}
		return num;
	}

	/// <summary>
	/// The setter always notifies, even for the same building, and then re-evaluates
	/// HasPendingBuilding because the selection may be the pending one.
	/// </summary>
	[Transient]
	public Building SelectedBuilding
	{
		get
		{
			return selectedBuilding;
		}
		set
		{
			selectedBuilding = value;
			_NotifyPropertyChanged(StringTable.Get2(1990675353));
			NotifyHasPendingBuilding();
		}
	}

	[Transient]
	public bool HasPendingBuilding
	{
		get
		{
			return NotifyHasPendingBuilding();
		}
	}

	/// <summary>
	/// A building with State -1 is pending. The selection is checked first, then every building. A
	/// change notification is raised only when the flag flips.
	/// </summary>
	private bool NotifyHasPendingBuilding()
	{
		bool flag = false;
		if (SelectedBuilding != null && SelectedBuilding.State == -1L)
		{
			flag = true;
		}
		else
		{
			foreach (Building building in Buildings)
			{
				if (building.State == -1L)
				{
					flag = true;
					break;
				}
			}
		}
		if (flag != hasPendingBuilding)
		{
			_SetProperty(StringTable.Get2(1990697916), ref hasPendingBuilding, flag);
		}
		return flag;
	}

	/// <summary>
	/// Non-zero only while IsUnderAttack holds and locked loot was set. Reading it also
	/// re-evaluates the attack flag. The mithril and gold variants behave the same way.
	/// </summary>
	[Transient]
	public long LockedCrystal
	{
		get
		{
			return (!IsUnderAttack || lockedLoot == null) ? 0L : lockedLoot.Crystal;
		}
	}

	[Transient]
	public long LockedMithril
	{
		get
		{
			return (!IsUnderAttack || lockedLoot == null) ? 0L : lockedLoot.Mithril;
		}
	}

	[Transient]
	public long LockedGold
	{
		get
		{
			return (!IsUnderAttack || lockedLoot == null) ? 0L : lockedLoot.Gold;
		}
	}

	/// <summary>
	/// Stores the lock and immediately recomputes IsUnderAttack, so the Available properties
	/// reflect it at once.
	/// </summary>
	public void SetLockedLoot(DateTime endTime, ResourceLoot loot)
	{
		lockEndTime = endTime;
		lockedLoot = loot;
		NotifyLockResourceChanged();
	}

	[Transient]
	public bool IsUnderAttack
	{
		get
		{
			return NotifyLockResourceChanged();
		}
	}

	/// <summary>
	/// Example: a lock ending at time T with CombatLockTime 300 keeps the city under attack until T
	/// plus 300 seconds of server time.
	/// </summary>
	private bool NotifyLockResourceChanged()
	{
		_SetProperty(StringTable.Get2(1990715292), ref isUnderAttack, lockEndTime.AddSeconds((double)GameConfig.Current.CombatLockTime) > ServerClock.Now());
		return isUnderAttack;
	}

	/// <summary>
	/// The setter recomputes IsUnderSpy right away.
	/// </summary>
	[Transient]
	public DateTime LastSpy
	{
		get
		{
			return lastSpied;
		}
		set
		{
			lastSpied = value;
			NotifyIsUnderSpyChanged();
		}
	}

	[Transient]
	public bool IsUnderSpy
	{
		get
		{
			return NotifyIsUnderSpyChanged();
		}
	}

	/// <summary>
	/// Under spy while the last spy time plus SpyRevealTime minutes is later than server time.
	/// </summary>
	private bool NotifyIsUnderSpyChanged()
	{
		_SetProperty(StringTable.Get2(1990675360), ref isUnderSpy, lastSpied.AddMinutes((double)GameConfig.Current.SpyRevealTime) > ServerClock.Now());
		return isUnderSpy;
	}

	[Transient]
	public bool IsUnderShield
	{
		get
		{
			return NotifyIsUnderShieldChanged();
		}
	}

	/// <summary>
	/// Only a Normal-mode city can be shielded. It checks whether the current player's buff 0 is
	/// valid at server time.
	/// </summary>
	private bool NotifyIsUnderShieldChanged()
	{
		_SetProperty(StringTable.Get2(1990675377), ref isUnderShield, mode == CityMode.Normal && Player.Current.HasValidBuff(0, ServerClock.Now()));
		return isUnderShield;
	}

	/// <summary>
	/// Counts kind-56 buildings that are not pending.
	/// </summary>
	[Transient]
	public int BuilderCount
	{
		get
		{
			return CountBuildingsOfType(56);
		}
	}

	/// <summary>
	/// A builder is busy for each building in State 0 or 2, and for each working kind-10 building
	/// in State 1. The result never goes negative. Example: 3 builders, one building in State 0 and
	/// one working kind-10 building leave 1. HasFreeBuilder counts differently, assuming at least
	/// one builder.
	/// </summary>
	[Transient]
	public int AvailableBuilderCount
	{
		get
		{
			int num = 0;
			for (int i = 0; i < Buildings.Count; i++)
			{
				long state = Buildings[i].State;
				if (state == 0L || state == 2L)
				{
					num++;
				}
				else if (state == 1L && Buildings[i].IsWorking && Buildings[i].BuildingKind == 10L)
				{
					num++;
				}
			}
			return Math.Max(0, BuilderCount - num);
		}
	}

	[Transient]
	public int SageCount
	{
		get
		{
			return CountBuildingsOfType(57);
		}
	}

	/// <summary>
	/// Outside Normal mode this is always 0. Each kind-7 or kind-17 building with troops in
	/// training occupies one sage.
	/// </summary>
	[Transient]
	public int AvailableSageCount
	{
		get
		{
			int num = 0;
			if (mode == CityMode.Normal)
			{
				int num2 = 0;
				for (int i = 0; i < Buildings.Count; i++)
				{
					long buildingType = Buildings[i].BuildingKind;
					if (buildingType != 7L && buildingType != 17L)
					{
						continue;
					}
					if (Buildings[i].TotalTroopsInTraining > 0L)
					{
						num2++;
					}
				}
				num = Math.Max(0, SageCount - num2);
			}
			return num;
		}
	}

	/// <summary>
	/// Indexes ExtraBuilderCost by the current builder count and repeats the last entry beyond the
	/// end. Example: a table of three entries with 5 builders uses index 2.
	/// </summary>
	[Transient]
	public int NextBuilderCost
	{
		get
		{
			int result = -1;
			int builderCount = BuilderCount;
			if (builderCount < GameConfig.Current.ExtraBuilderCost.Length)
			{
				result = GameConfig.Current.ExtraBuilderCost[builderCount];
			}
			else
			{
				result = GameConfig.Current.ExtraBuilderCost[GameConfig.Current.ExtraBuilderCost.Length - 1];
			}
			return result;
		}
	}

	/// <summary>
	/// Same rule as NextBuilderCost, applied to ExtraSageCost and SageCount.
	/// </summary>
	[Transient]
	public int NextSageCost
	{
		get
		{
			int result = -1;
			int sageCount = SageCount;
			if (sageCount < GameConfig.Current.ExtraSageCost.Length)
			{
				result = GameConfig.Current.ExtraSageCost[sageCount];
			}
			else
			{
				result = GameConfig.Current.ExtraSageCost[GameConfig.Current.ExtraSageCost.Length - 1];
			}
			return result;
		}
	}

	/// <summary>
	/// Hall capacity under key 1 minus the space used by space type 1. The defense and decoration
	/// variants pair keys 11 and 30 with space types 2 and 4, the same pairs HasSpaceFor uses. All
	/// three need a city hall.
	/// </summary>
	[Transient]
	public int ResourceBuildingSpace
	{
		get
		{
			return CityHall.Info.GetCapacity(1) - UsedBuildingSpace(1);
		}
	}

	[Transient]
	public int DefenseBuildingSpace
	{
		get
		{
			return CityHall.Info.GetCapacity(11) - UsedBuildingSpace(2);
		}
	}

	[Transient]
	public int DecorationBuildingSpace
	{
		get
		{
			return CityHall.Info.GetCapacity(30) - UsedBuildingSpace(4);
		}
	}

	/// <summary>
	/// Resolution order: the injected resolver, then the current player, then the game catalog.
	/// Returns null when none is available.
	/// </summary>
	public GridCell GetCell(int type, int level = 0)
	{
		GridCell cell = null;
		if (buildingResolver != null)
		{
			cell = buildingResolver.GetCell(type, level);
		}
		else if (Player.Current != null)
		{
			cell = Player.Current.GetCell(type, level);
		}
		else if (GameCatalog.Current != null)
		{
			cell = GameCatalog.Current.FindCell(type, level);
		}
		return cell;
	}

	/// <summary>
	/// Asks troopResolver, then BuildingDatabase. TryPlaceBuilding also uses it for level-1
	/// building records.
	/// </summary>
	public RecordRange GetRecord(long id, long level)
	{
		RecordRange record = null;
		if (troopResolver != null)
		{
			record = troopResolver.GetRecord(id, level);
		}
		else if (BuildingDatabase.Current != null)
		{
			record = BuildingDatabase.Current.GetRecord(id, level);
		}
		return record;
	}

	public int GetTier(long id)
	{
		int result = 0;
		if (troopResolver != null)
		{
			result = troopResolver.GetTier(id);
		}
		else if (BuildingDatabase.Current != null)
		{
			result = BuildingDatabase.Current.GetTier(id);
		}
		return result;
	}

	/// <summary>
	/// Counts troops in training at kind-7 and kind-8 buildings. TroopsInHealing below counts kind
	/// 17.
	/// </summary>
	[Transient]
	public long TroopsInTraining
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 7L || Buildings[i].BuildingKind == 8L)
				{
					num += Buildings[i].TotalTroopsInTraining;
				}
			}
			return num;
		}
	}

	[Transient]
	public long TroopsInHealing
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 17L)
				{
					num += Buildings[i].TotalTroopsInTraining;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Sums the Cost.Space of kind-17 buildings, whatever their level.
	/// </summary>
	[Transient]
	public long ProtectedTroopsCapacity
	{
		get
		{
			long num = 0L;
			for (int i = 0; i < Buildings.Count; i++)
			{
				if (Buildings[i].BuildingKind == 17L)
				{
					num += Buildings[i].Info.Cost.Space;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Sums Info.FactionCapacity over every built building, whatever its kind.
	/// </summary>
	public long TotalFactionCapacity()
	{
		long num = 0L;
		foreach (Building building in Buildings)
		{
			if (building.Level > 0L)
			{
				num += building.Info.FactionCapacity;
			}
		}
		return num;
	}

	/// <summary>
	/// Adds every building's Loot into a new object. Nothing is cleared here.
	/// </summary>
	public ResourceLoot CollectAllLoot()
	{
		ResourceLoot resourceLoot = new ResourceLoot();
		for (int i = 0; i < Buildings.Count; i++)
		{
			resourceLoot.Increase(Buildings[i].Loot);
		}
		return resourceLoot;
	}

	/// <summary>
	/// No State or Level check is made, so a pending building already counts against the space.
	/// </summary>
	public int UsedBuildingSpace(int spaceType)
	{
		int num = 0;
		for (int i = 0; i < Buildings.Count; i++)
		{
			RecordRange info = Buildings[i].Info;
			if (info.SpaceType == spaceType)
			{
				num += info.Cost.Space;
			}
		}
		return num;
	}

	/// <summary>
	/// Creates both grids anew at Size + 12 per side and stamps every footprint, with margin 0 on
	/// grid and 2 on gridWithBorder. It records the city hall and refreshes each building's
	/// readiness, then blocks the frame and raises the size-changed event. It runs on every Size
	/// write and every Buildings change.
	/// </summary>
	public void RebuildGrids()
	{
		grid = new BitGrid(Size + 12, Size + 12);
		gridWithBorder = new BitGrid(Size + 12, Size + 12);
		for (int i = 0; i < Buildings.Count; i++)
		{
			Building building = Buildings[i];
			building.Info.PlaceOn(grid, (int)building.X, (int)building.Y, true, 0);
			building.Info.PlaceOn(gridWithBorder, (int)building.X, (int)building.Y, true, 2);
			if (building.BuildingKind == 0L)
			{
				cityHall = building;
			}
			building.RefreshNextLevelReady();
		}
		MarkBorderCells(grid);
		MarkBorderCells(gridWithBorder);
		MarkCentreCells(gridWithBorder);
		sizeChangedEvent.Invoke(this, null);
	}

	/// <summary>
	/// Per-frame update: advances building timers and recomputes the status flags at server time.
	/// </summary>
	public void OnUpdate()
	{
		RefreshBuildingState(ServerClock.Now());
	}

	/// <summary>
	/// Snaps both coordinates to a parity chosen from (Size minus footprint width) / 2. Example:
	/// Size 20 and width 3 give 17 / 2 = 8, which is even.
	/// </summary>
	public Point GetAvailableLocation(Building building, int centerX, int centerY)
	{
		bool even = MineriaExtensions.IsEven((Size - building.Info.Template.Width) / 2);
		Point result = new Point();
		result.X = MineriaExtensions.SnapTo(centerX, even);
		result.Y = MineriaExtensions.SnapTo(centerY, even);
		return result;
	}

	/// <summary>
	/// Valid when the box lies inside ViewRect and overlaps no other building. The building itself
	/// is skipped, so it may already be in Buildings.
	/// </summary>
	public bool IsPlacementValid(Building building)
	{
		bool result = ViewRect.Contains(building.BoundingBox);
		if (result)
		{
			foreach (Building building2 in Buildings)
			{
				if (building2 != building && building.BoundingBox.IsOverlapped(building2.BoundingBox))
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// No building is excluded here, and overlap is checked even after the view test has already
	/// failed.
	/// </summary>
	public bool FitsInView(Rectangle rect)
	{
		bool result = ViewRect.Contains(rect);
		foreach (Building building in Buildings)
		{
			if (rect.IsOverlapped(building.BoundingBox))
			{
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// A required level of 0 or below means there is no requirement. Kind -1 checks the player's
	/// level and fails when no player is set. Otherwise any building of that kind at or above the
	/// level satisfies it.
	/// </summary>
	public bool MeetsRequirement(long requiredBuildingType, long requiredLevel)
	{
		bool result = false;
		if (requiredLevel > 0L)
		{
			if (requiredBuildingType == -1L)
			{
				if (Player.IsCurrentUserSet)
				{
					result = Player.Current.Level >= requiredLevel;
				}
			}
			else
			{
				foreach (Building building in Buildings)
				{
					if (building.BuildingKind == requiredBuildingType && building.Level >= requiredLevel)
					{
						result = true;
						break;
					}
				}
			}
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Searches outward in square rings of radius i up to Size - 1, trying eight mirrored offsets
	/// per step; at i = 0 these are all the start point. Each try moves the building to a snapped
	/// spot and tests it. On success the building is added and selected. On failure an
	/// invalid-position error is queued, and the building keeps the last coordinates tried.
	/// </summary>
	public bool PlaceNearestFree(Building building, int startX, int startY)
	{
		bool flag = false;
		for (int i = 0; i < Size && !flag; i++)
		{
			for (int j = 0; j <= i && !flag; j++)
			{
				if (!flag)
				{
					flag = placeBuilding(building, startX + i, startY + j);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX + i, startY - j);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX - i, startY + j);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX - i, startY - j);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX + j, startY + i);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX + j, startY - i);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX - j, startY + i);
				}
				if (!flag)
				{
					flag = placeBuilding(building, startX - j, startY - i);
				}
			}
		}
		if (flag)
		{
			Buildings.Add(building);
			SelectedBuilding = building;
			NotifyHasPendingBuilding();
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_INVALID_POSITION);
		}
		return flag;
	}

	/// <summary>
	/// Checks run in this order: hall space, build requirement, gems, the three available
	/// resources, then a free builder. Missing resources open a gem offer whose dismissal calls the
	/// context's OnPurchased. A missing builder opens a wait dialog on the earliest build timer.
	/// Returns true when the building was placed or a dialog was shown.
	/// </summary>
	public bool TryPlaceBuilding(long buildingType, int startX, int startY)
	{
		BuildingPlacementContext context = new BuildingPlacementContext();
		context.buildingKind = buildingType;
		context.startX = startX;
		context.startY = startY;
		context.city = this;
		bool result = false;
		context.record = GetRecord(context.buildingKind, 1L);
		if (HasSpaceFor(context.record))
		{
			if (MeetsRequirement(context.record.Cost.RequiredBuildingKind, context.record.Cost.RequiredLevel))
			{
				if (Player.Current.Gem >= context.record.Cost.Gem)
				{
					if (CrystalAvailable >= context.record.Cost.Crystal && MithrilAvailable >= context.record.Cost.Mithril && GoldAvailable >= context.record.Cost.Gold)
					{
						if (HasFreeBuilder(context.buildingKind))
						{
							DateTime time = ServerClock.Now();
							Building building = new Building();
							// The new building's id is the clock's tick count. State -1 marks it
							// pending, and level 0 keeps it out of every sum that requires a built
							// building.
							building.BuildingId = time.Ticks;
							building.BuildingKind = context.buildingKind;
							building.State = -1L;
							building.Level = 0L;
							building.UpgradeReady = time;
							building.LastHarvest = time;
							building.Parent = this;
							Building building2 = building;
							result = PlaceNearestFree(building2, context.startX, context.startY);
						}
						else
						{
							// The retry context captures the placement inputs, and the dialog's
							// button calls its Retry.
							BuildQueueRetryContext retry = new BuildQueueRetryContext();
							retry.placement = context;
							retry.city = this;
							retry.timer = FindNextBuildTimer(ServerClock.Now());
							if (retry.timer != null)
							{
								MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
								result = true;
							}
							else
							{
								MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
							}
						}
					}
					else
					{
						// The gem price is rounded up to a whole number before the dialog shows
						// it.
						ConfirmDialog2.Show((long)Math.Ceiling(context.record.Cost.GetGemsToAfford(this))).AddDismissListener(new Action(context.OnPurchased));
						result = true;
					}
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
				}
			}
			else
			{
				MessageBox.EnqueueNormal(string.Format(Localization.Get(StringTable.Get2(1990657946)), GetRecord(context.record.Cost.RequiredBuildingKind, context.record.Cost.RequiredLevel).Name, context.record.Cost.RequiredLevel));
			}
		}
		else if (context.record.SpaceType == 2 || context.record.SpaceType == 1 || context.record.SpaceType == 4)
		{
			MessageBox.EnqueueNormal(Localization.Get(StringTable.Get2(1990675230)));
		}
		else if (Player.Current.MainCity.CityHall.Info.GetCapacity(context.record.BuildingKind) == 0)
		{
			int num2 = BuildingDatabase.Current.RequiredCityLevel(context.record, 0);
			MessageBox.EnqueueNormal(string.Format(Localization.Get(StringTable.Get2(1990657946)), GetRecord(0L, (long)num2).Name, num2));
		}
		else
		{
			int num3 = BuildingDatabase.Current.RequiredCityLevel(context.record, CountBuildingsOfType(context.record.BuildingKind));
			if (num3 <= GetTier((long)context.record.BuildingKind))
			{
				MessageBox.EnqueueNormal(string.Format(Localization.Get(StringTable.Get2(1990675261)), num3));
			}
			else
			{
				MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_MAX_OUT);
			}
		}
		return result;
	}

	/// <summary>
	/// Moves the building as a side effect, so a failed try still leaves these coordinates on it.
	/// </summary>
	private bool placeBuilding(Building building, int startingPointX, int startingPointY)
	{
		Point availableLocation = GetAvailableLocation(building, startingPointX, startingPointY);
		building.X = availableLocation.X;
		building.Y = availableLocation.Y;
		return IsPlacementValid(building);
	}

	/// <summary>
	/// With confirm set, this calls StartLevelUpgrade when a builder is free, or offers the wait
	/// dialog. Without confirm, the building is removed from the list, deselected and disposed;
	/// that is the only path returning true.
	/// </summary>
	public bool TryRemoveBuilding(Player player, Building building, bool confirm)
	{
		CancelContext context = new CancelContext();
		context.building = building;
		context.player = player;
		context.confirm = confirm;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		bool result = false;
		if (Buildings.Contains(context.building))
		{
			if (context.confirm)
			{
				if (HasFreeBuilder(context.building.BuildingKind))
				{
					context.building.StartLevelUpgrade(context.player, time, false);
				}
				else
				{
					BuildQueueContext retry = new BuildQueueContext();
					retry.cancel = context;
					retry.city = this;
					retry.timer = FindNextBuildTimer(ServerClock.Now());
					if (retry.timer != null)
					{
						MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
					}
					else
					{
						MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
					}
				}
			}
			else
			{
				Buildings.Remove(context.building);
				if (SelectedBuilding == context.building)
				{
					SelectedBuilding = null;
				}
				context.building.Dispose();
				result = true;
			}
			NotifyHasPendingBuilding();
		}
		return result;
	}

	/// <summary>
	/// StartLevelUpgrade is called first with true, and its result gates the rest. It is called
	/// again with false once a builder is free; otherwise the wait dialog is offered.
	/// </summary>
	public void TryUpgradeBuilding(Player player, Building building)
	{
		ProduceContext context = new ProduceContext();
		context.building = building;
		context.player = player;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building) && context.building.StartLevelUpgrade(context.player, time, true))
		{
			if (HasFreeBuilder(context.building.BuildingKind))
			{
				context.building.StartLevelUpgrade(context.player, time, false);
			}
			else
			{
				QueueRetryContext retry = new QueueRetryContext();
				retry.command = context;
				retry.city = this;
				retry.timer = FindNextBuildTimer(ServerClock.Now());
				if (retry.timer != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	/// <summary>
	/// Forwards to the building's SpeedUpUpgrade, then re-reads storage capacity for that
	/// building's resource.
	/// </summary>
	public void TryCollectBuilding(Player player, Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.SpeedUpUpgrade(player, time);
			NotifyStorageChanged(building);
		}
	}

	/// <summary>
	/// Forwards to the building's StartUpgrade, then re-reads storage capacity for that building's
	/// resource.
	/// </summary>
	public void TryCancelBuilding(Player player, Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.StartUpgrade(player, time);
			NotifyStorageChanged(building);
		}
	}

	/// <summary>
	/// Forwards amount to the building's ApplySpeedItemToUpgrade.
	/// </summary>
	public void TrySetBuildingState(Player player, Building building, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.ApplySpeedItemToUpgrade(player, amount, time);
		}
	}

	public void RaiseBuildingRemoved(Building building)
	{
		buildingRemovedEvent.Invoke(building);
	}

	/// <summary>
	/// Fires the resource event. In Normal mode with flag 1 it also schedules
	/// ProductionContext.Refresh through UpdateManager. Building readiness is refreshed either way.
	/// </summary>
	public void RaiseResourceChanged(Building building, long value, long flag)
	{
		ProductionContext context = new ProductionContext();
		context.building = building;
		context.city = this;
		resourceChangedEvent.Invoke(context.building, value, flag);
		if (mode == CityMode.Normal && flag == 1L)
		{
			UpdateManager.BeginInvoke(new Action(context.Refresh));
		}
		NotifyStorageChanged();
	}

	public void RaiseBuildingChanged(Building building)
	{
		buildingChangedEvent.Invoke(building);
	}

	/// <summary>
	/// In Normal mode with state 0, this marks the player dirty with 5 and schedules a stats
	/// refresh.
	/// </summary>
	public void RaiseResearchChanged(Technology technology, int level, int state)
	{
		researchChangedEvent.Invoke(technology, level, state);
		if (mode == CityMode.Normal && state == 0)
		{
			Player.Current.MarkDirty(5);
			UpdateManager.BeginInvoke(new Action(RefreshCurrentPlayer));
		}
	}

	/// <summary>
	/// Acts only on a building in State 1.
	/// </summary>
	public void DemolishBuilding(Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building) && building.State == 1L)
		{
			building.Demolish(time);
		}
	}

	/// <summary>
	/// Acts only on a building in State 1. BeginDemolition needs a free builder, or the wait dialog
	/// is offered.
	/// </summary>
	public void StartDemolition(Building building)
	{
		UpgradeContext context = new UpgradeContext();
		context.building = building;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building) && context.building.State == 1L)
		{
			if (HasFreeBuilder(context.building.BuildingKind))
			{
				context.building.BeginDemolition(time);
			}
			else
			{
				UpgradeQueueContext retry = new UpgradeQueueContext();
				retry.upgrade = context;
				retry.city = this;
				retry.timer = FindNextBuildTimer(ServerClock.Now());
				if (retry.timer != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	/// <summary>
	/// StartHealing needs a free builder, or the wait dialog is offered.
	/// </summary>
	public void TryRepairBuilding(Player player, Building building)
	{
		BuildingCommandContext context = new BuildingCommandContext();
		context.building = building;
		context.player = player;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building))
		{
			if (HasFreeBuilder(context.building.BuildingKind))
			{
				context.building.StartHealing(context.player, time, true);
			}
			else
			{
				QueueUpgradeContext retry = new QueueUpgradeContext();
				retry.command = context;
				retry.city = this;
				retry.timer = FindNextBuildTimer(ServerClock.Now());
				if (retry.timer != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
				}
			}
		}
	}

	public void CompleteBuildingHealing(Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.CompleteHealing(time);
		}
	}

	/// <summary>
	/// Sums the healing cost of damaged defense buildings in State 1. SpeedUpBatchReset uses the
	/// same filter.
	/// </summary>
	public ResourceCost CalculateRepairCost()
	{
		ResourceCost totalCost = new ResourceCost();
		foreach (Building building in Buildings)
		{
			if (building.Health < building.Info.Template.Health && building.Info.IsDefense && building.State == 1L)
			{
				ResourceCost totalCost2 = building.GetHealingCost();
				totalCost.Crystal += totalCost2.Crystal;
				totalCost.Mithril += totalCost2.Mithril;
				totalCost.Gold += totalCost2.Gold;
				totalCost.Time += totalCost2.Time;
			}
		}
		return totalCost;
	}

	/// <summary>
	/// If available resources cover the total, StartHealing is called with false on every building
	/// in the list, then the scene is refreshed. Otherwise a gem offer opens, and its dismissal
	/// runs RepairContext.OnPurchased.
	/// </summary>
	public void BatchReset(Player player)
	{
		RepairContext context = new RepairContext();
		context.player = player;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		context.cost = CalculateRepairCost();
		if (CrystalAvailable >= context.cost.Crystal && MithrilAvailable >= context.cost.Mithril && GoldAvailable >= context.cost.Gold)
		{
			foreach (Building building in Buildings)
			{
				building.StartHealing(context.player, time, false);
			}
			SceneServices.Instance().Refresh();
		}
		else
		{
			ConfirmDialog2.Show((long)Math.Ceiling(context.cost.GetGemsToAfford(this))).AddDismissListener(new Action(context.OnPurchased));
		}
	}

	/// <summary>
	/// Pays the gems that GetGemsToComplete gives for the full cost and sends sub-command 225. It
	/// then deducts each resource only up to its available amount, so no total drops below its
	/// locked part. Example: 5000 crystal with 1200 locked and a cost of 4000 deducts 3800, leaving
	/// 1200.
	/// </summary>
	public void SpeedUpBatchReset(Player player)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		ResourceCost totalCost = CalculateRepairCost();
		long num = (long)Math.Ceiling(totalCost.GetGemsToComplete(this));
		if (Player.Current.Gem >= num)
		{
			int subCommand = 225;
			BatchCommandRequest request = new BatchCommandRequest
			{
				CityId = CityId
			};
			UserBatchCommand.Execute(subCommand, request, time);
			SceneServices.Instance().Refresh();
			Crystal -= Math.Min(totalCost.Crystal, CrystalAvailable);
			Mithril -= Math.Min(totalCost.Mithril, MithrilAvailable);
			Gold -= Math.Min(totalCost.Gold, GoldAvailable);
			Player.Current.Gem -= num;
			foreach (Building building in Buildings)
			{
				if (building.Health < building.Info.Template.Health && building.Info.IsDefense && building.State == 1L)
				{
					building.FinishHealing(time);
				}
			}
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
		}
	}

	public void TrySpeedUpBuilding(Player player, Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.SpeedUpHealing(player, time);
		}
	}

	/// <summary>
	/// Acts only on a building in State 0. It sets State 1, clears bit 0 of Flag and copies Level
	/// into HelpRequest. A level-0 building is deselected and removed from the list before
	/// sub-command 207 is sent with its id.
	/// </summary>
	public void BuyConstruction(Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building) && building.State == 0L)
		{
			if (building.Level == 0L && SelectedBuilding == building)
			{
				SelectedBuilding = null;
			}
			building.State = 1L;
			building.Flag &= -2;
			building.HelpRequest = building.Level;
			if (building.Level == 0L)
			{
				Buildings.Remove(building);
			}
			int subCommand = 207;
			BatchCommandRequest request = new BatchCommandRequest
			{
				CityId = CityId,
				BuildingId = building.BuildingId
			};
			UserBatchCommand.Execute(subCommand, request, time);
			SceneServices.Instance().Refresh();
			MessageBox.Enqueue(Localization.Get(StringTable.Get2(1990673985)));
		}
	}

	/// <summary>
	/// A free research slot is required first, then a free builder. Without a slot, the dialog
	/// shows the time left on the technology in research, and its retry goes through
	/// TechQueueRetryContext.
	/// </summary>
	public void ResearchTechnology(Player player, Building building, int amount)
	{
		TechResearchContext context = new TechResearchContext();
		context.building = building;
		context.player = player;
		context.amount = amount;
		context.city = this;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building))
		{
			if (Technology.HasFreeResearchSlot(Player.Current.Technologies))
			{
				if (HasFreeBuilder(context.building.BuildingKind))
				{
					context.building.StartTechnologyUpgrade(context.player, context.amount, time);
				}
				else
				{
					TechQueueContext retry = new TechQueueContext();
					retry.research = context;
					retry.city = this;
					retry.timer = FindNextBuildTimer(ServerClock.Now());
					if (retry.timer != null)
					{
						MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675269)), Localization.Get(StringTable.Get2(1990675322)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
					}
					else
					{
						MessageBox.Enqueue(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
					}
				}
			}
			else
			{
				TechQueueRetryContext wait = new TechQueueRetryContext();
				wait.research = context;
				wait.city = this;
				wait.technology = Player.Current.TechnologyInResearch;
				if (wait.technology != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675152)), Localization.Get(StringTable.Get2(1990675189)), wait.technology.GetRemaining(ServerClock.Now())).AddClickListener(new Action(wait.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_TECH_QUEUE_FULL);
				}
			}
		}
	}

	/// <summary>
	/// Forwards amount to the building's CancelTechnologyResearch.
	/// </summary>
	public void TryStartBuildingJob(Player player, Building building, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.CancelTechnologyResearch(player, amount, time);
		}
	}

	/// <summary>
	/// Forwards amount to the building's BuyTechnologyInstantly; TechQueueRetryContext uses this
	/// with a technology index.
	/// </summary>
	public void TryFinishBuildingJob(Player player, Building building, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.BuyTechnologyInstantly(player, amount, time);
		}
	}

	/// <summary>
	/// Forwards amount to the building's StartTechnologyResearch.
	/// </summary>
	public void TryAdvanceBuilding(Player player, Building building, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.StartTechnologyResearch(player, amount, time);
		}
	}

	/// <summary>
	/// Forwards the item id and amount to the building's ApplySpeedItemToTechnology.
	/// </summary>
	public void ProcessBuildingTask(Player player, Building building, int itemId, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.ApplySpeedItemToTechnology(player, itemId, amount, time);
		}
	}

	public void HarvestBuilding(Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.Harvest(time);
		}
	}

	/// <summary>
	/// If the building has nothing in training and no sage is free, a wait dialog on the earliest
	/// training timer is offered. A building already training needs no extra sage. Otherwise every
	/// group is queued, and the result is true only if all of them queued.
	/// </summary>
	public bool TrainTroops(Building building, Troop[] troopGroup)
	{
		TroopAssignContext context = new TroopAssignContext();
		context.building = building;
		context.troops = troopGroup;
		context.city = this;
		bool result = false;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building))
		{
			if (context.building.TotalTroopsInTraining == 0L && AvailableSageCount <= 0)
			{
				SpyQueueContext retry = new SpyQueueContext();
				retry.assignment = context;
				retry.city = this;
				retry.timer = FindNextTrainingTimer(ServerClock.Now());
				if (retry.timer != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675113)), Localization.Get(StringTable.Get2(1990675018)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_SPY_NO_SAGE);
				}
			}
			else
			{
				result = true;
				for (int i = 0; i < context.troops.Length; i++)
				{
					// Using &= keeps queuing after a failure, so every group is tried.
					result &= context.building.QueueTroops(context.troops[i], time);
				}
			}
		}
		return result;
	}

	public bool TrainTroop(Building building, Troop troop)
	{
		return TrainTroops(building, new Troop[1] { troop });
	}

	public void RemoveTroopFromBuilding(Building building, Troop troop)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.CancelQueuedTroops(troop, time);
		}
	}

	/// <summary>
	/// Same sage gate as TrainTroops, but each group goes to the building's TrainTroops.
	/// </summary>
	public bool SpyTroops(Building building, Troop[] troopGroup)
	{
		TroopsSpyContext context = new TroopsSpyContext();
		context.building = building;
		context.troops = troopGroup;
		context.city = this;
		bool result = false;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(context.building))
		{
			if (context.building.TotalTroopsInTraining == 0L && AvailableSageCount <= 0)
			{
				SpyRetryContext retry = new SpyRetryContext();
				retry.spy = context;
				retry.city = this;
				retry.timer = FindNextTrainingTimer(ServerClock.Now());
				if (retry.timer != null)
				{
					MessageDialog.ShowWithValue(Localization.Get(StringTable.Get2(1990675113)), Localization.Get(StringTable.Get2(1990675018)), retry.timer.GetRemaining(ServerClock.Now())).AddClickListener(new Action(retry.Retry));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_SPY_NO_SAGE);
				}
			}
			else
			{
				result = true;
				for (int i = 0; i < context.troops.Length; i++)
				{
					result &= context.building.TrainTroops(context.troops[i], time);
				}
			}
		}
		return result;
	}

	public bool SpyTroop(Building building, Troop troop)
	{
		return SpyTroops(building, new Troop[1] { troop });
	}

	/// <summary>
	/// Forwards to the building's CancelTroopTraining.
	/// </summary>
	public void AddTroopToBuilding(Building building, Troop troop)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.CancelTroopTraining(troop, time);
		}
	}

	/// <summary>
	/// Forwards to the building's ClearTroopQueue.
	/// </summary>
	public void ClearBuildingQueue(Player player, Building building)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.ClearTroopQueue(player, time);
		}
	}

	/// <summary>
	/// The gem cost comes from the cost's Time through GemsForTime. When gems and resources
	/// suffice, sub-command 234 is sent first. Then gems and resources are deducted locally,
	/// wounded troops are removed for a kind-17 building, and the troops are added to the city. On
	/// a resource shortage, only the first missing resource is reported.
	/// </summary>
	public bool DeployTroops(Player player, Building building, Troop[] troopGroup)
	{
		bool result = false;
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			ResourceCost totalCost = building.GetTroopsCost(troopGroup);
			long num2 = ItemDatabase.Current.GemsForTime(totalCost.Time);
			if (num2 <= player.Gem)
			{
				if (CrystalAvailable >= totalCost.Crystal && MithrilAvailable >= totalCost.Mithril && GoldAvailable >= totalCost.Gold)
				{
					int subCommand = 234;
					BatchCommandRequest request = new BatchCommandRequest
					{
						CityId = CityId,
						BuildingId = building.BuildingId,
						Troops = troopGroup
					};
					UserBatchCommand.Execute(subCommand, request, time);
					SceneServices.Instance().Refresh();
					player.Gem = player.Gem - num2;
					BeginUpdate();
					Crystal = Crystal - totalCost.Crystal;
					Mithril = Mithril - totalCost.Mithril;
					Gold = Gold - totalCost.Gold;
					if (building.BuildingKind == 17L)
					{
						for (int i = 0; i < troopGroup.Length; i++)
						{
							RemoveWoundedTroop(troopGroup[i]);
						}
					}
					EndUpdate();
					AssignTroops(troopGroup, building);
					result = true;
				}
				else if (CrystalAvailable < totalCost.Crystal)
				{
					MessageBox.Enqueue(Localization.Get(StringTable.Get2(1990657186)));
				}
				else if (MithrilAvailable < totalCost.Mithril)
				{
					MessageBox.Enqueue(Localization.Get(StringTable.Get2(1990657089)));
				}
				else if (GoldAvailable < totalCost.Gold)
				{
					MessageBox.Enqueue(Localization.Get(StringTable.Get2(1990657158)));
				}
			}
			else
			{
				MessageBox.Enqueue(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
			}
		}
		return result;
	}

	/// <summary>
	/// Merges each troop into the list with Troop.AddTroop and fires the troops-added event once
	/// with the whole group. In Normal mode it also schedules the context's Refresh. Null or empty
	/// input does nothing.
	/// </summary>
	public void AssignTroops(Troop[] trainedTroops, Building building)
	{
		TroopsAddContext context = new TroopsAddContext();
		context.building = building;
		context.city = this;
		if (trainedTroops != null && trainedTroops.Length > 0)
		{
			foreach (Troop troop in trainedTroops)
			{
				Troop.AddTroop(troops, troop);
			}
			troopsAddedEvent.Invoke(trainedTroops, context.building);
			if (mode == CityMode.Normal)
			{
				UpdateManager.BeginInvoke(new Action(context.Refresh));
			}
		}
	}

	/// <summary>
	/// Merges every troop into woundedTroops; the input must not be null.
	/// </summary>
	public void AddWoundedTroops(Troop[] troopsOnBuilding)
	{
		foreach (Troop troop in troopsOnBuilding)
		{
			Troop.AddTroop(woundedTroops, troop);
		}
	}

	public void AddWoundedTroop(Troop troop)
	{
		Troop.AddTroop(woundedTroops, troop);
	}

	public void RemoveWoundedTroop(Troop troop)
	{
		Troop.RemoveTroop(woundedTroops, troop, false);
	}

	/// <summary>
	/// Removes the troop locally before sending sub-command 231 with it.
	/// </summary>
	public void DismissTroop(Troop troop)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		Troop.RemoveTroop(troops, troop, false);
		int subCommand = 231;
		BatchCommandRequest request = new BatchCommandRequest
		{
			CityId = CityId,
			Troop = troop
		};
		UserBatchCommand.Execute(subCommand, request, time);
		SceneServices.Instance().Refresh();
	}

	/// <summary>
	/// Removes the troop from woundedTroops locally before sending sub-command 232 with it.
	/// </summary>
	public void HealTroop(Troop troop)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		Troop.RemoveTroop(woundedTroops, troop, false);
		int subCommand = 232;
		BatchCommandRequest request = new BatchCommandRequest
		{
			CityId = CityId,
			Troop = troop
		};
		UserBatchCommand.Execute(subCommand, request, time);
		SceneServices.Instance().Refresh();
	}

	/// <summary>
	/// Forwards amount to the building's SpeedUpTroopTraining.
	/// </summary>
	public void TryHealBuilding(Player player, Building building, int amount)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		if (Buildings.Contains(building))
		{
			building.SpeedUpTroopTraining(player, amount, time);
		}
	}

	/// <summary>
	/// The gem price is the ceiling of the sum of three curve evaluations from GameConfig, one per
	/// resource. Example: 2.3 + 1.1 + 0 = 3.4 costs 4 gems. On success, sub-command 219 carries the
	/// amounts, and they are added through the setters, which may park surplus in hall loot.
	/// </summary>
	public void BuyResources(Player player, long crystal, long mithril, long gold)
	{
		DateTime time = ServerClock.Now();
		RefreshBuildingState(time);
		long num = (long)Math.Ceiling(MathUtils.EvaluateCurve(GameConfig.Current.CrystalRestoreCost, crystal) + MathUtils.EvaluateCurve(GameConfig.Current.MithrilRestoreCost, mithril) + MathUtils.EvaluateCurve(GameConfig.Current.GoldRestoreCost, gold));
		if (player.Gem >= num)
		{
			int subCommand = 219;
			BatchCommandRequest request = new BatchCommandRequest
			{
				CityId = CityId,
				Resources = new ResourceLoot
				{
					Crystal = crystal,
					Mithril = mithril,
					Gold = gold
				}
			};
			UserBatchCommand.Execute(subCommand, request, time);
			SceneServices.Instance().Refresh();
			player.Gem -= num;
			Crystal += crystal;
			Mithril += mithril;
			Gold += gold;
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
		}
	}

	/// <summary>
	/// True as soon as any army in the current player's report is retreating.
	/// </summary>
	private bool HasRetreatingArmy()
	{
		bool result = false;
		foreach (Army army in Player.Current.Report.Armys)
		{
			if (army.IsRetreat(Player.Current))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Marks the target cell in the map cache and sends the request with the continent name,
	/// coordinates and amount. The reply is handled on the main thread by
	/// TeleportMapContext.OnTeleported.
	/// </summary>
	public void TeleportArmy(MapCell cell, int amount)
	{
		TeleportMapContext context = new TeleportMapContext();
		context.cell = cell;
		context.amount = amount;
		context.city = this;
		if (!HasRetreatingArmy())
		{
			MapViewCache.Instance.AddCell(context.cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
			ArmyTeleportRequest request = new ArmyTeleportRequest();
			ChannelRequestType payload = new ChannelRequestType();
			payload.MapCellId = context.cell.Continent.Name;
			payload.X = context.cell.X;
			payload.Y = context.cell.Y;
			payload.Amount = context.amount;
			request.Send(payload).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.OnTeleported));
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	/// <summary>
	/// Allowed only when the hall level is at most ExemptRelocationCityHallLevel, the player has no
	/// guild info and no armies are listed; each failed check queues its own error. Both the target
	/// cell and the current cell are marked before sending.
	/// </summary>
	public void RelocateCity(MapCell cell, int amount)
	{
		RelocateCityContext context = new RelocateCityContext();
		context.cell = cell;
		context.amount = amount;
		context.city = this;
		if (CityHall.Level <= GameConfig.Current.ExemptRelocationCityHallLevel)
		{
			if (Player.Current.GuildInfo == null)
			{
				if (Player.Current.Report.Armys.Count == 0)
				{
					MapViewCache.Instance.AddCell(context.cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
					MapViewCache.Instance.AddCell(MapLocation, 11, 1, StringTable.Get2(1990674672));
					MapRequest request = new MapRequest();
					ChannelRequestType payload = new ChannelRequestType();
					payload.MapCellId = context.cell.Continent.Name;
					payload.X = context.cell.X;
					payload.Y = context.cell.Y;
					payload.Amount = context.amount;
					request.Send(payload).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.OnRelocated));
				}
				else
				{
					MessageBox.Enqueue(ServerErrorCode.ERROR_RELOCATION_ARMIES_OUTSIDE);
				}
			}
			else
			{
				MessageBox.Enqueue(ServerErrorCode.ERROR_RELOCATION_IN_GUILD);
			}
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_RELOCATION_CITY_LEVEL);
		}
	}

	/// <summary>
	/// Like TeleportArmy, but the current city cell is marked too, and TeleportContext handles the
	/// reply.
	/// </summary>
	public void TeleportCity(MapCell cell, int amount)
	{
		TeleportContext context = new TeleportContext();
		context.cell = cell;
		context.amount = amount;
		context.city = this;
		if (!HasRetreatingArmy())
		{
			MapViewCache.Instance.AddCell(context.cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
			MapViewCache.Instance.AddCell(MapLocation, 11, 1, StringTable.Get2(1990674672));
			CityTeleportRequest request = new CityTeleportRequest();
			ChannelRequestType payload = new ChannelRequestType();
			payload.MapCellId = context.cell.Continent.Name;
			payload.X = context.cell.X;
			payload.Y = context.cell.Y;
			payload.Amount = context.amount;
			request.Send(payload).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.OnTeleported));
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	/// <summary>
	/// Sends only the amount, with no target cell, and schedules FocusCity without waiting for the
	/// reply.
	/// </summary>
	public void RelocateToMap(int amount)
	{
		RelocateContext context = new RelocateContext();
		context.amount = amount;
		context.city = this;
		if (!HasRetreatingArmy())
		{
			MapViewCache.Instance.AddCell(MapLocation, 11, 1, StringTable.Get2(1990674672));
			Request402 request = new Request402();
			ChannelRequestType payload = new ChannelRequestType();
			payload.Amount = context.amount;
			request.Send(payload).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.OnRelocated));
			UpdateManager.BeginInvoke(new Action(context.FocusCity));
		}
		else
		{
			MessageBox.Enqueue(ServerErrorCode.ERROR_TELEPORT_ARMY_IN_RETREAT);
		}
	}

	/// <summary>
	/// Looks only at the first non-pending building of the kind, so a later built one is ignored
	/// when that first one is at level 0.
	/// </summary>
	public bool HasBuildingOfType(int buildingType)
	{
		Building firstBuildingOfType = FindBuildingOfType(buildingType);
		return firstBuildingOfType != null && firstBuildingOfType.Level > 0L;
	}

	public Building FindBuildingOfType(int type)
	{
		Building result = null;
		for (int i = 0; i < Buildings.Count; i++)
		{
			if (Buildings[i].State != -1L && Buildings[i].BuildingKind == type)
			{
				result = Buildings[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Pending buildings (State -1) are not counted.
	/// </summary>
	public int CountBuildingsOfType(long type)
	{
		int num = 0;
		for (int i = 0; i < Buildings.Count; i++)
		{
			if (Buildings[i].State != -1L && Buildings[i].BuildingKind == type)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Removes lost and wounded troops from the healthy list; the wounded are not added to
	/// woundedTroops here. Recovery restarts at server time with the configured rate. Each loot
	/// record is applied to the building whose id matches its owner id, and the resource totals are
	/// re-read only when records were given.
	/// </summary>
	public void ApplyBattleLosses(Troop[] lostTroops, Troop[] woundedGroup, LootRecord[] lootRecords)
	{
		if (lostTroops != null)
		{
			for (int i = 0; i < lostTroops.Length; i++)
			{
				Troop.RemoveTroop(troops, lostTroops[i], true);
			}
		}
		if (woundedGroup != null)
		{
			for (int j = 0; j < woundedGroup.Length; j++)
			{
				Troop.RemoveTroop(troops, woundedGroup[j], true);
			}
		}
		RecoverStart = ServerClock.Now();
		RecoverRate = GameConfig.Current.DefenseRecoverRate;
		if (lootRecords != null)
		{
			for (int k = 0; k < lootRecords.Length; k++)
			{
				Building building = FindBuildingById(lootRecords[k].OwnerId);
				if (building != null)
				{
					building.ApplyAttack(lootRecords[k]);
				}
			}
			CalculateResources();
		}
	}

	/// <summary>
	/// Null when nothing is upgrading, healing or researching; callers then queue a queue-full
	/// error.
	/// </summary>
	public ClockSourceBase FindNextBuildTimer(DateTime time)
	{
		return FindEarliest(CollectBuildTimers(), time);
	}

	public ClockSourceBase FindNextTrainingTimer(DateTime time)
	{
		return FindEarliest(CollectTrainingTimers(), time);
	}

	/// <summary>
	/// Each defense-space building gains Template.Health minus Template.Health / duration ×
	/// elapsed. Example: health 100, duration 10 and elapsed 4 add 60.
	/// </summary>
	public void RestoreDefenseHealth(float elapsed, float duration)
	{
		for (int i = 0; i < Buildings.Count; i++)
		{
			RecordRange info = Buildings[i].Info;
			if (info.SpaceType == 2)
			{
				Buildings[i].Health += info.Template.Health - info.Template.Health / duration * elapsed;
			}
		}
	}

	/// <summary>
	/// Unhooks the list callbacks, disposes all six events and destroys both grids before the base
	/// cleanup.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Buildings.CollectionChanged -= OnBuildingsChanged;
		troops.PropertyChanged -= OnTroopsChanged;
		sizeChangedEvent.Dispose();
		buildingChangedEvent.Dispose();
		troopsAddedEvent.Dispose();
		resourceChangedEvent.Dispose();
		researchChangedEvent.Dispose();
		buildingRemovedEvent.Dispose();
		ReferenceUtil.DestroyAndClear(ref grid);
		ReferenceUtil.DestroyAndClear(ref gridWithBorder);
		base._DisposeInternal();
	}

	public Building FindBuilding(long buildingId)
	{
		return FindBuildingById(buildingId);
	}

	/// <summary>
	/// Scans the whole list and returns the last match, or null when there is none.
	/// </summary>
	private Building FindBuildingById(long buildingId)
	{
		Building result = null;
		for (int i = 0; i < Buildings.Count; i++)
		{
			if (Buildings[i].BuildingId == buildingId)
			{
				result = Buildings[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Runs each building's timers up to the given time. When a storage building reports a change,
	/// that resource's capacity is re-read. The spy, attack and shield flags are then recomputed,
	/// RecoverStart moves to now, and readiness is refreshed only if some building changed.
	/// </summary>
	private void RefreshBuildingState(DateTime time)
	{
		bool changed = false;
		foreach (Building building in Buildings)
		{
			if (building.ProcessTimers(time))
			{
				changed = true;
				switch (building.BuildingKind)
				{
				case 3L:
					getResourceStoragePotential(StringTable.Get2(1990715344), 3, ref crystalStorage);
					break;
				case 4L:
					getResourceStoragePotential(StringTable.Get2(1990715365), 4, ref mithrilStorage);
					break;
				case 18L:
					getResourceStoragePotential(StringTable.Get2(1990715274), 18, ref goldStorage);
					break;
				}
			}
		}
		NotifyIsUnderSpyChanged();
		NotifyLockResourceChanged();
		NotifyIsUnderShieldChanged();
		RecoverStart = ServerClock.Now();
		if (changed)
		{
			NotifyStorageChanged();
		}
	}

	private void NotifyStorageChanged()
	{
		foreach (Building building in Buildings)
		{
			building.RefreshNextLevelReady();
		}
	}

	/// <summary>
	/// Work on kind 56 never waits. Busy counts buildings in State 0 or 2 plus working kind-10
	/// buildings; builders are non-pending kind-56 buildings, with a floor of one. Example: no
	/// builder buildings and one building in State 0 gives 1 &lt; 1, so there is no free builder.
	/// </summary>
	private bool HasFreeBuilder(long buildingType)
	{
		if (buildingType == 56L)
		{
			return true;
		}
		int busy = 0;
		int builders = 0;
		foreach (Building building in Buildings)
		{
			if (building.State == 0L || building.State == 2L)
			{
				busy++;
			}
			if (building.IsWorking && building.BuildingKind == 10L)
			{
				busy++;
			}
			if (building.State != -1L && building.BuildingKind == 56L)
			{
				builders++;
			}
		}
		builders = Math.Max(1, builders);
		return busy < builders;
	}

	/// <summary>
	/// Typed space (1, 2, 4) compares used space plus the record's Space with the hall's cap. Other
	/// kinds compare the count of such buildings plus one with the hall's per-kind cap. Without a
	/// capacity table the cap is 0, so only zero used plus zero needed fits. No hall or no record
	/// means no space.
	/// </summary>
	private bool HasSpaceFor(RecordRange record)
	{
		bool result = false;
		Building hall = CityHall;
		if (hall != null && record != null)
		{
			RecordRange hallInfo = hall.Info;
			int capacity = 0;
			if (hallInfo.CapacityTable != null)
			{
				switch (record.SpaceType)
				{
				case 2:
					capacity = hallInfo.GetCapacity(11);
					break;
				case 1:
					capacity = hallInfo.GetCapacity(1);
					break;
				case 4:
					capacity = hallInfo.GetCapacity(30);
					break;
				default:
					capacity = hallInfo.GetCapacity(record.BuildingKind);
					break;
				}
			}
			int used;
			switch (record.SpaceType)
			{
			case 2:
				used = UsedBuildingSpace(2);
				break;
			case 1:
				used = UsedBuildingSpace(1);
				break;
			case 4:
				used = UsedBuildingSpace(4);
				break;
			default:
				used = CountBuildingsOfType(record.BuildingKind);
				break;
			}
			int needed;
			switch (record.SpaceType)
			{
			case 1:
			case 2:
			case 4:
				needed = record.Cost.Space;
				break;
			default:
				needed = 1;
				break;
			}
			result = used + needed <= capacity;
		}
		return result;
	}

	private void OnTroopsChanged(object sender, PropertyChangedEventArgs e)
	{
		CalculateTotalTroopCount();
	}

	/// <summary>
	/// Grids come first, because the hall reference they set is then read by the storage checks.
	/// </summary>
	private void OnBuildingsChanged(object sender, CollectionChangedEventArgs e)
	{
		RebuildGrids();
		NotifyCrystalStorageChanged();
		NotifyMithrilStorageChanged();
		NotifyGoldStorageChanged();
	}

	private void OnWoundedTroopsChanged(object sender, PropertyChangedEventArgs e)
	{
		CalculateTotalWoundedTroop();
	}

	/// <summary>
	/// Returns the timer with the smallest remaining time; ties keep the first found. An empty list
	/// gives null.
	/// </summary>
	private ClockSourceBase FindEarliest(List<ClockSourceBase> timers, DateTime time)
	{
		ClockSourceBase result = null;
		long earliest = 0L;
		foreach (ClockSourceBase timer in timers)
		{
			long remaining = timer.GetRemaining(time);
			if (result == null || remaining < earliest)
			{
				result = timer;
				earliest = remaining;
			}
		}
		return result;
	}

	/// <summary>
	/// Collects upgrading or healing buildings and working kind-10 buildings, the same work
	/// HasFreeBuilder counts as busy.
	/// </summary>
	private List<ClockSourceBase> CollectBuildTimers()
	{
		List<ClockSourceBase> timers = new List<ClockSourceBase>();
		foreach (Building building in Buildings)
		{
			if (building.IsUpgrading || building.IsHealing)
			{
				timers.Add(new BuildTimer(building));
			}
			if (building.IsWorking && building.BuildingKind == 10L)
			{
				timers.Add(new ResearchTimeBinding(building));
			}
		}
		return timers;
	}

	/// <summary>
	/// Collects working kind-7 and kind-17 buildings, the ones that occupy sages in
	/// AvailableSageCount.
	/// </summary>
	private List<ClockSourceBase> CollectTrainingTimers()
	{
		List<ClockSourceBase> timers = new List<ClockSourceBase>();
		foreach (Building building in Buildings)
		{
			if (building.IsWorking && (building.BuildingKind == 7L || building.BuildingKind == 17L))
			{
				timers.Add(new WorkClockAdapter(building));
			}
		}
		return timers;
	}

	private static void RefreshCurrentPlayer()
	{
		Player.Current.RefreshStats();
	}

	private sealed partial class BuildingPlacementContext
	{
		/// <summary>
		/// Holds the inputs of one TryPlaceBuilding call, handed on to the gem-offer and
		/// wait-dialog callbacks.
		/// </summary>
		internal long buildingKind;
		internal int startX;
		internal int startY;
		internal RecordRange record;
		internal PlayerCity city;
	}

	/// <summary>
	/// Built by SpyTroops when no sage is free. Its timer comes from FindNextTrainingTimer, whose
	/// entries are WorkClockAdapter instances, which is what Retry casts to.
	/// </summary>
	private sealed class SpyRetryContext
	{
		internal ClockSourceBase timer;
		internal TroopsSpyContext spy;
		internal PlayerCity city;

		/// <summary>
		/// The training that holds the sage is finished for the gems the dialog showed; SpyTroops
		/// then runs again with every check, only once a sage is free.
		/// </summary>
		internal void Retry()
		{
			((WorkClockAdapter)timer).ConsumeActiveTime(ServerClock.Now());
			// Without a free sage nothing further happens, and no new dialog is shown.
			if (city.AvailableSageCount > 0)
			{
				city.SpyTroops(spy.building, spy.troops);
			}
		}
	}

	private sealed class BuildingCommandContext
	{
		internal Building building;
		internal Player player;
		internal PlayerCity city;
	}

	private sealed class TechQueueRetryContext
	{
		internal Technology technology;
		internal TechResearchContext research;
		internal PlayerCity city;

		/// <summary>
		/// If the captured technology is still researching, it is finished with the current player
		/// through TryFinishBuildingJob, passing its Index. ResearchTechnology is then retried only
		/// if a slot has become free.
		/// </summary>
		internal void Retry()
		{
			if (technology.IsResearching)
			{
				city.TryFinishBuildingJob(Player.Current, research.building, technology.Index);
			}
			if (Technology.HasFreeResearchSlot(Player.Current.Technologies))
			{
				city.ResearchTechnology(research.player, research.building, research.amount);
			}
		}
	}

	private sealed partial class BuildQueueRetryContext
	{
		internal ClockSourceBase timer;
		internal BuildingPlacementContext placement;
		internal PlayerCity city;
	}

	private sealed class TroopsSpyContext
	{
		internal Building building;
		internal Troop[] troops;
		internal PlayerCity city;
	}

	private sealed class TeleportContext
	{
		internal MapCell cell;
		internal int amount;
		internal PlayerCity city;

		/// <summary>
		/// Both cells get timed markers whatever the outcome. Coordinates, map selection and item
		/// use change only on a reply with no error and a cell.
		/// </summary>
		internal void OnTeleported(ChannelResponseType response, Message message)
		{
			MapViewCache.Instance.AddTimedCell(cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
			MapViewCache.Instance.AddTimedCell(city.MapLocation, 11, 1, StringTable.Get2(1990674672));
			if (response != null && response.Error == null && response.Cell != null)
			{
				city.MapX = response.Cell.X;
				city.MapY = response.Cell.Y;
				city.MapCellId = response.Cell.MapCellID;
				MapViewCache.Instance.UpdateCellState(response.Cell, 1);
				MapViewCache.Instance.SelectCellAt(cell.Continent.ToMapLocation(new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
				Player.Current.ConsumeItem(amount, 1);
				Player.Current.Report.Refresh();
			}
		}
	}

	private sealed class QueueRetryContext
	{
		internal ClockSourceBase timer;
		internal ProduceContext command;
		internal PlayerCity city;

		/// <summary>
		/// Reads the remaining time without using the value, then retries TryUpgradeBuilding only
		/// if a builder is now free; otherwise nothing happens.
		/// </summary>
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(command.building.BuildingKind))
			{
				city.TryUpgradeBuilding(command.player, command.building);
			}
		}
	}

	private sealed partial class TroopsAddContext
	{
		internal Building building;
		internal PlayerCity city;
	}

	private sealed class TeleportMapContext
	{
		internal MapCell cell;
		internal int amount;
		internal PlayerCity city;

		/// <summary>
		/// Unlike TeleportContext, only the target cell gets a timed marker, and the map view is
		/// refreshed before the cell state is updated.
		/// </summary>
		internal void OnTeleported(ChannelResponseType response, Message message)
		{
			MapViewCache.Instance.AddTimedCell(cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
			if (response != null && response.Error == null && response.Cell != null)
			{
				city.MapX = response.Cell.X;
				city.MapY = response.Cell.Y;
				city.MapCellId = response.Cell.MapCellID;
				SH.Scene.MainScene.RefreshMapView();
				MapViewCache.Instance.UpdateCellState(response.Cell, 1);
				MapViewCache.Instance.SelectCellAt(cell.Continent.ToMapLocation(new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
				Player.Current.ConsumeItem(amount, 1);
				Player.Current.Report.Refresh();
			}
		}
	}

	private sealed partial class RelocateContext
	{
		internal int amount;
		internal PlayerCity city;

		/// <summary>
		/// A reply with no error is enough for the timed marker. Position, army move and item use
		/// also need a cell, and FocusMap follows after a 0.5 delay.
		/// </summary>
		internal void OnRelocated(ChannelResponseType response, Message message)
		{
			RelocateResultContext result = new RelocateResultContext();
			result.owner = this;
			result.response = response;
			if (result.response != null && result.response.Error == null)
			{
				MapViewCache.Instance.AddTimedCell(city.MapLocation, 11, 1, StringTable.Get2(1990674672));
				if (result.response.Cell != null)
				{
					city.MapX = result.response.Cell.X;
					city.MapY = result.response.Cell.Y;
					city.MapCellId = result.response.Cell.MapCellID;
					SH.Scene.MainScene.SendArmyToCoords(result.response.Cell.Continent, new Vector2((float)result.response.Cell.X, (float)result.response.Cell.Y));
					MapViewCache.Instance.UpdateCellState(result.response.Cell, 1);
					Player.Current.ConsumeItem(amount, 1);
					Player.Current.Report.Refresh();
					UpdateManager.BeginInvoke(new Action(result.FocusMap), 0.5f);
				}
			}
		}

		/// <summary>
		/// Moves the map's army view to the city's coordinates as they stand when this runs.
		/// </summary>
		internal void FocusCity()
		{
			SH.Scene.MainScene.SendArmyToCoords(city.Continent, new Vector2((float)city.MapX, (float)city.MapY));
		}

		internal sealed partial class RelocateResultContext
		{
			internal ChannelResponseType response;
			internal RelocateContext owner;
		}
	}

	private sealed class ProduceContext
	{
		internal Building building;
		internal Player player;
		internal PlayerCity city;
	}

	private sealed class TroopAssignContext
	{
		internal Building building;
		internal Troop[] troops;
		internal PlayerCity city;
	}

	private sealed class UpgradeContext
	{
		internal Building building;
		internal PlayerCity city;
	}

	private sealed class ProductionContext
	{
		internal Building building;
		internal PlayerCity city;

		/// <summary>
		/// Collects hall loot into storage. It reloads the icon catalog for a kind-0 building or
		/// calls MarkDirty(5) for kind 17, then refreshes the player's stats.
		/// </summary>
		internal void Refresh()
		{
			city.CollectLoot();
			long buildingType = building.BuildingKind;
			if (buildingType == 0L)
			{
				IconCatalog.Current.Reload();
			}
			else if (buildingType == 17L)
			{
				Player.Current.MarkDirty(5);
			}
			Player.Current.RefreshStats();
		}
	}

	private sealed partial class SpyQueueContext
	{
		internal ClockSourceBase timer;
		internal TroopAssignContext assignment;
		internal PlayerCity city;
	}

	private sealed class UpgradeQueueContext
	{
		internal ClockSourceBase timer;
		internal UpgradeContext upgrade;
		internal PlayerCity city;

		/// <summary>
		/// Retries StartDemolition only if a builder is now free.
		/// </summary>
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(upgrade.building.BuildingKind))
			{
				city.StartDemolition(upgrade.building);
			}
		}
	}

	private sealed class RelocateCityContext
	{
		internal MapCell cell;
		internal int amount;
		internal PlayerCity city;

		/// <summary>
		/// On success, the city also takes the new CityId, and the faction and alliance caches
		/// reset when the faction differs. The first chat request goes out while the old faction
		/// channel is still current; after the faction switch and the reassignment of
		/// Player.Current to itself, which runs its setter again, history is requested for the new
		/// channel.
		/// </summary>
		internal void OnRelocated(ChannelResponseType response, Message message)
		{
			MapViewCache.Instance.AddTimedCell(cell.MapLocation, 11, 1, StringTable.Get2(1990674672));
			MapViewCache.Instance.AddTimedCell(city.MapLocation, 11, 1, StringTable.Get2(1990674672));
			if (response != null && response.Error == null && response.Cell != null)
			{
				city.MapX = response.Cell.X;
				city.MapY = response.Cell.Y;
				city.MapCellId = response.Cell.MapCellID;
				city.CityId = response.City.CityId;
				if (response.Owner.FactionId != Player.Current.FactionId)
				{
					FactionCache.Reset();
					AllianceCache.Reset();
				}
				ChatHistoryHandler leaveHandler = new ChatHistoryHandler();
				ChatHistoryRequest request = new ChatHistoryRequest();
				request.Channel = Player.Current.FactionChatChannel;
				leaveHandler.Send(request);
				ChatLogs.WorldChat.Clear();
				Player.Current.FactionId = response.Owner.FactionId;
				Player.Current.Faction = response.Owner.Faction;
				Player.Current = Player.Current;
				ChatHistoryHandler joinHandler = new ChatHistoryHandler();
				request = new ChatHistoryRequest();
				request.Channel = Player.Current.FactionChatChannel;
				request.IncludeHistory = true;
				joinHandler.Send(request);
				SH.Scene.MainScene.RefreshMapView();
				MapViewCache.Instance.UpdateCellState(response.Cell, 1);
				MapViewCache.Instance.SelectCellAt(cell.Continent.ToMapLocation(new Vector2((float)response.Cell.X, (float)response.Cell.Y)));
				Player.Current.ConsumeRelocationItem(amount, 1);
				Player.Current.Report.Refresh();
			}
		}
	}

	private sealed partial class BuildQueueContext
	{
		internal ClockSourceBase timer;
		internal CancelContext cancel;
		internal PlayerCity city;
	}

	private sealed class RepairContext
	{
		internal ResourceCost cost;
		internal Player player;
		internal PlayerCity city;

		/// <summary>
		/// Buys exactly the shortfall and then calls BatchReset again. If the purchase fails for
		/// lack of gems, BatchReset finds the shortage again and reopens the offer.
		/// </summary>
		internal void OnPurchased()
		{
			ResourceLoot missing = cost.GetMissingResources(city);
			city.BuyResources(player, missing.Crystal, missing.Mithril, missing.Gold);
			city.BatchReset(player);
		}
	}

	private sealed class TechQueueContext
	{
		internal ClockSourceBase timer;
		internal TechResearchContext research;
		internal PlayerCity city;

		/// <summary>
		/// Retries ResearchTechnology only if a builder is now free.
		/// </summary>
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(research.building.BuildingKind))
			{
				city.ResearchTechnology(research.player, research.building, research.amount);
			}
		}
	}

	private sealed class CancelContext
	{
		internal Building building;
		internal Player player;
		internal bool confirm;
		internal PlayerCity city;
	}

	private sealed class QueueUpgradeContext
	{
		internal ClockSourceBase timer;
		internal BuildingCommandContext command;
		internal PlayerCity city;

		/// <summary>
		/// Retries TryRepairBuilding only if a builder is now free.
		/// </summary>
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(command.building.BuildingKind))
			{
				city.TryRepairBuilding(command.player, command.building);
			}
		}
	}

	private sealed class TechResearchContext
	{
		internal Building building;
		internal Player player;
		internal int amount;
		internal PlayerCity city;
	}

	/// <summary>
	/// A flag of 1 in Normal mode is what makes RaiseResourceChanged schedule the production
	/// refresh.
	/// </summary>
	public delegate void ResourceChangedHandler(Building building, long value, long flag);

	/// <summary>
	/// A state of 0 in Normal mode makes RaiseResearchChanged mark the player dirty and refresh
	/// stats.
	/// </summary>
	public delegate void ResearchChangedHandler(Technology technology, int level, int state);

	public delegate void TroopsAddedHandler(Troop[] troops, Building building);

	public delegate void BuildingChangedHandler(Building building);

	/// <summary>
	/// The player's own city keeps the default, Normal; the views and buttons that act only on it
	/// (harvest, repair, fortify) read that mode under the names Own, FREE and HALLOWEEN, and the
	/// tutorial city's under ANNIVERSARY_1YR.
	/// </summary>
	public enum CityMode
	{
		Normal, Field, Preview, Npc, Player, Layout, FieldLayout, Minified, Spy, Resource, Island, Tutorial,
		/// <summary>
		/// The aliases share values with Normal and Tutorial, so comparisons and switches cannot
		/// tell them apart.
		/// </summary>
		Own = Normal, FREE = Normal, HALLOWEEN = Normal, ANNIVERSARY_1YR = Tutorial
	}
}

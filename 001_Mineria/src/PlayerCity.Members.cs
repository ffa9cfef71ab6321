using System;
using fastJSON;
using Mineria.Data;
using SH.Model;

public sealed partial class PlayerCity
{
	// The names other files read the city's place, id and buildings by.
	[Transient] public long X { get { return MapX; } }
	[Transient] public long Y { get { return MapY; } }
	[Transient] public long Region { get { return MapX; } }
	[Transient] public long City { get { return MapY; } }
	[Transient] public long buc { get { return MapX; } }
	[Transient] public long bud { get { return MapY; } }
	[Transient] public string CityID { get { return CityId; } }
	[Transient] public string bua { get { return CityId; } }
	[Transient] public ObservableList<Building> buf { get { return Buildings; } }

	public Building GetBuilding(long buildingId)
	{
		return FindBuilding(buildingId);
	}

	public bool HasBuildingLevel(long buildingType, long level)
	{
		return MeetsRequirement(buildingType, level);
	}

	public bool bvy(long buildingType, long level)
	{
		return MeetsRequirement(buildingType, level);
	}

	public bool Amulet(int buildingType, int level)
	{
		return MeetsRequirement(buildingType, level);
	}

	public Building Amulet(int buildingType)
	{
		return FindBuildingOfType(buildingType);
	}

	public void ApplyAttackState(DateTime lockEnd, ResourceLoot loot)
	{
		SetLockedLoot(lockEnd, loot);
	}

	/// <summary>
	/// A building's state changed: its listeners hear of it, and a building that starts or ends
	/// work changes what the storage can hold.
	/// </summary>
	public void OnBuildingStateChanged(Building building, long oldState, long newState)
	{
		RaiseBuildingChanged(building);
		if (oldState == 0L || newState == 0L)
		{
			NotifyStorageChanged();
		}
	}

	private sealed partial class BuildQueueRetryContext
	{
		/// <summary>
		/// Places the building again once a builder is free.
		/// </summary>
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(placement.buildingKind))
			{
				city.TryPlaceBuilding(placement.buildingKind, placement.startX, placement.startY);
			}
		}
	}

	private sealed partial class BuildQueueContext
	{
		internal void Retry()
		{
			timer.GetRemaining(ServerClock.Now());
			if (city.HasFreeBuilder(cancel.building.BuildingKind))
			{
				city.TryRemoveBuilding(cancel.player, cancel.building, cancel.confirm);
			}
		}
	}

	private sealed partial class SpyQueueContext
	{
		/// <summary>
		/// Finishes the training that holds the sage for the gems the dialog showed, then trains
		/// the troops again once a sage is free.
		/// </summary>
		internal void Retry()
		{
			((WorkClockAdapter)timer).ConsumeActiveTime(ServerClock.Now());
			if (city.AvailableSageCount > 0)
			{
				city.TrainTroops(assignment.building, assignment.troops);
			}
		}
	}

	private sealed partial class BuildingPlacementContext
	{
		/// <summary>
		/// Buys only the missing amounts, then places the building again.
		/// </summary>
		internal void OnPurchased()
		{
			ResourceLoot missing = record.Cost.GetMissingResources(city);
			city.BuyResources(Player.Current, missing.Crystal, missing.Mithril, missing.Gold);
			city.TryPlaceBuilding(buildingKind, startX, startY);
		}
	}

	private sealed partial class TroopsAddContext
	{
		internal void Refresh()
		{
			Player.Current.RefreshStats();
		}
	}

	private sealed partial class RelocateContext
	{
		internal sealed partial class RelocateResultContext
		{
			internal void FocusMap()
			{
				owner.FocusCity();
			}
		}
	}
}

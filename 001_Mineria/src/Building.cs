/*
 * Models one building of a player city on the client. It keeps the serialized building data,
 * exposes it through observable properties, and runs the actions a player can take on it. Most
 * actions follow one pattern: check State and costs, send a UserBatchCommand, then update local
 * state right away by taking resources or gems from Parent and the profile and setting timers.
 * ProcessTimers is then called with a time to move those timers forward. State, UpgradeReady,
 * LastHarvest and Inventory each serve more than one purpose: State 0 marks a timed upgrade or
 * demolition, 1 is the state most actions require, and 2 marks healing. Nearly every member reads
 * Parent, so Parent must be set before they are used.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using SH.Protocol;
using UnityEngine;

public sealed partial class Building : ObservableEntity
{
	/// <summary>
	/// Identifies the building in every batch command this class sends.
	/// </summary>
	[SerializedNameAttribute("A")]
	public long BuildingId;

	[SerializedNameAttribute("B")]
	public long BuildingKind;

	/// <summary>
	/// The backing fields are marked Transient, so the serializer writes the public properties,
	/// each under its short SerializedName key, and does not write these fields a second time.
	/// </summary>
	[Transient]
	private long _state;
	[Transient]
	private long _level;
	[Transient]
	private long _x;
	[Transient]
	private long _y;
	[Transient]
	private DateTime _upgradeReady;
	[Transient]
	private DateTime _lastHarvest;
	[Transient]
	private long _inventory;
	[Transient]
	private ResourceLoot _loot;
	[Transient]
	private float _health;
	[Transient]
	private long _helpRequest;
	[Transient]
	private int _flag;
	[Transient]
	private PlayerCity _parent;
	[Transient]
	private bool _isMoving;
	[Transient]
	private bool _isWorking;
	[Transient]
	private bool _isUpgradeReady;
	/// <summary>
	/// Holds a position set by SetPendingPosition. X and Y do not change until ApplyPendingPosition
	/// copies it into them.
	/// </summary>
	[Transient]
	private Vector2 _dragOrigin;
	/// <summary>
	/// Cached remaining time of the current upgrade, healing or demolition. _UpdateBuildingTime
	/// refreshes it, and the BuildingTime getter only reads it.
	/// </summary>
	[Transient]
	private TimeSpan _buildingTime;
	[Transient]
	private TimeSpan _totalTrainingTime;
	[Transient]
	private TimeSpan _currentUnitTrainingTime;
	[Transient]
	private float _accumulatedResource;
	[Transient]
	private float _weaponDirection;
	/// <summary>
	/// Invoked at the start of every accepted Harvest. Handlers are added through AddChangeHandler,
	/// and the event is disposed in _DisposeInternal.
	/// </summary>
	[Transient]
	private DisposableEvent _DoNotifyHarverst = new DisposableEvent();
	/// <summary>
	/// Unlike the fields above, this one has no Transient mark. It holds the wall-clock time of the
	/// last random weapon turn in ProcessTimers, which limits turns to one every 1.5 seconds.
	/// </summary>
	private DateTime _lastUpdate;

	/// <summary>
	/// Subscribes to the harvest event only. Ordinary property changes go through the
	/// ObservableEntity notifications instead.
	/// </summary>
	public void AddChangeHandler(EventHandler handler)
	{
		_DoNotifyHarverst.Register(handler);
	}

	public void RemoveChangeHandler(EventHandler handler)
	{
		_DoNotifyHarverst.Unregister(handler);
	}

	/// <summary>
	/// The setter works only on a real change, so assigning the current value does not notify
	/// Parent.
	/// </summary>
	[SerializedNameAttribute("C")]
	public long State
	{
		get { return _state; }
		set
		{
			if (_state != value)
			{
				long old = _state;
				// The new value is stored before Parent is told, so OnBuildingStateChanged already
				// sees the updated State, and it also receives the old value.
				this._SetProperty(StringTable.Get2(1990711486), ref _state, value);

				if (Parent != null)
				{
					Parent.OnBuildingStateChanged(this, old, value);
				}
			}
		}
	}
	
	[SerializedNameAttribute("D")]
	public long Level
	{
		get { return _level; }
		set { this._SetProperty(StringTable.Get2(1990702876), ref _level, value); }
	}
	
	[SerializedNameAttribute("E")]
	public long X
	{
		get { return _x; }
		set { this._SetProperty(StringTable.Get2(1990704193), ref _x, value); }
	}
	
	[SerializedNameAttribute("F")]
	public long Y
	{
		get { return _y; }
		set { this._SetProperty(StringTable.Get2(1990658619), ref _y, value); }
	}
	
	[SerializedNameAttribute("G")]
	public DateTime UpgradeReady
	{
		get { return _upgradeReady; }
		set { this._SetProperty(StringTable.Get2(1990674292), ref _upgradeReady, value); }
	}
	
	[SerializedNameAttribute("H")]
	public DateTime LastHarvest
	{
		get { return _lastHarvest; }
		set { this._SetProperty(StringTable.Get2(1990674183), ref _lastHarvest, value); }
	}
	
	/// <summary>
	/// Serialization view of the troops queue. The getter returns a new array, so changing it does
	/// not touch the queue. The setter clears the queue and then refills it from the value.
	/// </summary>
	[SerializedNameAttribute("I")]
	public Troop[] TroopsArray
	{
		get { return troops.ToArray(); }
		set
		{
			troops.Clear();
			troops.AddRange(value);
		}
	}

	/// <summary>
	/// Queue of troop batches in order. Index 0 is the batch in progress: ProcessTimers and the
	/// training-time methods measure elapsed time against LastHarvest only for that batch.
	/// </summary>
	[Transient]
	public ObservableList<Troop> troops = new ObservableList<Troop>(StringTable.Get2(1990656764), true, true);
	
	[SerializedNameAttribute("J")]
	public long Inventory
	{
		get { return _inventory; }
		set { this._SetProperty(StringTable.Get2(1990665175), ref _inventory, value); }
	}
	
	[SerializedNameAttribute("K")]
	public ResourceLoot Loot
	{
		get { return _loot; }
		set { this._SetProperty(StringTable.Get2(1990697142), ref _loot, value); }
	}
	
	[SerializedNameAttribute("L")]
	public float Health
	{
		get { return _health; }
		set { this._SetProperty(StringTable.Get2(1990662932), ref _health, value); }
	}
	
	[SerializedNameAttribute("M")]
	public long HelpRequest
	{
		get { return _helpRequest; }
		set { this._SetProperty(StringTable.Get2(1990674217), ref _helpRequest, value); }
	}
	
	[SerializedNameAttribute("O")]
	public int Flag
	{
		get { return _flag; }
		set { this._SetProperty(StringTable.Get2(1990672641), ref _flag, value); }
	}

	/// <summary>
	/// For BuildingKind 9 the setter moves a handler from the old parent's troops collection to the
	/// new one, so IsWorking follows that collection. The check uses BuildingKind at the moment of
	/// assignment, so BuildingKind must be set before Parent. Setting null, as _DisposeInternal
	/// does, only removes the handler.
	/// </summary>
	[Transient]
	public PlayerCity Parent
	{
		get { return _parent; }
		set
		{
			if (_parent != null && BuildingKind == 9)
			{
				_parent.troops.CollectionChanged -= _OnBuildingResourceCollectionChanged;
			}

			_parent = value;

			if (_parent != null && BuildingKind == 9)
			{
				_parent.troops.CollectionChanged += _OnBuildingResourceCollectionChanged;
			}
		}
	}

	[Transient]
	public bool IsMoving
	{
		get { return _isMoving; }
		set { this._SetProperty(StringTable.Get2(1990674235), ref _isMoving, value); }
	}

	/// <summary>
	/// Parent.RaiseBuildingChanged runs only when the stored value really changes, so the periodic
	/// updates that assign the same value again stay quiet.
	/// </summary>
	[Transient]
	public bool IsWorking
	{
		get { return _isWorking; }
		set
		{
			bool old = _isWorking;
			this._SetProperty(StringTable.Get2(1990662194), ref _isWorking, value);
		
			if (_isWorking != old && Parent != null)
			{
				Parent.RaiseBuildingChanged(this);
			}
		}
	}

	/// <summary>
	/// True from spy level 4 upward.
	/// </summary>
	[Transient]
	public bool IsHealthAvailableToSpy
	{
		get { return Player.Current.SpyLevel > 3; }
	}

	/// <summary>
	/// Levels 2 and below show nothing. Level 3 shows army stations, level 4 adds BuildingKind 0,
	/// and levels 5 and 6 show any record whose Kind is not 2. Level 7 and up shows everything. For
	/// example, spy level 5 on a record with Kind 2 gives false.
	/// </summary>
	[Transient]
	public bool IsLevelInfoAvailableToSpy
	{
		get
		{
			bool result = false;
			if (Player.Current.SpyLevel <= 2)
			{
				result = false;
			}
			else if (Player.Current.SpyLevel <= 3)
			{
				result = Info.Building.IsArmyStation;
			}
			else if (Player.Current.SpyLevel <= 4)
			{
				result = BuildingKind == 0 || Info.Building.IsArmyStation;
			}
			else if (Player.Current.SpyLevel <= 6)
			{
				result = Info.Kind != 2;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}

	/// <summary>
	/// Recomputes on every read, so reading it may raise a property change for the cached flag.
	/// </summary>
	[Transient]
	public bool IsNextLevelReady
	{
		get
		{
			RefreshNextLevelReady();
			return _isUpgradeReady;
		}
	}
	
	/// <summary>
	/// The flag is true only in Normal mode, with a free builder, below the max tier, and with the
	/// required building and all three resources present. At max tier NextLevel equals Level, so
	/// the flag is false there.
	/// </summary>
	public void RefreshNextLevelReady()
	{
		bool b = false;

		if (Parent.mode == PlayerCity.CityMode.Normal && Parent.AvailableBuilderCount > 0 && Level < NextLevel)
		{
			RecordRange info = NextLevelInfo;
			if (Parent.MeetsRequirement(info.Cost.BuildingType, info.Cost.BuildingLevel) &&
				Parent.CrystalAvailable >= info.Cost.Crystal &&
				Parent.MithrilAvailable >= info.Cost.Mithril &&
				Parent.GoldAvailable >= info.Cost.Gold)
				{
					b = true;
				}
		}

		this._SetProperty(StringTable.Get2(1990674122), ref _isUpgradeReady , b);
	}
	
	/// <summary>
	/// Checks the parent's whole troops list on every collection change. IsWorking becomes true if
	/// any entry has a positive Amount, and false when the list is empty or Parent is null.
	/// </summary>
	void _OnBuildingResourceCollectionChanged(object sender, CollectionChangedEventArgs arguments)
	{
		if (BuildingKind == 9)
		{
			bool isWorking = false;
			if (Parent != null)
			{
				for (int i = 0; i < Parent.troops.Count; i++)
				{
					if (Parent.troops[i].Amount > 0)
					{
						isWorking = true;
						break;
					}
				}
			}
			IsWorking = isWorking;
		}
	}
	
	/// <summary>
	/// RequestGuildHelpForBuilding sets HelpRequest to Level + 1, so help stays unavailable until
	/// the level rises. For example, a request at Level 3 stores 4, which is greater than 3; after
	/// the upgrade finishes at Level 4 the check passes again.
	/// </summary>
	[Transient]
	public bool IsGuildHelpAvailable
	{
		get { return Player.Current.IsGuildHelpAvailable && HelpRequest <= _level; }
	}

	/// <summary>
	/// The record for the current kind and level. It reads Parent, so it fails while Parent is
	/// unset.
	/// </summary>
	[Transient]
	public RecordRange Info
	{
		get { return Parent.GetRecord(BuildingKind, Level); }
	}
	
	/// <summary>
	/// Clamped at MaxLevel: at Level 10 with tier 10 it returns 10, not 11.
	/// </summary>
	[Transient]
	public long NextLevel
	{
		get { return Math.Min(Level + 1, MaxLevel); }
	}
	
	[Transient]
	public long MaxLevel
	{
		get { return Parent.GetTier(BuildingKind); }
	}

	/// <summary>
	/// Uses the same clamp as NextLevel, so at max tier it returns the record for the current
	/// level.
	/// </summary>
	[Transient]
	public RecordRange NextLevelInfo
	{
		get { return Parent.GetRecord(BuildingKind, Math.Min(Level + 1, (long)Parent.GetTier(BuildingKind))); }
	}

	/// <summary>
	/// A square of side SpriteWidth centred on X and Y, using integer halving. For example,
	/// SpriteWidth 5 at X 10 gives a left edge of 8 and width 5.
	/// </summary>
	[Transient]
	public Rectangle BoundingBox
	{
		get
		{
			Rectangle rect = new Rectangle();
			rect.X = X - Info.Building.SpriteWidth / 2;
			rect.Y = Y - Info.Building.SpriteWidth / 2;
			rect.Width = Info.Building.SpriteWidth;
			rect.Height = Info.Building.SpriteWidth;
			return rect;
		}
	}

	[Transient]
	public Rectangle DraggingBox
	{
		get
		{
			// Ensure the dragging indicator is at least 8m
			int width = Math.Max(8, Info.Building.SpriteWidth);
			Rectangle rect = new Rectangle();
			// For example, SpriteWidth 3 is raised to 8, so at X 20 the box starts at 16.
			rect.X = X - width / 2;
			rect.Y = Y - width / 2;
			rect.Width = width;
			rect.Height = width;
			return rect;
		}
	}
	
	/// <summary>
	/// The position is kept in a float Vector2 and cast back to long in ApplyPendingPosition.
	/// </summary>
	public void SetPendingPosition(long x, long y)
	{
		_dragOrigin.x = x;
		_dragOrigin.y = y;
	}
	
	public void ApplyPendingPosition()
	{
		X = (long)_dragOrigin.x;
		Y = (long)_dragOrigin.y;
	}
	
	[Transient]
	public TimeSpan BuildingTime
	{
		get { return _buildingTime; }
	}
	
	/// <summary>
	/// Remaining time is UpgradeReady minus time, never below zero. For example, a deadline 30 s
	/// ahead gives 30 s, and a passed deadline gives 0.
	/// </summary>
	void _UpdateBuildingTime(DateTime time)
	{
		this._SetProperty(StringTable.Get2(1990674129), ref _buildingTime, TimeSpan.FromSeconds(Math.Max(0, (UpgradeReady - time).TotalSeconds)));
	}
	
	[Transient]
	public TimeSpan TotalTrainingTime
	{
		get { return _totalTrainingTime; }
	}
	
	/// <summary>
	/// Runs only for Category 2 records. It adds up the full time of every queued unit and
	/// subtracts the time since LastHarvest, which marks when the front unit started. For example,
	/// 3 units of 20 s plus 2 of 10 s at ratio 1 make 80 s; after 15 s it reports 65 s.
	/// </summary>
	void _UpdateTotalTrainingTime(DateTime time)
	{
		if (Info.Category == 2)
		{
			double total = 0;
			foreach (Troop troop in troops)
			{
				GridCell info = Parent.GetCell(troop.Type, 0);
				total += info.Troop.Time * troop.Amount * TroopTimeCostRatio;
			}
			this._SetProperty(StringTable.Get2(1990657038), ref _totalTrainingTime, TimeSpan.FromSeconds(Math.Max(0, total - (time - LastHarvest).TotalSeconds)));
		}
	}

	[Transient]
	public TimeSpan CurrentUnitTrainingTime
	{
		get { return _currentUnitTrainingTime; }
	}

	/// <summary>
	/// Time left on the front unit only, for example 20 s per unit with 5 s elapsed gives 15 s.
	/// IsWorking follows whether any time remains, and an empty queue gives 0 and not working.
	/// </summary>
	private void _UpdateCurrentUnitTrainingTime(DateTime time)
	{
		if (Info.Category == 2)
		{
			double remaining = 0;
			if (troops.Count > 0)
			{
				remaining = Math.Max(0, Parent.GetCell(troops[0].Type, 0).Troop.Time * TroopTimeCostRatio - (time - LastHarvest).TotalSeconds);
			}
			this._SetProperty(StringTable.Get2(1990657120), ref _currentUnitTrainingTime, TimeSpan.FromSeconds(remaining));
			IsWorking = remaining > 0;
		}
	}

	/// <summary>
	/// Both training values are refreshed inside one BeginUpdate/EndUpdate pair, the same pairing
	/// this class puts around other multi-field changes.
	/// </summary>
	private void _UpdateTroopInfomation(DateTime time)
	{
		BeginUpdate();
		{
			_UpdateTotalTrainingTime(time);
			_UpdateCurrentUnitTrainingTime(time);
		}
		EndUpdate();
	}
	
	[Transient]
	public float AccumulatedResource
	{
		get { return _accumulatedResource;}
	}

	/// <summary>
	/// Only for Category 1 records. Info.Amount is produced per hour, and the total is capped at
	/// EffectiveCapacity. For example, 600 per hour over 30 minutes gives 300, and a capacity of
	/// 200 cuts that to 200 and sets IsWorking to false.
	/// </summary>
	void _UpdateAccumulatedResource(DateTime time)
	{
		if (Info.Category == 1)
		{
			this._SetProperty(StringTable.Get2(1990662922), ref _accumulatedResource , (float)Math.Min(EffectiveCapacity, (time - LastHarvest).TotalSeconds * Info.Amount / 3600.0));
			IsWorking = (AccumulatedResource < EffectiveCapacity);
		}
	}
	
	[Transient]
	public float WeaponDirection
	{
		get { return _weaponDirection; }
	}
	
	/// <summary>
	/// Compares against ServerClock.Now, not a passed time. Demolition also uses State 0, so this
	/// is true while a demolition runs too.
	/// </summary>
	[Transient]
	public bool IsUpgrading
	{
		get { return State == 0 && UpgradeReady > ServerClock.Now(); }
	}
	
	[Transient]
	public bool IsPending
	{
		get { return State == -1; }
	}
	
	/// <summary>
	/// Flag bit 2 marks damage. StartHealing's completion path in ProcessTimers clears it.
	/// </summary>
	[Transient]
	public bool IsDamaged
	{
		get { return (Flag & 2) > 0; }
	}
	
	/// <summary>
	/// Flag bit 1 marks destruction. The demolition methods set it, and StartLevelUpgrade clears
	/// it.
	/// </summary>
	[Transient]
	public bool IsDestroying
	{
		get { return (Flag & 1) > 0; }
	}
	
	[Transient]
	public bool IsDestroyed
	{
		get { return !IsUpgrading && IsDestroying; }
	}
	
	/// <summary>
	/// Healing uses State 2, with UpgradeReady as its deadline.
	/// </summary>
	[Transient]
	public bool IsHealing
	{
		get { return State == 2 && UpgradeReady > ServerClock.Now(); }
	}

	/// <summary>
	/// For Info.Kind 3 this is the current record's Cost.Time. Otherwise it is half the build time
	/// of every level from 1 to Level. For example, level times of 60, 120 and 240 give 30 + 60 +
	/// 120 = 210 s. Level 0 gives 0.
	/// </summary>
	[Transient]
	public double TimeToDestroy
	{
		get
		{
			double totalSeconds = Info.Cost.Time;
			if (Info.Kind != 3)
			{
				totalSeconds = 0;
				for (int i = 1; i <= Level; i++)
				{
					totalSeconds += Parent.GetRecord(BuildingKind, i).Cost.Time / 2;
				}
			}
			return totalSeconds;
		}
	}
	
	[Transient]
	public long TotalTroopsInTraining
	{
		get
		{
			long total = 0;
			foreach (Troop troop in troops)
			{
				total += troop.Amount;
			}
			return total;
		}
	}
	
	/// <summary>
	/// Kinds 58, 59 and 61 replace Info.Capacity with the parent's storage of the matching resource
	/// times NextHarvestMinimumFactor, then cap it by HarvestCapacity when resources exist. For
	/// example, storage 10000 with factor 0.1 gives 1000, and a HarvestCapacity of 800 lowers that
	/// to 800.
	/// </summary>
	[Transient]
	public long EffectiveCapacity
	{
		get
		{
			long capacity = Info.Capacity;
			switch (BuildingKind)
			{
				case 58:
					if (Parent != null)
					{
						capacity = (long)(Parent.CrystalStorage * GameConfig.Current.NextHarvestMinimumFactor);
						if (Parent.resources != null)
						{
							capacity = Math.Min(capacity, Parent.resources.HarvestCapacity);
						}
					}
					break;
				case 59:
					if (Parent != null)
					{
						capacity = (long)(Parent.MithrilStorage * GameConfig.Current.NextHarvestMinimumFactor);
						if (Parent.resources != null)
						{
							capacity = Math.Min(capacity, Parent.resources.HarvestCapacity);
						}
					}
					break;
				case 61:
					if (Parent != null)
					{
						capacity = (long)(Parent.GoldStorage * GameConfig.Current.NextHarvestMinimumFactor);
						if (Parent.resources != null)
						{
							capacity = Math.Min(capacity, Parent.resources.HarvestCapacity);
						}
					}
					break;
			}
			return capacity;
		}
	}
	
	/// <summary>
	/// Only BuildingKind 17 uses the island ratios. Every other kind uses 1.
	/// </summary>
	[Transient]
	public float TroopResourceCostRatio
	{
		get { return BuildingKind == 17 ? GameConfig.Current.IslandResourceCostRatio : 1.0f; }
	}

	[Transient]
	public float TroopTimeCostRatio
	{
		get { return BuildingKind == 17 ? GameConfig.Current.IslandTimeCostRatio : 1.0f; }
	}

	/// <summary>
	/// The gem price is rounded up and never negative, for example 2.1 becomes 3.
	/// </summary>
	public long GetNextLevelGemCost()
	{
		RecordRange nextLevelInfo = NextLevelInfo;
		return (long)Math.Ceiling(Math.Max(0, nextLevelInfo.Cost.GetGemCost(Parent)));
	}

	/// <summary>
	/// The remaining seconds are cut to whole seconds before the gem price is looked up.
	/// </summary>
	public long GetUpgradeGemCost(DateTime time)
	{
		return ItemDatabase.Current.GetSpeedUpGemCost((long)(UpgradeReady - time).TotalSeconds);
	}

	/// <summary>
	/// TotalTrainingTime is refreshed against the given time first, so the price reflects that time
	/// and not the last update.
	/// </summary>
	public long GetTrainingGemCost(DateTime time)
	{
		_UpdateTotalTrainingTime(time);
		return ItemDatabase.Current.GetSpeedUpGemCost((long)TotalTrainingTime.TotalSeconds);
	}

	/// <summary>
	/// Finishes a running upgrade or healing timer at once for gems. The price is worked out again
	/// at the deduction while UpgradeReady is still in the future. If it were taken after
	/// UpgradeReady moves, it would be priced on a time already passed.
	/// </summary>
	public void SpeedUpUpgrade(Player profile, DateTime time)
	{
		if (State == 0 || State == 2)
		{
			if (UpgradeReady > time)
			{
				if (profile.Gem >= GetUpgradeGemCost(time))
				{
					UserBatchCommand.Execute(202, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
					SceneServices.GetInstance().CheckGuide();
					profile.Gem = profile.Gem - GetUpgradeGemCost(time);
					
					this.BeginUpdate();
					// One second in the past, because ProcessTimers completes a timer only when
					// UpgradeReady is strictly earlier than the time it gets.
					UpgradeReady = time.AddSeconds(-1);
					ProcessTimers(time);
					this.EndUpdate();
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
				}
			}
		}
	}

	/// <summary>
	/// Pays gems for the whole healing cost. It then takes the listed resources but never more than
	/// is available, and completes the healing through FinishHealing.
	/// </summary>
	public void SpeedUpHealing(Player profile, DateTime time)
	{
		if (State == 1 && Health < Info.Building.Health)
		{
			ResourceCost requirement = GetHealingCost();
			long gemCost = (long)Math.Ceiling(requirement.GetGemCost(Parent));
			if (profile.Gem >= gemCost)
			{
				UserBatchCommand.Execute(224, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
				SceneServices.GetInstance().CheckGuide();

				Parent.BeginUpdate();
				Parent.Crystal -= Math.Min(requirement.Crystal, Parent.CrystalAvailable);
				Parent.Mithril -= Math.Min(requirement.Mithril, Parent.MithrilAvailable);
				Parent.Gold -= Math.Min(requirement.Gold, Parent.GoldAvailable);
				Parent.EndUpdate();

				profile.Gem -= gemCost;

				FinishHealing(time);
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
			}
		}
	}

	/// <summary>
	/// Sets State 2 with a deadline already passed. ProcessTimers then sees the passed deadline,
	/// restores full health, returns to State 1 and clears the damage bit.
	/// </summary>
	public void FinishHealing(DateTime time)
	{
		this.BeginUpdate();
		State = 2;
		UpgradeReady = time.AddSeconds(-1);
		ProcessTimers(time);
		this.EndUpdate();
	}

	/// <summary>
	/// Instant upgrade paid with gems. Resources are taken only up to what is available, and State
	/// 0 with a passed deadline lets ProcessTimers raise Level by one during this same call. It
	/// returns true only on that path.
	/// </summary>
	public bool StartUpgrade(Player profile, DateTime time)
	{
		bool didUpgrade = false;
		if (State != 0 && Level < Parent.GetTier(BuildingKind))
		{
			RecordRange info = NextLevelInfo;
			if (Parent.MeetsRequirement(info.Cost.BuildingType, info.Cost.BuildingLevel))
			{
				long gemCost = GetNextLevelGemCost();
				if (profile.Gem >= gemCost)
				{
					UserBatchCommand.Execute(215, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
					SceneServices.GetInstance().CheckGuide();

					Parent.BeginUpdate();
					Parent.Crystal -= Math.Min(info.Cost.Crystal, Parent.CrystalAvailable);
					Parent.Mithril -= Math.Min(info.Cost.Mithril, Parent.MithrilAvailable);
					Parent.Gold -= Math.Min(info.Cost.Gold, Parent.GoldAvailable);
					Parent.EndUpdate();

					profile.Gem -= gemCost;

					if (BuildingKind == 0)
					{
						// For BuildingKind 0 the level about to be reached is tracked, with the
						// time since registration.
						AnalyticsService.GetInstance().TrackCountDuration(Level + 1, ServerClock.Now() - Player.Current.RegistrationTime);
					}

					this.BeginUpdate();
					State = 0;
					UpgradeReady = time.AddSeconds(-1);
					ProcessTimers(time);
					didUpgrade = true;
					this.EndUpdate();
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
				}
			}
			else
			{
				// The error message is filled with the name and level of the required building.
				MessageBox.ShowError(String.Format(Localization.Get(StringTable.Get2(1990657946)), Parent.GetRecord(info.Cost.BuildingType, info.Cost.BuildingLevel).Name, info.Cost.BuildingLevel));
			}
		}
		return didUpgrade;
	}

	/// <summary>
	/// The level's cost is scaled by the missing share of health. Resources also use
	/// RepairResourceRatio and one minus bonus 29, while time uses RepairTimeRatio only. For
	/// example, crystal 1000 at 250 of 1000 health gives a share of 0.75; with ratio 0.5 and bonus
	/// 0.1 that is 337.5, rounded up to 338.
	/// </summary>
	public ResourceCost GetHealingCost()
	{
		ResourceCost result = ReferenceUtil.CloneIfCloneable<ResourceCost>(Info.Cost);
		float healthRatio = 1.0f - Health / Info.Building.Health;
		result.Crystal = (long)Mathf.Ceil(result.Crystal * healthRatio * GameConfig.Current.RepairResourceRatio * (1 - BonusCalculator.GetBonus(29, Player.Current.Bonus)));
		result.Mithril = (long)Mathf.Ceil(result.Mithril * healthRatio * GameConfig.Current.RepairResourceRatio * (1 - BonusCalculator.GetBonus(29, Player.Current.Bonus)));
		result.Gold = (long)Mathf.Ceil(result.Gold * healthRatio * GameConfig.Current.RepairResourceRatio * (1 - BonusCalculator.GetBonus(29, Player.Current.Bonus)));
		result.Time = (long)Mathf.Ceil(result.Time * healthRatio * GameConfig.Current.RepairTimeRatio);
		return result;
	}

	/// <summary>
	/// Starts timed healing paid with resources. The direct flag becomes showPrompt: it controls
	/// the CheckGuide call and whether a gem offer appears when resources are short. Without it, a
	/// shortage does nothing.
	/// </summary>
	public void StartHealing(Player profile, DateTime time, bool direct)
	{
		HealingRequest request = new HealingRequest();
		request.player = profile;
		request.requestTime = time;
		request.showPrompt = direct;
		request.building = this;

		if (State == 1 && Health < Info.Building.Health)
		{
			HealingContext context = new HealingContext();
			context.healingRequest = request;
			context.building = this;
			context.HealingCost = GetHealingCost();
			if (Parent.CrystalAvailable >= context.HealingCost.Crystal &&
				Parent.MithrilAvailable >= context.HealingCost.Mithril &&
				Parent.GoldAvailable >= context.HealingCost.Gold)
			{
				UserBatchCommand.Execute(222, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, request.requestTime);
				if (request.showPrompt)
				{
					SceneServices.GetInstance().CheckGuide();
				}

				Parent.BeginUpdate();
				Parent.Crystal -= context.HealingCost.Crystal;
				Parent.Mithril -= context.HealingCost.Mithril;
				Parent.Gold -= context.HealingCost.Gold;
				Parent.EndUpdate();

				BeginUpdate();
				State = 2;
				// Inventory and LastHarvest keep the starting health and start time. ProcessTimers
				// interpolates between them until UpgradeReady.
				Inventory = (long)Health;
				LastHarvest = request.requestTime;
				UpgradeReady = request.requestTime.AddSeconds(context.HealingCost.Time);
				_UpdateBuildingTime(request.requestTime);
				EndUpdate();

				MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674148)), Info.Name));
			}
			else if (request.showPrompt)
			{
				// The context carries the request and cost, so the dismiss listener can finish the
				// healing after the player confirms buying the missing resources with gems.
				ConfirmDialog2.Show((long)Math.Ceiling(context.HealingCost.GetMissingResourceGemCost(Parent))).AddDismissListener(context.OnGemsConfirmed);
			}
		}
	}

	/// <summary>
	/// Starts a timed upgrade, or the first construction when Level is 0. When query is true it
	/// only checks the requirement and gem price and returns true, changing nothing. When query is
	/// false it pays and starts the upgrade but returns false.
	/// </summary>
	public bool StartLevelUpgrade(Player profile, DateTime time, bool query)
	{
		LevelUpContext context;
		LevelRequest request = new LevelRequest();
		request.player = profile;
		request.requestTime = time;
		request.showPrompt = query;
		request.building = this;
		bool result = false;

		if (State != 0 && Level < Parent.GetTier(BuildingKind))
		{
			context = new LevelUpContext();
			context.levelRequest = request;
			context.building = this;
			context.levelInfo = NextLevelInfo;
			if (Parent.MeetsRequirement(context.levelInfo.Cost.BuildingType, context.levelInfo.Cost.BuildingLevel))
			{
				long gemCost = context.levelInfo.Cost.Gem;
				// Records with Id 56 and 57 take their gem price from the main city's
				// NextBuilderCost and NextSageCost. All others use Cost.Gem.
				switch (context.levelInfo.Id)
				{
					case 56:
						gemCost = Player.Current.MainCity.NextBuilderCost;
						break;
					case 57:
						gemCost = Player.Current.MainCity.NextSageCost;
						break;
				}

				if (request.player.Gem >= gemCost)
				{
					if (!request.showPrompt)
					{
						if (Parent.CrystalAvailable >= context.levelInfo.Cost.Crystal &&
							Parent.MithrilAvailable >= context.levelInfo.Cost.Mithril &&
							Parent.GoldAvailable >= context.levelInfo.Cost.Gold)
						{
							// An existing building sends command 205. A Level 0 building sends 201
							// with its kind and position, so the placement is part of the request.
							if (Level > 0)
							{
								UserBatchCommand.Execute(205, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, request.requestTime);
							}
							else
							{
								UserBatchCommand.Execute(201, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, BuildingKind = BuildingKind, X = X, Y = Y }, request.requestTime);
							}
							SceneServices.GetInstance().CheckGuide();
							request.player.Gem -= gemCost;

							Parent.BeginUpdate();
							Parent.Crystal -= context.levelInfo.Cost.Crystal;
							Parent.Mithril -= context.levelInfo.Cost.Mithril;
							Parent.Gold -= context.levelInfo.Cost.Gold;
							Parent.EndUpdate();

							if (BuildingKind == 0)
							{
								AnalyticsService.GetInstance().TrackCountDuration(Level + 1, ServerClock.Now() - Player.Current.RegistrationTime);
							}

							BeginUpdate();
							UpgradeReady = request.requestTime.AddSeconds(context.levelInfo.Cost.Time);
							State = 0;
							// Clearing the destroying bit keeps ProcessTimers from treating this
							// timer as a demolition. For a new building, LastHarvest starts
							// production timing when construction starts.
							Flag = Flag & ~1;
							if (Level == 0)
							{
								LastHarvest = request.requestTime;
							}

							_UpdateBuildingTime(request.requestTime);
							EndUpdate();

							// Resets the pending drag position to the building's current place.
							SetPendingPosition(X, Y);

							MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674050)), Info.Name));
						}
						else
						{
							ConfirmDialog2.Show((long)Math.Ceiling(context.levelInfo.Cost.GetMissingResourceGemCost(Parent))).AddDismissListener(context.OnGemsConfirmed);
						}
					}
					else
					{
						result = true;
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
				}
			}
			else
			{
				MessageBox.ShowError(String.Format(Localization.Get(StringTable.Get2(1990657946)), Parent.GetRecord(context.levelInfo.Cost.BuildingType, context.levelInfo.Cost.BuildingLevel).Name, context.levelInfo.Cost.BuildingLevel));
			}
		}
		return result;
	}

	/// <summary>
	/// Instant demolition that uses one of item 87. Kinds 0, 9 and 56 are refused. The destroying
	/// bit with a passed deadline makes ProcessTimers move to State 1 and queue
	/// _PerformDestroyedAction, which removes the building from its city.
	/// </summary>
	public bool Demolish(DateTime time)
	{
		bool result = false;
		if (State == 1)
		{
			if (BuildingKind != 0 && BuildingKind != 9 && BuildingKind != 56)
			{
				UserBatchCommand.Execute(230, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, ItemId = 87 }, time);
				SceneServices.GetInstance().CheckGuide();

				Player.Current.UseItem(87, 1);

				this.BeginUpdate();
				UpgradeReady = time.AddSeconds(-1);
				State = 0;
				Flag = Flag | 1;

				_UpdateBuildingTime(time);
				EndUpdate();

				ProcessTimers(time);

				result = true;
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_BUILDING_CANNOT_DESTROY);
			}
		}

		return result;
	}
	
	/// <summary>
	/// Timed demolition: the deadline is TimeToDestroy seconds ahead. Completion happens later in
	/// ProcessTimers through the same destroying-bit path.
	/// </summary>
	public bool BeginDemolition(DateTime time)
	{
		bool result = false;
		if (State == 1)
		{
			if (BuildingKind != 0 && BuildingKind != 9 && BuildingKind != 56)
			{
				UserBatchCommand.Execute(206, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
				SceneServices.GetInstance().CheckGuide();

				this.BeginUpdate();
				UpgradeReady = time.AddSeconds(TimeToDestroy);
				State = 0;
				Flag = Flag | 1;

				_UpdateBuildingTime(time);
				EndUpdate();
				result = true;
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_BUILDING_CANNOT_DESTROY);
			}
		}

		return result;
	}

	/// <summary>
	/// Instant research paid with gems. Technology State 0 is idle and 1 is researching. The passed
	/// deadline is finished by ProcessTimers, which handles technologies only when this building is
	/// kind 10 in Normal mode.
	/// </summary>
	public void StartTechnologyResearch(Player profile, int ptechId, DateTime time)
	{
		if (State == 1)
		{
			Technology tech = profile.Technologies[ptechId];
			if (tech.State == 0)
			{
				RequirementSpec info = tech.NextLevelInfo;
				if (info != null)
				{
					if (Parent.MeetsRequirement(info.Cost.BuildingType, info.Cost.BuildingLevel) &&
						Technology.AreRequirementsMet(profile.Technologies, info.Requirements))
					{
						long gemCost = tech.GetGemCost(Parent);
						if (profile.Gem >= gemCost)
						{
							UserBatchCommand.Execute(214, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = ptechId }, time);
							SceneServices.GetInstance().CheckGuide();

							Parent.BeginUpdate();
							Parent.Crystal -= Math.Min(info.Cost.Crystal, Parent.CrystalAvailable);
							Parent.Mithril -= Math.Min(info.Cost.Mithril, Parent.MithrilAvailable);
							Parent.Gold -= Math.Min(info.Cost.Gold, Parent.GoldAvailable);
							Parent.EndUpdate();

							profile.Gem -= gemCost;

							tech.BeginUpdate();
							tech.State = 1;
							tech.UpgradeReady = time.AddSeconds(-1);
							tech.EndUpdate();

							ProcessTimers(time);
						}
						else
						{
							MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
						}
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_TECH_LEVEL_MAX_OUT);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_TECH_NOT_READY);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}

	/// <summary>
	/// Item attribute 17 gives a number of seconds taken off UpgradeReady. For example, 10 minutes
	/// left and a 900 s item puts the deadline in the past, so ProcessTimers completes the timer.
	/// </summary>
	public void ApplySpeedItemToUpgrade(Player profile, int ptechId, DateTime time)
	{
		if (State == 0 || State == 2)
		{
			if (UpgradeReady > time)
			{
				GameItem info = ItemDatabase.Current.GetItem(ptechId);
				if (info != null)
				{
					ItemAttribute force = info.GetAttribute(17);
					if (force != null)
					{
						UserBatchCommand.Execute(216, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, ItemId = ptechId }, time);
						SceneServices.GetInstance().CheckGuide();

						profile.UseItem(ptechId, 1);
						UpgradeReady = UpgradeReady.AddSeconds(force.Amount * -1);
						ProcessTimers(time);
						MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674082)), TimeFormatter.FormatSecondsStyled((float)force.Amount, TimeFormatter.TimeFormatStyle.Minute)));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
				}
			}
		}
	}
	
	/// <summary>
	/// Ends healing directly without checking UpgradeReady: back to State 1 with full health.
	/// </summary>
	public void CompleteHealing(DateTime time)
	{
		if (State == 2)
		{
			UserBatchCommand.Execute(223, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
			SceneServices.GetInstance().CheckGuide();

			State = 1;
			Health = Info.Building.Health;

			MessageBox.Show(Localization.Get(StringTable.Get2(1990673985)));
		}
	}

	/// <summary>
	/// Timed research paid with resources. It needs a free research slot. When resources are short
	/// it offers to buy them with gems through the context's dismiss listener.
	/// </summary>
	public void StartTechnologyUpgrade(Player profile, int ptechId, DateTime time)
	{
		Technology tech;
		TechnologyRequest request = new TechnologyRequest();
		request.player = profile;
		request.technologyIndex = ptechId;
		request.requestTime = time;
		request.building = this;
		if (State == 1)
		{
			if (Technology.HasFreeResearchSlot(request.player.Technologies))
			{
				tech = request.player.Technologies[request.technologyIndex];
				if (tech.State == 0)
				{
					TechnologyContext context = new TechnologyContext();
					context.technologyRequest = request;
					context.building = this;
					context.technologyLevel = tech.NextLevelInfo;
					if (context.technologyLevel != null)
					{
						if (Parent.MeetsRequirement(context.technologyLevel.Cost.BuildingType, context.technologyLevel.Cost.BuildingLevel) &&
							Technology.AreRequirementsMet(request.player.Technologies, context.technologyLevel.Requirements))
						{
							if (Parent.CrystalAvailable >= context.technologyLevel.Cost.Crystal &&
								Parent.MithrilAvailable >= context.technologyLevel.Cost.Mithril &&
								Parent.GoldAvailable >= context.technologyLevel.Cost.Gold)
							{
								UserBatchCommand.Execute(211, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = request.technologyIndex }, request.requestTime);
								SceneServices.GetInstance().CheckGuide();

								Parent.BeginUpdate();
								Parent.Crystal -= context.technologyLevel.Cost.Crystal;
								Parent.Mithril -= context.technologyLevel.Cost.Mithril;
								Parent.Gold -= context.technologyLevel.Cost.Gold;
								Parent.EndUpdate();

								tech.BeginUpdate();
								tech.State = 1;
								tech.UpgradeReady = request.requestTime.AddSeconds(context.technologyLevel.Cost.Time);
								tech.UpdateResearchTime(request.requestTime);
								tech.EndUpdate();

								Parent.RaiseResearchChanged(tech, 0, 1);

								MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674017)), tech.Info.Name));
							}
							else
							{
								ConfirmDialog2.Show((long)Math.Ceiling(context.technologyLevel.Cost.GetMissingResourceGemCost(Parent))).AddDismissListener(context.OnGemsConfirmed);
							}
						}
						else
						{
							MessageBox.Show(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
						}
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_TECH_LEVEL_MAX_OUT);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_TECH_NOT_READY);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_TECH_QUEUE_FULL);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}

	/// <summary>
	/// Puts the technology back to idle and sets its HelpRequest to its current level.
	/// </summary>
	public void CancelTechnologyResearch(Player profile, int ptechId, DateTime time)
	{
		if (State == 1)
		{
			Technology tech = profile.Technologies[ptechId];
			if (tech.State == 1)
			{
				UserBatchCommand.Execute(212, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = ptechId }, time);
				SceneServices.GetInstance().CheckGuide();

				tech.State = 0;
				tech.HelpRequest = tech.Level;
				Parent.RaiseResearchChanged(tech, 1, -1);

				MessageBox.Show(Localization.Get(StringTable.Get2(1990673985)));
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}
	
	/// <summary>
	/// The technology is looked up on Player.Current, while the gems come from profile. A passed
	/// deadline lets ProcessTimers finish it.
	/// </summary>
	public void BuyTechnologyInstantly(Player profile, int ptechId, DateTime time)
	{
		if (State == 1)
		{
			Technology tech = Player.Current.Technologies[ptechId];
			if (tech.State == 1)
			{
				long gemCost = tech.GetSpeedUpGemCost(time);
				if (profile.Gem >= gemCost)
				{
					UserBatchCommand.Execute(213, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = ptechId }, time);
					SceneServices.GetInstance().CheckGuide();

					profile.Gem -= gemCost;
					tech.UpgradeReady = time.AddSeconds(-1);
					ProcessTimers(time);
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
				}
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}

	/// <summary>
	/// After the item's seconds are taken off, Parent is notified of research change only if the
	/// research is still running.
	/// </summary>
	public void ApplySpeedItemToTechnology(Player profile, int ptechId, int materialId, DateTime time)
	{
		if (State == 1)
		{
			Technology tech = Player.Current.Technologies[ptechId];
			if (tech.State == 1)
			{
				GameItem info = ItemDatabase.Current.GetItem(materialId);
				if (info != null)
				{
					ItemAttribute force = info.GetAttribute(17);
					if (force != null)
					{
						UserBatchCommand.Execute(218, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = ptechId, ItemId = materialId }, time);
						SceneServices.GetInstance().CheckGuide();

						profile.UseItem(materialId, 1);
						tech.UpgradeReady = tech.UpgradeReady.AddSeconds(force.Amount * -1);
						ProcessTimers(time);
						if (tech.UpgradeReady > ServerClock.Now())
						{
							Parent.RaiseResearchChanged(tech, 1, 1);
						}

						MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990673935)), TimeFormatter.FormatSecondsStyled((float)force.Amount, TimeFormatter.TimeFormatStyle.Minute)));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
				}
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}

	/// <summary>
	/// Moves every timer forward to the given time and is meant to be called repeatedly. It returns
	/// true when an upgrade or demolition finishes, and on every call while healing. The steps run
	/// in a fixed order: State 0 timers, resource build-up, healing, passive recovery, the health
	/// cap, research, the training queue, then weapon facing. Everything after the build-up is
	/// skipped once the building is disposed.
	/// </summary>
	public bool ProcessTimers(DateTime time)
	{
		int i;
		Technology[] technologies;
		float direction;

		bool result = false;
		if (State == 0)
		{
			if (UpgradeReady < time)
			{
				BeginUpdate();
				State = 1;
				if (IsDestroying)
				{
					// Removal of a demolished building is posted to UpdateManager instead of
					// running inside this call.
					UpdateManager.BeginInvoke(() => _PerformDestroyedAction());
				}
				else
				{
					// Level rises before Health is read from Info, so full health comes from the
					// new level's record.
					Level = Level + 1;
					Health = Info.Building.Health;

					MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990673962)), Info.Name, Level));
					if (BuildingKind == 0 && Level > GameConfig.Current.FirstTrainingTroopShowGuideSpace)
					{
						Player.Current.MarkFirstTrainingTroopShowGuide();
					}
				}

				EndUpdate();

				result = true;
			}
			else
			{
				_UpdateBuildingTime(time);
			}
		}

		_UpdateAccumulatedResource(time);

		if (!IsDisposed)
		{
			if (State == 2)
			{
				if (UpgradeReady < time)
				{
					Health = Info.Building.Health;
					State = 1;
					Flag = Flag & ~2;
				}
				else
				{
					// Health moves straight from the starting health stored in Inventory toward
					// full health. For example, from 200 toward 1000 over 100 s, after 25 s it is
					// 200 + 0.25 × 800 = 400.
					Health = (long)MathUtils.Lerp(Inventory, Info.Building.Health, (float)((time - LastHarvest).TotalSeconds / (UpgradeReady - LastHarvest).TotalSeconds));
					_UpdateBuildingTime(time);
				}
				result = true;
			}

			// Defenses recover only when the owner kind is 1, and traps never recover here.
			// Recovery adds max health × hours since RecoverStart × RecoverRate, capped at max.
			// For example, max 1000 at rate 0.1 after 2 h adds 200.
			if (!Info.IsDefense || Parent.OwnerKind == 1)
			{
				if (!Info.Building.IsTrap)
				{
					if (Health < Info.Building.Health)
					{
						Health = (float)Math.Min(Info.Building.Health, Health + Info.Building.Health * (ServerClock.Now() - Parent.RecoverStart).TotalHours * Parent.RecoverRate);
					}
				}
			}

			if (Health > Info.Building.Health)
			{
				Health = Info.Building.Health;
			}

			// Only a kind 10 building in Normal mode moves the player's research forward. Finished
			// technologies gain a level and return to idle, and IsWorking reports whether any
			// research is still running.
			if (BuildingKind == 10 && Parent.mode == PlayerCity.CityMode.Normal)
			{
				bool hasTechnologyUpgrading = false;
				technologies = Player.Current.Technologies;
				if (technologies != null)
				{
					for (i = 0; i < technologies.Length; i++)
					{
						if (technologies[i] != null && technologies[i].State == 1)
						{
							if (technologies[i].UpgradeReady < time)
							{
								technologies[i].BeginUpdate();
								technologies[i].State = 0;
								technologies[i].Level = technologies[i].Level + 1;
								technologies[i].EndUpdate();

								MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674889)), technologies[i].Info.Name, technologies[i].Level));

								Parent.RaiseResearchChanged(technologies[i], 1, 0);
							}
							else
							{
								technologies[i].UpdateResearchTime(time);
								hasTechnologyUpgrading = true;
								_NotifyPropertyChanged(StringTable.Get2(1990716165));
							}
						}
					}
				}

				IsWorking = hasTechnologyUpgrading;
			}

			// Each pass takes the front batch and counts finished units as floor(elapsed /
			// per-unit time), capped by the batch. LastHarvest moves forward by exactly those
			// units' time, so partial progress carries over. For example, 20 s per unit with 70 s
			// elapsed and a batch of 2 finishes 2, advances 40 s and moves to the next batch with
			// 30 s elapsed.
			if (troops.Count > 0)
			{
				List<Troop> reaped = new List<Troop>();
				while (troops.Count > 0)
				{
					GridCell info = Parent.GetCell(troops[0].Type, 0);
					TimeSpan ts = time - LastHarvest;
					double seconds = ts.TotalSeconds;
					long amount = Math.Min(troops[0].Amount, (long)Math.Floor(seconds / (info.Troop.Time * TroopTimeCostRatio)));
					if (amount > 0)
					{
						reaped.Add(new Troop() { Type = troops[0].Type, Amount = amount });
						troops[0].Amount -= amount;
						LastHarvest = LastHarvest.AddSeconds(info.Troop.Time * TroopTimeCostRatio * amount);
						if (troops[0].Amount == 0)
						{
							troops.RemoveAt(0);
						}
					}
					else
					{
						break;
					}
				}

				_UpdateTroopInfomation(time);

				if (reaped.Count > 0)
				{
					// All units finished in this call go to Parent together, after the queue
					// timings are refreshed.
					Parent.AssignTroops(reaped.ToArray(), this);
				}
			}

			// Weapon facing. Kinds 11 and 13 turn 45° at most once per 1.5 s, with a one-in-four
			// chance. Random.Range(-2, 2) gives -2 to 1, so three values turn left. The angle
			// wraps into ±180: 170 + 45 = 215 becomes -145. Kind 15 faces the city hall.
			if (State == 1)
			{
				switch (BuildingKind)
				{
					case 11:
					case 13:
						if ((DateTime.Now - _lastUpdate).TotalSeconds > 1.5 && UnityEngine.Random.Range(0, 4) == 0)
						{
							direction = WeaponDirection + 45 * (UnityEngine.Random.Range(-2, 2) <= 0 ? -1 : 1);
							if (direction > 180)
							{
								direction -= 360;
							}
							if (direction < -180)
							{
								direction += 360;
							}
							_lastUpdate = DateTime.Now;
							this._SetProperty(StringTable.Get2(1990674902), ref _weaponDirection, direction);
						}
						break;
					case 15:
						if (Parent != null && Parent.CityHall != null)
						{
							direction = MathUtils.SignedAngle(new Vector2(Parent.CityHall.X, Parent.CityHall.Y) - new Vector2(X, Y));
							this._SetProperty(StringTable.Get2(1990674902), ref _weaponDirection, direction);
						}
						break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Refused while Parent is under attack. If storage has room for everything, all of it is added
	/// and LastHarvest resets to time. If room is partial, only what fits is added, and LastHarvest
	/// moves forward by the hours that amount took. For example, at 600 per hour with 500 built up
	/// and room for 300, it adds 300 and moves 0.5 h, leaving 200.
	/// </summary>
	public void Harvest(DateTime time)
	{
	if(Parent.IsUnderAttack == false){
		_DoNotifyHarverst.Invoke(this, null);
		_UpdateAccumulatedResource(time);
		long amount = (long)(AccumulatedResource);
		switch (BuildingKind)
		{
			case 1:
			case 58:
				if (Parent.CrystalStorageAvailable >= amount)
				{
					Parent.Crystal += amount;
					LastHarvest = time;
				}
				else if (Parent.CrystalStorageAvailable > 0)
				{
					amount = Parent.CrystalStorageAvailable;
					LastHarvest = LastHarvest.AddHours((double)amount / Info.Amount);
					Parent.Crystal += amount;
				}
				break;
			case 2:
			case 59:
				if (Parent.MithrilStorageAvailable >= amount)
				{
					Parent.Mithril += amount;
					LastHarvest = time;
				}
				else if (Parent.MithrilStorageAvailable > 0)
				{
					amount = Parent.MithrilStorageAvailable;
					LastHarvest = LastHarvest.AddHours((double)amount / Info.Amount);
					Parent.Mithril += amount;
				}
				break;
			case 0:
			case 61:
				if (Parent.GoldStorageAvailable >= amount)
				{
					Parent.Gold += amount;
					LastHarvest = time;
				}
				else if (Parent.GoldStorageAvailable > 0)
				{
					amount = Parent.GoldStorageAvailable;
					LastHarvest = LastHarvest.AddHours((double)amount / Info.Amount);
					Parent.Gold += amount;
				}
				break;
		}

		// Normal mode reports the harvest as command 203. Island mode sends the amount with the
		// city's map position through a ResourceTransmitter.
		switch(Parent.mode)
		{
			case PlayerCity.CityMode.Normal:
				UserBatchCommand.Execute(203, new BatchCommandRequest(){ CityId = Parent.CityId, BuildingId = BuildingId }, time);
				break;
			case PlayerCity.CityMode.Island:
				ResourceTransmitter transmitter = new ResourceTransmitter();
				ChannelRequestType request = new ChannelRequestType();
				request.ContinentId = Parent.Continent.Id;
				request.X = (int)Parent.MapX;
				request.Y = (int)Parent.MapY;
				request.Amount = (int)amount;
				transmitter.Send(request);
				break;
		}
		_UpdateAccumulatedResource(time);
	}else{
		MessageBox.Show(ServerErrorCode.ERROR_HARVEST_UNDER_ATTACK);
	}
	}
	
	/// <summary>
	/// Queues wounded troops for healing. The total units must fit Info.Capacity, and a new type
	/// needs a free slot out of Info.Amount. The cost per unit uses the island ratios. A type
	/// already queued is merged into its batch. On success the cost is taken and the troops are
	/// removed from the wounded list.
	/// </summary>
	public bool QueueTroops(Troop troop, DateTime time)
	{
		bool result = false;

		if (State == 1)
		{
			long troopCount = TotalTroopsInTraining;
			GridCell _info = Parent.GetCell(troop.Type, 0);
			RecordRange buildingInfo = Info;

			if (troopCount + troop.Amount <= buildingInfo.Capacity)
			{
				ResourceCost totalCost = _info.Troop.ApplyRatios(GameConfig.Current.IslandResourceCostRatio, GameConfig.Current.IslandTimeCostRatio);
				long crystalCost = troop.Amount * totalCost.Crystal;
				long mithrilCost = troop.Amount * totalCost.Mithril;
				long goldCost = troop.Amount * totalCost.Gold;

				if (Parent.CrystalAvailable >= crystalCost &&
					Parent.MithrilAvailable >= mithrilCost &&
					Parent.GoldAvailable >= goldCost)
				{
					foreach (Troop t2 in troops)
					{
						if (t2.Type == troop.Type)
						{
							UserBatchCommand.Execute(220, new BatchCommandRequest()
							{
								CityId = Parent.CityId,
								BuildingId = BuildingId,
								Troop = new Troop() { Type = troop.Type, Amount = troop.Amount },
							}, time);
							t2.Amount += troop.Amount;
							result = true;
							break;
						}
					}

					if (!result)
					{
						if (troops.Count < buildingInfo.Amount)
						{
							UserBatchCommand.Execute(220, new BatchCommandRequest()
							{
								CityId = Parent.CityId,
								BuildingId = BuildingId,
								Troop = new Troop() { Type = troop.Type, Amount = troop.Amount },
							}, time);
							troops.Add(troop);
							result = true;
						}
						else
						{
							MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_HEALING_SLOT);
						}
					}

					if (result)
					{
						Parent.BeginUpdate();
						Parent.Crystal -= crystalCost;
						Parent.Mithril -= mithrilCost;
						Parent.Gold -= goldCost;
						Parent.RemoveWoundedTroop(troop);
						Parent.EndUpdate();

						// troopCount was read before adding. If the queue was empty, timing starts
						// now; otherwise the front batch keeps its progress.
						if (troopCount == 0)
						{
							LastHarvest = time;
						}

						_UpdateTroopInfomation(time);
					}
				}
				else
				{
					// Only the first short resource is reported, checked in the order crystal,
					// mithril, gold.
					if (Parent.CrystalAvailable < crystalCost)
					{
						MessageBox.Show(Localization.Get(StringTable.Get2(1990657186)));
					}
					else if (Parent.MithrilAvailable < mithrilCost)
					{
						MessageBox.Show(Localization.Get(StringTable.Get2(1990657089)));
					}
					else if (Parent.GoldAvailable < goldCost)
					{
						MessageBox.Show(Localization.Get(StringTable.Get2(1990657158)));
					}
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_HEALING_SPACE);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
		return result;
	}

	/// <summary>
	/// Only the first batch of the given type is reduced. If that empties the front batch, timing
	/// restarts for the next one. The refund is amount × cost × HealingCancelGetBack, truncated:
	/// for example, 3 units at 100 crystal with factor 0.5 give 150. If no batch matches, nothing
	/// is sent.
	/// </summary>
	public void CancelQueuedTroops(Troop troop, DateTime time)
	{
		for (int i = 0; i < troops.Count; i++)
		{
			if (troops[i].Type == troop.Type)
			{
				long amount = Math.Min(troops[i].Amount, troop.Amount);
				troops[i].Amount -= amount;
				if (troops[i].Amount == 0)
				{
					troops.RemoveAt(i);

					if (i == 0)
					{
						LastHarvest = time;
					}
				}
				UserBatchCommand.Execute(221, new BatchCommandRequest()
				{
					CityId = Parent.CityId,
					BuildingId = BuildingId,
					Troop = new Troop() { Type = troop.Type, Amount = amount },
				}, time);

				GridCell info = Parent.GetCell(troop.Type, 0);
				ResourceCost totalCost = info.Troop.ApplyRatios(GameConfig.Current.IslandResourceCostRatio, GameConfig.Current.IslandTimeCostRatio);

				Parent.BeginUpdate();
				Parent.AddWoundedTroop(troop);
				Parent.Crystal += (long)(amount * totalCost.Crystal * GameConfig.Current.HealingCancelGetBack);
				Parent.Mithril += (long)(amount * totalCost.Mithril * GameConfig.Current.HealingCancelGetBack);
				Parent.Gold += (long)(amount * totalCost.Gold * GameConfig.Current.HealingCancelGetBack);
				Parent.EndUpdate();

				_UpdateTroopInfomation(time);
				break;
			}
		}
	}
	
	/// <summary>
	/// Trains new troops. The city needs free troop capacity, and the troop type must belong to
	/// this building kind at a high enough level. Costs use the troop's base prices without ratios.
	/// Capacity, slot and merge rules match QueueTroops.
	/// </summary>
	public bool TrainTroops(Troop troop, DateTime time)
	{
		bool result = false;
		if (State == 1)
		{
			if (Parent.AvailableTroopCapacity > 0)
			{
				GridCell info = Parent.GetCell(troop.Type, 0);
				if (BuildingKind == info.Troop.BuildingType && Level >= info.Troop.BuildingLevel)
				{
					long crystalCost, mithrilCost, goldCost, troopCount;
					RecordRange buildingInfo = Info;
					troopCount = TotalTroopsInTraining;
					if (troopCount + troop.Amount <= buildingInfo.Capacity)
					{
						crystalCost = info.Troop.Crystal * troop.Amount;
						mithrilCost = info.Troop.Mithril * troop.Amount;
						goldCost = info.Troop.Gold * troop.Amount;
						if (Parent.CrystalAvailable >= crystalCost &&
							Parent.MithrilAvailable >= mithrilCost &&
							Parent.GoldAvailable >= goldCost)
						{
							foreach (Troop t2 in troops)
							{
								if (t2.Type == troop.Type)
								{
									UserBatchCommand.Execute(208, new BatchCommandRequest()
									{
										CityId = Parent.CityId,
										BuildingId = BuildingId,
										Troop = new Troop() { Type = troop.Type, Amount = troop.Amount },
									}, time);

									t2.Amount += troop.Amount;
									result = true;
									break;
								}
							}

							if (!result)
							{
								if (troops.Count < buildingInfo.Amount)
								{
									UserBatchCommand.Execute(208, new BatchCommandRequest()
									{
										CityId = Parent.CityId,
										BuildingId = BuildingId,
										Troop = new Troop() { Type = troop.Type, Amount = troop.Amount },
									}, time);

									troops.Add(troop);
									result = true;
								}
								else
								{
									MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SLOT);
								}
							}

							if (result)
							{
								Parent.BeginUpdate();
								Parent.Crystal -= crystalCost;
								Parent.Mithril -= mithrilCost;
								Parent.Gold -= goldCost;
								Parent.EndUpdate();

								if (troopCount == 0)
								{
									LastHarvest = time;
								}

								_UpdateTroopInfomation(time);
							}
						}
						else
						{
							if (Parent.CrystalAvailable < crystalCost)
							{
								MessageBox.Show(Localization.Get(StringTable.Get2(1990657186)));
							}
							else if (Parent.MithrilAvailable < mithrilCost)
							{
								MessageBox.Show(Localization.Get(StringTable.Get2(1990657089)));
							}
							else if (Parent.GoldAvailable < goldCost)
							{
								MessageBox.Show(Localization.Get(StringTable.Get2(1990657158)));
							}
						}
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SPACE);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NO_TROOP_CAPACITY);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}

		return result;
	}
	
	/// <summary>
	/// Same cancel flow as CancelQueuedTroops, but the refund uses the troop's base prices.
	/// </summary>
	public void CancelTroopTraining(Troop troop, DateTime time)
	{
		for (int i = 0; i < troops.Count; i++)
		{
			if (troops[i].Type == troop.Type)
			{
				long amount = Math.Min(troops[i].Amount, troop.Amount);
				troops[i].Amount -= amount;
				if (troops[i].Amount == 0)
				{
					troops.RemoveAt(i);

					if (i == 0)
					{
						LastHarvest = time;
					}
				}

				UserBatchCommand.Execute(209, new BatchCommandRequest()
				{
					CityId = Parent.CityId,
					BuildingId = BuildingId,
					Troop = new Troop() { Type = troop.Type, Amount = amount },
				}, time);

				GridCell info = Parent.GetCell(troop.Type, 0);
				Parent.BeginUpdate();
				Parent.Crystal += (long)(info.Troop.Crystal * amount * GameConfig.Current.HealingCancelGetBack);
				Parent.Mithril += (long)(info.Troop.Mithril * amount * GameConfig.Current.HealingCancelGetBack);
				Parent.Gold += (long)(info.Troop.Gold * amount * GameConfig.Current.HealingCancelGetBack);
				Parent.EndUpdate();

				_UpdateTroopInfomation(time);
				break;
			}
		}
	}
	
	/// <summary>
	/// Pays gems for all remaining training time. The queued troops go to Parent through the
	/// TroopsArray copy before the queue is cleared. There is no State check.
	/// </summary>
	public void ClearTroopQueue(Player profile, DateTime time)
	{
		long gemCost = GetTrainingGemCost(time);
		if (gemCost <= profile.Gem)
		{
			UserBatchCommand.Execute(210, new BatchCommandRequest()
			{
				CityId = Parent.CityId,
				BuildingId = BuildingId,
			}, time);
			SceneServices.GetInstance().CheckGuide();

			profile.Gem -= gemCost;
			Parent.AssignTroops(TroopsArray, this);

			troops.Clear();
			_UpdateTroopInfomation(time);
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
		}
	}
	
	/// <summary>
	/// Moving LastHarvest back makes that much more time count as elapsed, so ProcessTimers
	/// finishes units right away. For example, 60 s per unit, 10 s elapsed and a 300 s item give
	/// 310 s, which finishes 5 units.
	/// </summary>
	public void SpeedUpTroopTraining(Player profile, int ptechId, DateTime time)
	{
		if (State == 1)
		{
			if (TotalTroopsInTraining > 0)
			{
				GameItem info = ItemDatabase.Current.GetItem(ptechId);
				if (info != null)
				{
					ItemAttribute force = info.GetAttribute(17);
					if (force != null)
					{
						UserBatchCommand.Execute(217, new BatchCommandRequest()
						{
							CityId = Parent.CityId,
							BuildingId = BuildingId,
							ItemId = ptechId,
						}, time);
						SceneServices.GetInstance().CheckGuide();

						profile.UseItem(ptechId, 1);
						LastHarvest = LastHarvest.AddSeconds(force.Amount * -1);
						ProcessTimers(time);
						Parent.RaiseBuildingChanged(this);
						MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990674940)), TimeFormatter.FormatSecondsStyled((float)force.Amount, TimeFormatter.TimeFormatStyle.Minute)));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_UNKNOWN);
				}
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_BUILDING_NOT_READY);
		}
	}
	
	/// <summary>
	/// Adds up resources and time for a troop list using this building's ratios. An empty list
	/// gives a zero cost.
	/// </summary>
	public ResourceCost GetTroopsCost(IList<Troop> troopList)
	{
		ResourceCost troopRequirement = new ResourceCost();
		for (int i = 0; i < troopList.Count; i++)
		{
			GridCell info = Parent.GetCell(troopList[i].Type, 0);
			ResourceCost troopRequirement2 = info.Troop.ApplyRatios(TroopResourceCostRatio, TroopTimeCostRatio);
			troopRequirement.Crystal += troopList[i].Amount * troopRequirement2.Crystal;
			troopRequirement.Mithril += troopList[i].Amount * troopRequirement2.Mithril;
			troopRequirement.Gold += troopList[i].Amount * troopRequirement2.Gold;
			troopRequirement.Time += troopList[i].Amount * troopRequirement2.Time;
		}
		return troopRequirement;
	}

	/// <summary>
	/// Clears the selection if it points at this building, removes the building from its city, then
	/// refreshes the player.
	/// </summary>
	void _PerformDestroyedAction()
	{
		if (Parent.SelectedBuilding != null && Parent.SelectedBuilding.BuildingId == BuildingId)
		{
			Parent.SelectedBuilding = null;
		}

		MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990698939)), Info.Name));

		Parent.Buildings.Remove(this);
		Player.Current.Refresh();
	}

	/// <summary>
	/// Picks a random side of BoundingBox and a random point along it. If that point is blocked, it
	/// steps i across SpriteWidth, trying four edge points at each step. If every try is blocked,
	/// it falls back to the building centre.
	/// </summary>
	public Point FindSpawnPoint()
	{
		Point result;
		Rectangle box;
		int i;

		Point p = new Point();
		p.X = X;
		p.Y = Y;
		result = p;
		box = BoundingBox;
		switch (UnityEngine.Random.Range(0, 4))
		{
			case 0:
				result.X = box.Left;
				result.Y = (int)(box.Top + UnityEngine.Random.Range(0f, (float)box.Height));
				break;
			case 1:
				result.X = box.Right;
				result.Y = (int)(box.Top + UnityEngine.Random.Range(0f, (float)box.Height));
				break;
			case 2:
				result.X = (int)(box.Left + UnityEngine.Random.Range(0f, (float)box.Width));
				result.Y = box.Top;
				break;
			case 3:
				result.X = (int)(box.Left + UnityEngine.Random.Range(0f, (float)box.Width));
				result.Y = box.Bottom;
				break;
		}
		if (!Parent.CanPlaceAt(result))
		{
			for (i = 0; i < Info.Building.SpriteWidth; i++)
			{
				result = new Point(box.Left, box.Bottom + i);
				if (Parent.CanPlaceAt(result))
				{
					break;
				}
				result = new Point(box.Right, box.Bottom + i);
				if (Parent.CanPlaceAt(result))
				{
					break;
				}
				result = new Point(box.Left + i, box.Bottom);
				if (Parent.CanPlaceAt(result))
				{
					break;
				}
				result = new Point(box.Left + i, box.Top);
				if (Parent.CanPlaceAt(result))
				{
					break;
				}
			}
		}
		if (!Parent.CanPlaceAt(result))
		{
			p = new Point();
			p.X = X;
			p.Y = Y;
			result = p;
		}
		return result;
	}

	/// <summary>
	/// A null report is ignored. Health drops by report.TargetId, never below 0. Kinds 1 and 2
	/// rewind LastHarvest so the built-up amount equals the old amount minus the loot. For example,
	/// at 600 per hour with 300 built up and 100 looted, 200 remains and LastHarvest becomes 1200 s
	/// before now.
	/// </summary>
	public void ApplyAttack(LootRecord report)
	{
		if (report != null)
		{
			Health = Math.Max(0f, Health - report.TargetId);
			if (report.Loot != null)
			{
				switch (BuildingKind)
				{
					case 0:
						if (Loot != null)
						{
							Loot.Crystal = Math.Max(0, Loot.Crystal - report.Loot.Crystal);
							Loot.Mithril = Math.Max(0, Loot.Mithril - report.Loot.Mithril);

							// Gold looted beyond Loot.Gold is taken from built-up production
							// instead, by rewinding LastHarvest to what is left.
							Loot.Gold -= report.Loot.Gold;
							if (Loot.Gold < 0)
							{
								LastHarvest = ServerClock.Now().AddSeconds(Math.Max(0f, AccumulatedResource + Loot.Gold) * -3600d / Info.Amount);
								Loot.Gold = 0;
							}
						}
						break;
					case 3:
						Inventory = Math.Max(0, Inventory - report.Loot.Crystal);
						break;
					case 4:
						Inventory = Math.Max(0, Inventory - report.Loot.Mithril);
						break;
					case 18:
						Inventory = Math.Max(0, Inventory - report.Loot.Gold);
						break;
					case 1:
						LastHarvest = ServerClock.Now().AddSeconds(Math.Max(0f, AccumulatedResource - report.Loot.Crystal) * -3600d / Info.Amount);
						break;
					case 2:
						LastHarvest = ServerClock.Now().AddSeconds(Math.Max(0f, AccumulatedResource - report.Loot.Mithril) * -3600d / Info.Amount);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Allowed only while upgrading and while help is available. HelpRequest = Level + 1 marks help
	/// as asked for the coming level.
	/// </summary>
	public void RequestGuildHelpForBuilding(DateTime time)
	{
		if(IsGuildHelpAvailable && IsUpgrading)
		{
			UserBatchCommand.Execute(226, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId }, time);
			SceneServices.GetInstance().CheckGuide();

			HelpRequest = Level + 1;

			MessageBox.Show(Localization.Get(StringTable.Get2(1990674842)));
		}
	}

	/// <summary>
	/// Same rule as for buildings, applied to a technology that is being researched.
	/// </summary>
	public void RequestGuildHelpForTechnology(Technology tech, DateTime time)
	{
		if(tech.IsGuildHelpAvailable && tech.IsResearching)
		{
			UserBatchCommand.Execute(227, new BatchCommandRequest() { CityId = Parent.CityId, BuildingId = BuildingId, TechnologyIndex = tech.Id }, time);
			SceneServices.GetInstance().CheckGuide();

			tech.HelpRequest = tech.Level + 1;

			MessageBox.Show(Localization.Get(StringTable.Get2(1990674855)));
		}
	}

	/// <summary>
	/// Parent is cleared first so the kind 9 collection handler is removed before the event and the
	/// base are disposed.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Parent = null;
		_DoNotifyHarverst.Dispose();
		base._DisposeInternal();
	}

	private sealed partial class HealingContext
	{
		/// <summary>
		/// Holds the healing cost and the original request so the gem confirmation listener can
		/// finish the healing later.
		/// </summary>
		internal ResourceCost HealingCost;
		internal HealingRequest healingRequest;
		internal Building building;

		public HealingContext()
		{
		}
	}

	private sealed class HealingRequest
	{
		/// <summary>
		/// Holds StartHealing's arguments for use after the dialog closes.
		/// </summary>
		internal Player player;
		internal DateTime requestTime;
		internal bool showPrompt;
		internal Building building;

		public HealingRequest()
		{
		}
	}

	private sealed partial class TechnologyContext
	{
		/// <summary>
		/// Holds the research level record and request for the gem confirmation listener.
		/// </summary>
		internal RequirementSpec technologyLevel;
		internal TechnologyRequest technologyRequest;
		internal Building building;

		public TechnologyContext()
		{
		}
	}

	private sealed partial class LevelUpContext
	{
		/// <summary>
		/// Holds the next level's record and request for the gem confirmation listener.
		/// </summary>
		internal RecordRange levelInfo;
		internal LevelRequest levelRequest;
		internal Building building;

		public LevelUpContext()
		{
		}
	}

	private sealed class TechnologyRequest
	{
		/// <summary>
		/// Holds StartTechnologyUpgrade's arguments, including the technology index.
		/// </summary>
		internal Player player;
		internal int technologyIndex;
		internal DateTime requestTime;
		internal Building building;

		public TechnologyRequest()
		{
		}
	}

	private sealed class LevelRequest
	{
		/// <summary>
		/// Holds StartLevelUpgrade's arguments. showPrompt carries its query flag.
		/// </summary>
		internal Player player;
		internal DateTime requestTime;
		internal bool showPrompt;
		internal Building building;

		public LevelRequest()
		{
		}
	}
}

/*
 * Keeps the list of animated army figures for one player city. It creates figures from building
 * states and troop events, and retires them frame by frame. The constructor subscribes to the
 * city's troops-added, resource-changed and building-removed callbacks, then builds figures for
 * the current buildings; _DisposeInternal removes those handlers and disposes every list. Each
 * addition goes through _Add and raises the collection-changed event. OnUpdate, run each frame,
 * retires figures that can no longer move, reports them, then disposes them, and it randomly
 * spawns raiders. Disabling reports and disposes every figure; enabling again rebuilds them from
 * the buildings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;
using SH.Model;
using Mineria.Utils;
using Mineria.Audio;

public sealed class CombatArmyManager : DisposableObject, IUpdatable 
{
	#region Members

	/// <summary>
	/// Holds the live figures, exposed as Citizen. _Added and _Removed are scratch lists reused as
	/// event arguments.
	/// </summary>
	private List<ArmyEntity2> _Visuals = new List<ArmyEntity2>();
	private PlayerCity _LayerObjects;
	private List<ArmyEntity2> _Added = new List<ArmyEntity2>();
	private List<ArmyEntity2> _Removed = new List<ArmyEntity2>();
	/// <summary>
	/// Counts live RaiderUnit figures. It goes up in _CreateMonsterAttackedArmy and down when
	/// OnUpdate retires a raider. Disabling resets it to 0 when it clears the figures, and OnUpdate
	/// spawns raiders only while it is below 5.
	/// </summary>
	private int _Queued;
	private bool _Enabled;
	private DisposableEvent _CollectionChanged = new DisposableEvent();

	#endregion

	#region Static data

	/// <summary>
	/// Both tables hold nine offsets in a 3 by 3 block. _AddCreepsRoutine picks one table at random
	/// and wraps the troop index with modulo, so the troop at index 9 reuses offset 0.
	/// </summary>
	private static Point[] _FormationOffsetsDefeat = new Point[]
	{
		new Point { X = 14, Y = -56 },
		new Point { X = 10, Y = -56 },
		new Point { X = 12, Y = -56 },
		new Point { X = 14, Y = -58 },
		new Point { X = 10, Y = -58 },
		new Point { X = 12, Y = -58 },
		new Point { X = 14, Y = -60 },
		new Point { X = 10, Y = -60 },
		new Point { X = 12, Y = -60 },
	};
	
	private static Point[] _FormationOffsetsAttack = new Point[]
	{
		new Point { X = -4, Y = 48 },
		new Point { X = -8, Y = 48 },
		new Point { X = -6, Y = 48 },
		new Point { X = -4, Y = 50 },
		new Point { X = -8, Y = 50 },
		new Point { X = -6, Y = 50 },
		new Point { X = -4, Y = 52 },
		new Point { X = -8, Y = 52 },
		new Point { X = -6, Y = 52 },
	};
	
	#endregion

	#region Instance data

	public List<ArmyEntity2> Citizen
	{
		get
		{
			return _Visuals;
		}
	}
	
	public bool IsEnabled
	{
		get
		{
			return _Enabled;
		}
		set
		{
			if ( _Enabled != value )
			{
				_Enabled = value;
				if ( !_Enabled )
				{
					// Listeners hear about the removal before the entities are disposed and the
					// list is cleared.
					if ( _Visuals.Count > 0 )
					{
						_CollectionChanged.Invoke( this, new CollectionChangedEventArgs { Action = NotifyCollectionChangedAction.Remove, OldItems = _Visuals } );
						_DisposeAll( _Visuals );
						_Queued = 0;
					}
				}
				else
				{
					_RefreshBuildings();
				}
			}
		}
	}
	
	#endregion
	
	#region Constructor and initialization
	
	public CombatArmyManager( PlayerCity layer_objects )
	{
		_LayerObjects = layer_objects;
		
		_LayerObjects.AddTroopsAddedHandler( new PlayerCity.TroopsAddedHandler( _AddWaitingQueue ) );
		_LayerObjects.AddResourceChangedHandler( new PlayerCity.ResourceChangedHandler( _UpdateReturningState ) );
		_LayerObjects.AddBuildingRemovedHandler( new Callback<Building>( _UpdateArrivingState ) );
		
		_Enabled = true;
		_Queued = 0;
		
		_RefreshBuildings( );
	}
	
	#endregion

	#region Change listeners

	public void AddChangeListener( System.EventHandler<CollectionChangedEventArgs> handler )
	{
		_CollectionChanged.Register( handler );
	}

	public void RemoveChangeListener( System.EventHandler<CollectionChangedEventArgs> handler )
	{
		_CollectionChanged.Unregister( handler );
	}

	#endregion

	#region IUpdatable Members
	
	public void OnUpdate()
	{
		if ( this.IsEnabled )
		{
			// Empties anything left in _Removed before this frame's pass, so the event below lists
			// only figures retired in this frame.
			_DisposeAll( _Removed );
			for ( var i = 0; i < _Visuals.Count; ++i )
			{
				if ( !_Visuals[ i ].CanMove() )
				{
					if ( _Visuals[ i ] is RaiderUnit )
					{
						_Queued--;
					}
					_Removed.Add( _Visuals[ i ] );
					_Visuals.RemoveAt( i );
					// Stepping i back after RemoveAt stops the loop from skipping the element that
					// slides into the freed slot.
					--i;
				}
			}
			if ( _Removed.Count > 0 )
			{
				_CollectionChanged.Invoke( this, new CollectionChangedEventArgs { Action = NotifyCollectionChangedAction.Remove, OldItems = _Removed } );
				_DisposeAll( _Removed );
			}
			
			// Random.Range with ints excludes the upper bound, so each frame has a one-in-ten
			// chance of adding a raider while fewer than five are live.
			if ( UnityEngine.Random.Range( 0, 10 ) == 0 )
			{
				if ( _Queued < 5 )
				{
					_CreateMonsterAttackedArmy();
				}
			}
		}
	}
	
	#endregion
	
	#region Instance methods
	
	public void SpawnUnit( int type, Point offset, int direction )
	{
		Building cell = _AttackDefenseArmyCell();
		AddArmy( type, offset, cell, direction );
	}
	
	private void AddArmy( int type, Point offset, Building cell, int direction )
	{
		AddArmy( type, offset, cell, direction, true );
	}
	
	/// <summary>
	/// The formation sound plays only when the view info names one and include_audio is set. The
	/// figure is added either way.
	/// </summary>
	private void AddArmy( int type, Point offset, Building cell, int direction, bool include_audio )
	{
		ArmyUnit2 visual = new ArmyUnit2( _LayerObjects, type, offset, cell, direction );
		if ( !string.IsNullOrEmpty( visual.ArmyViewInfo.AudioFormation ) )
		{
			if ( include_audio )
			{
			    AudioManager.PlaySound( visual.ArmyViewInfo.AudioFormation );
			}
		}
		_Add( visual );
	}
	
	public void SpawnArmy( Army army )
	{
		UpdateManager.BeginCoroutine( _AddCreepsRoutine( army ) );
	}

	private void _RefreshBuildings()
	{
		// The first pass marks every kind 56 and 57 building as not working, so the create methods
		// can pick them as free source cells. In the second pass, a building in state 0 or 2 gets
		// a returning figure. A working building of kind 7 or 17 gets an arriving figure, and one
		// of kind 10 gets a returning figure. No sound plays during a rebuild.
		if ( _LayerObjects.Buildings != null )
		{
			for ( int i = 0; i < _LayerObjects.Buildings.Count; ++i )
			{
				long kind = _LayerObjects.Buildings[ i ].BuildingKind;
				if ( kind == 56 || kind == 57 )
				{
					_LayerObjects.Buildings[ i ].IsWorking = false;
				}
			}

			for ( int i = 0; i < _LayerObjects.Buildings.Count; ++i )
			{
				Building building = _LayerObjects.Buildings[ i ];
				long state = building.State;
				if ( state == 0 || state == 2 )
				{
					_CreateReturningArrivalArmy( building, false );
					continue;
				}

				if ( building.IsWorking )
				{
					switch ( building.BuildingKind )
					{
					    case 7:
					    case 17:
					        _CreateArrivingArrivalArmy( building, false );
					        break;

					    case 10:
					        _CreateReturningArrivalArmy( building, false );
					        break;
					}
				}
			}
		}
	}
	#endregion
	
	#region Visual instance methods
	
	private void _CreateArrivingArrivalArmy( Building cell, bool include_audio )
	{
		// Reuses the first available MoveUnit by restarting it on this cell. A new one is built
		// only when none is free.
		MoveUnit visual = _VisualArrivingArrivalArmyTask( cell );
		if ( visual != null )
		{
			visual.Restart( cell );
		}
		else
		{
			// The source cell falls back in this order: the last kind-57 building that is not
			// working, then the first kind-57 building, then the first kind-0 building. It can
			// still end up null.
			Building arriving_cell = null;
			for ( int i = 0; i < _LayerObjects.Buildings.Count; ++i )
			{
				if ( _LayerObjects.Buildings[ i ].BuildingKind == 57 && !_LayerObjects.Buildings[ i ].IsWorking )
				{
					arriving_cell = _LayerObjects.Buildings[ i ];
				}
			}
			if ( arriving_cell == null )
			{
				arriving_cell = _Cell( 57 );
				if ( arriving_cell == null )
				{
					arriving_cell = _Cell( 0 );
				}
			}
			
			_Add(
				new MoveUnit
				(
					_LayerObjects,
					arriving_cell,
					cell,
					include_audio
				)
			);
		}
	}
	
	private MoveUnit _VisualArrivingArrivalArmyTask( Building cell )
	{
		MoveUnit first_returning_task = null;
		
		for ( int i = 0; i < _Visuals.Count; ++i )
		{
			if ( _Visuals[ i ] is MoveUnit )
			{
				MoveUnit task = _Visuals[ i ] as MoveUnit;
				if ( task.IsAvailable )
				{
					first_returning_task = task;
					break;
				}
			}
		}
		
		return first_returning_task;
	}
	
	private void _CreateReturningArrivalArmy( Building cell, bool include_audio )
	{
		BusyCityBuildingControl visual = _VisualReturningArrivalArmyInstance( cell );
		if ( visual != null )
		{
			visual.Restart( cell );
		}
		else
		{
			// Uses the same fallback as the arriving case, but with kind 56.
			Building returning_cell = null;
			for ( int i = 0; i < _LayerObjects.Buildings.Count; ++i )
			{
				if ( _LayerObjects.Buildings[ i ].BuildingKind == 56 && !_LayerObjects.Buildings[ i ].IsWorking )
				{
					returning_cell = _LayerObjects.Buildings[ i ];
				}
			}
			if ( returning_cell == null )
			{
				returning_cell = _Cell( 56 );
				if ( returning_cell == null )
				{
					returning_cell = _Cell( 0 );
				}
			}
			
			_Add(
				new BusyCityBuildingControl
				(
					_LayerObjects,
					returning_cell,
					cell,
					include_audio
				)
			);
		}
	}
	
	private BusyCityBuildingControl _VisualReturningArrivalArmyInstance( Building cell )
	{
		BusyCityBuildingControl first_returning_task = null;
		
		for ( int i = 0; i < _Visuals.Count; ++i )
		{
			if ( _Visuals[ i ] is BusyCityBuildingControl )
			{
				BusyCityBuildingControl task = _Visuals[ i ] as BusyCityBuildingControl;
				if ( task.IsAvailable )
				{
					first_returning_task = task;
					break;
				}
			}
		}
		
		return first_returning_task;
	}

	private void _CreateMonsterAttackedArmy ()
	{
		// Nothing spawns for a city without troops. Otherwise the type of a randomly chosen troop
		// sets the raider's type, and the raider uses the kind-9 cell.
		if ( _LayerObjects.troops.Count > 0 )
		{
			_Queued++;
			int cell_type = _LayerObjects.troops[ UnityEngine.Random.Range( 0, _LayerObjects.troops.Count ) ].Type;

			_Add(
				new RaiderUnit
				(
					_LayerObjects,
					cell_type,
					_AttackDefenseArmyCell( )
				)
			);
		}
	}
	
	/// <summary>
	/// _Added is reused: the event carries a one-item list that the next _Add clears. A listener
	/// that keeps the list must copy it.
	/// </summary>
	private void _Add( ArmyEntity2 obj_to_add )
	{
		_Visuals.Add( obj_to_add );
		_Added.Clear( );
		_Added.Add( obj_to_add );
		_CollectionChanged.Invoke( this, new CollectionChangedEventArgs { NewItems = _Added } );
	}
	
	private Building _AttackDefenseArmyCell( )
	{
		return _Cell( 9 );
	}

    /// <summary>
    /// Returns the first building of the given kind in list order, or null when there is none.
    /// </summary>
    private Building _Cell( int type )
    {
        Building cell = null;
        for ( int i = 0; i < _LayerObjects.Buildings.Count; ++i )
        {
            if ( _LayerObjects.Buildings[ i ].BuildingKind == type )
            {
                cell = _LayerObjects.Buildings[ i ];
                break;
            }
        }
        return cell;
    }
	
	/// <summary>
	/// Troop arrivals are ignored while the manager is disabled. Otherwise the units appear one by
	/// one in a coroutine.
	/// </summary>
	private void _AddWaitingQueue( Troop[] unit_counts, Building cell )
	{
		if ( this.IsEnabled )
		{
		    UpdateManager.BeginCoroutine( _WaitingQueueRoutine( unit_counts, cell ) );
		}
	}
	
	private IEnumerator _WaitingQueueRoutine( Troop[] unit_counts, Building cell )
	{
		// No units are shown when there is no kind-9 building. Units of every troop type count
		// toward one shared limit. With ArmyQueueLimit 10 and amounts 6 and 8, all six of the
		// first type appear, then four of the second, each 0.2 seconds apart. Sound plays only
		// while the arrival cell is working.
		var attack_defense_cell = _AttackDefenseArmyCell();
		if ( attack_defense_cell != null )
		{
			bool first = true;
			var shown_count = 0;
			for ( var unit_count_index = 0; unit_count_index < unit_counts.Length; ++unit_count_index )
			{
				if ( unit_counts[ unit_count_index ].Amount <= 0L )
				{
					continue;
				}
				
				for ( var icon_display_count_index = 0; icon_display_count_index < unit_counts[ unit_count_index ].Amount; ++icon_display_count_index )
				{
					// Only the first unit is centred on the cell, raised by half the building's
					// width: cell (100, 200) with width 40 gives (100, 180). Later units use
					// FindSpawnPoint.
					var cell_position = first ? new Point { X = cell.X, Y = cell.Y - cell.Info.Building.SpriteWidth / 2 } : cell.FindSpawnPoint( );
					AddArmy( unit_counts[ unit_count_index ].Type, cell_position, attack_defense_cell, 0, cell.IsWorking );
					first = false;
					
					++shown_count;
					var data = GameConfig.Current;
					yield return new WaitForSeconds( 0.2f );
					// Checked after each wait, so the limit is reached exactly and a disable or
					// dispose during the wait stops further units.
					if ( ( !this.IsEnabled ) || this.IsDisposed || ( shown_count >= data.ArmyQueueLimit ) )
					{
						yield break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The army's troops spawn 0.2 seconds apart, with direction 8, at the kind-9 cell. Troops
	/// reached while the manager is disabled or disposed are skipped without a wait.
	/// </summary>
	private IEnumerator _AddCreepsRoutine( Army army )
	{
		if ( ( army.Troops != null )
			&& ( army.Troops.Length > 0 ) )
		{
			Point[] points = _FormationOffsetsAttack;
			if ( UnityEngine.Random.Range( 0, 2 ) == 1 )
			{
				points = _FormationOffsetsDefeat;
			}
			
			for ( var troop_index = 0; troop_index < army.Troops.Length; ++troop_index )
			{
				if ( this.IsEnabled && !this.IsDisposed )
				{
					SpawnUnit( army.Troops[ troop_index ].Type, points[ troop_index % points.Length ], 8 );
					yield return new WaitForSeconds( 0.2f );
				}
			}
		}
	}
	
	private void _UpdateReturningState( Building cell, long old_state, long new_state )
	{
		if ( this.IsEnabled )
		{
			// Only the new state matters: a change into state 0 or 2 adds or restarts a returning
			// figure, with sound.
			switch ( new_state )
			{
			    case 0:
			    case 2:
			        _CreateReturningArrivalArmy( cell, true );
			        break;
			}
		}
	}
	
	private void _UpdateArrivingState( Building cell )
	{
		// Follows the working-building branch of _RefreshBuildings, but with sound.
		if ( this.IsEnabled )
		{
			if ( cell.IsWorking )
			{
				switch ( cell.BuildingKind )
				{
				    case 7:
				    case 17:
				        _CreateArrivingArrivalArmy( cell, true );
				        break;

				    case 10:
				        _CreateReturningArrivalArmy( cell, true );
				        break;
				}
			}
		}
	}
	
	/// <summary>
	/// Disposes each entry, then empties the list. The list object itself stays usable.
	/// </summary>
	private void _DisposeAll( List<ArmyEntity2> list_objects )
	{
		for ( var i = 0; i < list_objects.Count; ++i )
		{
			list_objects[ i ].Dispose();
		}
		list_objects.Clear();
	}
	#endregion
	
	#region Cleanup

	protected override void _DisposeInternal()
	{
	    // Passes delegates over the same three methods that the constructor registered.
	    _LayerObjects.RemoveTroopsAddedHandler( new PlayerCity.TroopsAddedHandler( _AddWaitingQueue ) );
		_LayerObjects.RemoveResourceChangedHandler( new PlayerCity.ResourceChangedHandler( _UpdateReturningState ) );
		_LayerObjects.RemoveBuildingRemovedHandler( new Callback<Building>( _UpdateArrivingState ) );

	    _DisposeAll( _Visuals );
	    _DisposeAll( _Added );
	    _DisposeAll( _Removed );
		
		_CollectionChanged.Dispose();
	}
	
	#endregion
}

/*
 * Builds one clickable entry that sends troops from a map cell to either a player city or a player
 * army. It fills its labels when built and opens troop selection when clicked. Either constructor
 * stores the target and the source cell, then calls _Initialize, which writes the name, troop
 * count and travel time and attaches the click handler. IsTargetReachable decides both what is
 * shown and what a click does: an unreachable entry is grayed out, and clicking it shows a
 * cross-kingdom error. GetTravelSeconds and GetTravelDistance use the same reachability test and
 * the same branching on the target.
 */
using System;
using Mineria.GUI;
using UnityEngine;
using SH.Model;
using Mineria.Data;

public sealed class ArmyTargetButton : UIControl
{
    #region Members

	/// <summary>
	/// Only one of _City and _TargetPlayerArmy is set, depending on the constructor used. Every
	/// method picks its branch by testing _City first.
	/// </summary>
	private PlayerCity _City;
	private Army _TargetPlayerArmy;
	private MapCell _SourceMapCell;	
    /// <summary>
    /// Passed negated as the last argument of Player.Current.Distance, and passed as it is to
    /// TroopSelectionDialog.ShowTroopDialog.
    /// </summary>
    private bool _IsMax;

	#endregion
	
	#region Constructor and Initialization
	
	public ArmyTargetButton( GameObject root_object, PlayerCity city, MapCell source_map_cell, bool is_max )
		: base( StringTable.Get2( 1990710825 ), root_object )
	{
	    _City = city;
		_SourceMapCell = source_map_cell;
        _IsMax = is_max;
		
		_Initialize();
	}
	
	public ArmyTargetButton( GameObject root_object, Army target_player_army, MapCell source_map_cell, bool is_max )
		: base( StringTable.Get2( 1990710837 ), root_object )
	{
		_TargetPlayerArmy = target_player_army;
		_SourceMapCell = source_map_cell;
        _IsMax = is_max;

		_Initialize();
	}	
	
	#endregion
	
	#region Instance Methods
	
	/// <summary>
	/// False when there is no source cell or no target. Otherwise true when the source cell is on
	/// the target's continent, or when that continent is open for war and GameConfig enables
	/// cross-kingdom army operations.
	/// </summary>
	public bool IsTargetReachable()
	{
		bool result = false;
		if ( _SourceMapCell != null )
		{
            if ( _City != null )
            {
                result = _SourceMapCell.Continent.Is( _City.Continent ) || ( _SourceMapCell.Continent.IsCurrentlyOpenForWar && GameConfig.Current.CrossKingdomArmyOperationEnabled );
            }
			else if ( _TargetPlayerArmy != null )
			{
				result = _SourceMapCell.Continent.Is( _TargetPlayerArmy.Continent ) || ( _SourceMapCell.Continent.IsCurrentlyOpenForWar && GameConfig.Current.CrossKingdomArmyOperationEnabled );
			}
		}
		return result;
	}
	
	public float GetTravelSeconds()
	{
        // These two points are read only on the unreachable branch. The source point gets just the
        // default locator, while the destination also gets the registry's default X and Y.
        MapPoint source_point = new MapPoint();
        source_point.locator = ContinentRegistry.Current.Default;
        
        MapPoint destination_point = new MapPoint();
        destination_point.locator = ContinentRegistry.Current.Default;
        destination_point.X = ContinentRegistry.Current.DefaultX;
        destination_point.Y = ContinentRegistry.Current.DefaultY;

		float result = 0;
		if ( IsTargetReachable() )
		{
			if ( _SourceMapCell != null )
			{
                if ( _City != null )
                {
                    TimeSpan time_span = Player.Current.Distance( _SourceMapCell.CenterMapPoint, _City.MapPoint, !_IsMax );
                    result = (float) time_span.TotalSeconds;
                }
                else if ( _TargetPlayerArmy != null )
                {
                    TimeSpan time_span = Player.Current.Distance( _SourceMapCell.CenterMapPoint, _TargetPlayerArmy.CurrentDisplayMapPoint, !_IsMax );
                    result = (float) time_span.TotalSeconds;
                }
			}
		}
		else
		{
			TimeSpan time_span = Player.Current.Distance( source_point, destination_point, !_IsMax );
			result = (float) time_span.TotalSeconds;
		}
	
		return result;
	}
	
	public float GetTravelDistance()
	{	
		float result = 0;
		if ( IsTargetReachable() )
		{	
			if ( _SourceMapCell != null )
			{
                if ( _City != null )
                {
                    result = (float) MathUtils.Distance( (PointF) _SourceMapCell.CenterMapLocation, (PointF) _City.MapLocation );
                }
                else if ( _TargetPlayerArmy != null )
                {
                    result = (float) MathUtils.Distance( (PointF) _SourceMapCell.CenterMapLocation, (PointF) _TargetPlayerArmy.CurrentDisplayLocation );
                    // When the source cell is of type 8 and the army is less than one unit away,
                    // the distance counts as zero: 0.6 becomes 0, while 1.2 stays 1.2.
                    if( _SourceMapCell.Type == 8 && result < 1 )
                    {
                        result = 0;
                    }
                }
            }
		}
		else
		{
			// For an unreachable target, the distance is measured from the origin (0, 0) to the
			// registry's default X and Y instead.
			result = (float) MathUtils.Distance( new PointF( 0.0f, 0.0f ), new PointF( (float) ContinentRegistry.Current.DefaultX, (float) ContinentRegistry.Current.DefaultY ) );
		}
	
		return result;
	}


    private void _Initialize()
    {
        // When there is no city the army branch runs, so one of the two targets must be non-null
        // here. Only an army entry sets an icon prefab.
        if (_City != null)
        {
            UIObject.GetChild<UILabel>(StringTable.Get2(1990699542)).text = _City.DisplayName;
            UIObject.GetChild<UILabel>(StringTable.Get2(1990711761)).text =
                string.Format(StringTable.Get2(1990711789), _City.TotalTroopCount);
        }
        else
        {
            UIObject.GetChild<UILabel>(StringTable.Get2(1990699542)).text = _TargetPlayerArmy.Name;
            UIObject.GetChild<UILabel>(StringTable.Get2(1990711761)).text = string.Format( StringTable.Get2(1990711789),
				   _TargetPlayerArmy.TotalUnitCount );
            UIObject.GetComponent<UIPrefabLoader>().Prefab = _TargetPlayerArmy.ArmyIcon;
        }

        var remaining_time_label = UIObject.GetChild<UILabel>(StringTable.Get2(1990702965));
        if (IsTargetReachable())
        {
            float time = GetTravelSeconds();
            // A travel time of zero or less shows a localized text instead of a formatted
            // duration.
            remaining_time_label.text = time > 0.0f
                                            ? TimeFormatter.FormatDuration(TimeSpan.FromSeconds(time))
                                            : Localization.Get(StringTable.Get2(1990710547));
            
            remaining_time_label.color = Color.white;
        }
        else
        {
            remaining_time_label.text = Localization.Get( StringTable.Get2(1990711803) );
	        remaining_time_label.color = DialogRoot.GetDisabledColor();

            // An unreachable entry shows a localized text in the disabled colour and the whole
            // control is grayed. The click handler is still attached below, so a click reports the
            // error.
            UIObject.Grayscale(true);
        }
        
        UIObject.GetEventListener().onClick = _ShowArmySelection;
    }

	/// <summary>
	/// The checks run in this order: reachability, then whether the source is under attack, then,
	/// for a city only, whether it has any troops. Light-dismiss dialogs are cleared just before
	/// the troop dialog opens.
	/// </summary>
	private void _ShowArmySelection( GameObject sender )
    {
        if (IsTargetReachable())
        {
            if (_City != null)
            {
                if (_City.IsUnderAttack)
                {
                    MessageBox.ShowError(ServerErrorCode.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
                }
                else if (_City.TotalTroopCount <= 0)
                {
                    MessageBox.ShowMessage(Localization.Get(StringTable.Get2(1990711681)));
                }
                else
                {
                    UIDialog.ClearLightDismissDialogs();
                    TroopSelectionDialog.ShowTroopDialog(_SourceMapCell, _City, _IsMax);
                }
            }
            else if ( _TargetPlayerArmy != null )
            {
                if ( MapViewCache.Instance.IsArmyUnderAttack( _TargetPlayerArmy ) )
                {
                    MessageBox.ShowError(ServerErrorCode.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
                }
                else
                {
                    UIDialog.ClearLightDismissDialogs();
                    TroopSelectionDialog.ShowTroopDialog(_SourceMapCell, _TargetPlayerArmy, _IsMax);
                }
            }
        }
        else
        {
			MessageBox.ShowError(ServerErrorCode.ERROR_ARMY_CROSS_KINGDOM);
		}
	}
	
	#endregion
}

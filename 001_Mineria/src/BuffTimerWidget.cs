/*
 * Shows a unit's icon, its name and a countdown slider for the unit's prospecting or protection
 * period, redrawn every frame through UpdateManager. _Update lays the slider out for whichever
 * state is active, choosing its label, its sprite and the full duration held in _speedUpInterval.
 * OnUpdate then only moves the slider and the remaining-time text. It calls _Update when a state
 * is active but the slider is still hidden, and it hides the slider once neither state holds. The
 * frame callback is removed on dispose.
 */
using System;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

public sealed class BuffTimerWidget: LabeledControl, IUpdatable {
	private UISlider _slider;
	private UILabel _remaining;
	/// <summary>
	/// Full length of the current timed state; the slider fills as the remaining time shrinks
	/// against it. It is one second until _Update reads the real span.
	/// </summary>
	private TimeSpan _speedUpInterval;
	private EffectIconView _portrait;
	private UnitData _item;

	public BuffTimerWidget(GameObject go) : base( StringTable.Get2( 1990712217 ), go ) {
		_slider = UIObject.GetChild<UISlider>( StringTable.Get2( 1990702965 ) );
		_remaining = _slider.GetChild<UILabel>( StringTable.Get2( 1990712228 ) );

		_speedUpInterval = TimeSpan.FromSeconds( 1d );
		_portrait = new EffectIconView( this.UIObject.GetChild( StringTable.Get2( 1990712244 ) ) );
		// From here on OnUpdate runs each frame and reads _item.Id, so an item is expected to be
		// set through CurrentItem before the first frame.
		Mineria.Utils.UpdateManager.RegisterCallback( this, Mineria.Utils.UpdateManager.UpdateInterval.FRAME );
	}
	public UnitData CurrentItem() {
		return this._item;
	}
	public void CurrentItem( UnitData value ) {
		_item = value;
		_Update();
	}
	public void OnUpdate() {
		DateTime now = ServerClock.GetNow();
		if( Player.Current.IsAshGroupProspecting( _item.Id, now ) ) {
			// The state may have started since the last layout, so the label, sprite and interval
			// are set up before progress is drawn.
			if( !_slider.gameObject.activeSelf ) {
				_Update();
			}

			TimeSpan remaining = Player.Current.GetAshGroupRemainingTimeRunProspect( _item.Id, now );
			// Progress is the elapsed fraction. With a 600-second run and 150 seconds left, 1 -
			// 150/600 = 0.75. Clamp01 keeps the value within 0..1 when the remaining time exceeds
			// the interval or is negative.
			_slider.value = Mathf.Clamp01( (float)( 1 - remaining.TotalSeconds / _speedUpInterval.TotalSeconds ) );
			_remaining.text = TimeFormatter.FormatDuration( remaining );
		} else if( Player.Current.IsAshGroupInProtection( _item.Id, now ) ) {
			if( !_slider.gameObject.activeSelf ) {
				_Update();
			}

			TimeSpan remaining = Player.Current.GetAshGroupRemainingTimeGuard( _item.Id, now );
			_slider.value = Mathf.Clamp01( (float)( 1 - remaining.TotalSeconds / _speedUpInterval.TotalSeconds ) );
			_remaining.text = TimeFormatter.FormatDuration( remaining );
		} else {
			_slider.gameObject.SetActive( false );
		}
	}
	protected override void _DisposeInternal() {
		Mineria.Utils.UpdateManager.UnregisterCallback( this, Mineria.Utils.UpdateManager.UpdateInterval.FRAME );
		ReferenceUtil.DestroyAndClear( ref _portrait );
		base._DisposeInternal();
	}

	private void _Update() {
		if( _item != null ) {
			SetPrefab( _item.DescriptionKey );
			SetText( _item.Name.LimitLengthTo( 15 ) );
			DateTime now = ServerClock.GetNow();

			if( Player.Current.IsAshGroupProspecting( _item.Id, now ) ) {
				// The slider is activated before OnUpdate is called below, so OnUpdate does not
				// re-enter _Update.
				_slider.gameObject.SetActive( true );
				int buffBonus = BuffCalculator.GetBonus( Player.Current.BuffBonus, _item.Id );
				// The bonus is shown divided by 1000, and only when it is positive; otherwise the
				// label is emptied.
				_slider.GetChild<UILabel>( StringTable.Get2( 1990712296 ) ).text = buffBonus > 0 ? TimeFormatter.FormatLocalized( StringTable.Get2( 1990712143 ), new object[] { buffBonus /
					1000f } ) : string.Empty;
				_slider.GetChild<UISprite>( StringTable.Get2( 1990711379 ) ).spriteName = StringTable.Get2( 1990712172 );
				_speedUpInterval = Player.Current.GetProspectRunTimeSpan( _item.Id );

				OnUpdate();
			} else if( Player.Current.IsAshGroupInProtection( _item.Id, now ) ) {
				_slider.gameObject.SetActive( true );

				_slider.GetChild<UILabel>( StringTable.Get2( 1990712296 ) ).text = Localization.Get( StringTable.Get2( 1990712188 ) );
				_slider.GetChild<UISprite>( StringTable.Get2( 1990711379 ) ).spriteName = StringTable.Get2( 1990711412 );

				_speedUpInterval = Player.Current.GetGuardRunTimeSpan( _item.Id );

				OnUpdate();
			} else {
				_slider.gameObject.SetActive( false );
			}
			// The icon is refreshed for any item, whether or not a timed state is active.
			_portrait.SetIcon( IconCatalog.Current.GetIcon( this._item.Id ) );
		}
	}
}

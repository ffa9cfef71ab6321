/*
 * Popup slider placed above or below a button for choosing a count of one troop type between 0 and
 * troopCap. Moving the slider runs ApplySliderValue, which reports the chosen count minus the
 * current count to registered handlers. A change to the source list runs RefreshFromTroops, which
 * moves the slider to match. The isUpdating flag stops these two paths from triggering each other.
 * Destroying the dialog disposes the event, unsubscribes from the list and clears the slider's
 * callbacks.
 */
using UnityEngine;
using Mineria.GUI;
using GameHost.GUI.Dialog;
using Mineria.Data;
using SH.Model;
using System.ComponentModel;

public sealed class TroopCountDialog : UIDialog
{
	/// <summary>
	/// Handlers are added and removed through the public methods and released in _DestroyDialog.
	/// </summary>
	DisposableEvent countChanged = new DisposableEvent();
	private int troopType;
	private long troopCap;
	private ObservableList<Troop> sourceTroops;
	private UISlider troopSlider;
	private UILabel countLabel;
	private UISprite arrowSprite;
	/// <summary>
	/// Set during either update, so that a slider change caused by setting its value, or a list
	/// change raised by a handler, does not re-enter.
	/// </summary>
	private bool isUpdating;

	public enum SliderAnchor
	{
		SLIDER_TOP,
		SLIDER_BOTTOM
	}

	public void AddCountChangedHandler(CountChangedHandler handler)
	{
		this.countChanged.Register(handler);
	}

	public void RemoveCountChangedHandler(CountChangedHandler handler)
	{
		this.countChanged.Unregister(handler);
	}

	public int GetTroopType() { return this.troopType; }

	protected void _InitializeDialog(Rect buttonRect, SliderAnchor pos, int troopType, long troopCap, 
		ObservableList<Troop> sourceTroop)
	{
		this._backgroundMode = BackgroundMode.LightDismiss;
		this._fullScreenEffect = FullScreenEffect.Disabled;

		this.sourceTroops = sourceTroop;
		this.troopType = troopType;
		this.troopCap = troopCap;

		this.sourceTroops.PropertyChanged += this.OnTroopsChanged;

		this.troopSlider = this.DialogObject.GetChild<UISlider>(StringTable.Get2(1990709959));
		this.troopSlider.onChange.Add(new EventDelegate(this.OnSliderChanged));

		this.countLabel = this.troopSlider.GetChild<UILabel>(StringTable.Get2(1990699542));
		this.arrowSprite = this.troopSlider.GetChild<UISprite>(StringTable.Get2(1990661844));

		Vector2 screenResolution = StorageHelper.GetUiSize();
		
		// normalize the rect based on center
		buttonRect.x -= screenResolution.x / 2f;
		buttonRect.y -= screenResolution.y / 2f;

		UISprite slider = this.troopSlider.GetComponent<UISprite>();
		// Positions are in the centred UI space produced just above.
		Vector2 sliderPosition = buttonRect.center;
		Vector2 arrowPosition = buttonRect.center;

		switch(pos)
		{
			case SliderAnchor.SLIDER_BOTTOM:
				// The slider centre sits half its height plus the arrow height below the rect's
				// bottom; the top case mirrors this and leaves the arrow unflipped.
				sliderPosition.y = buttonRect.yMin - slider.height / 2 - this.arrowSprite.height;
				arrowPosition.y = 74f;
				this.arrowSprite.flip = UIBasicSprite.Flip.Vertically;
				break;

			case SliderAnchor.SLIDER_TOP:
				sliderPosition.y = buttonRect.yMax + slider.height / 2 + this.arrowSprite.height;
				arrowPosition.y = -56f;
				this.arrowSprite.flip = UIBasicSprite.Flip.Nothing;
				break;
		}

		// Clamps the slider inside the screen; for example, UI width 1000, slider width 300 and
		// centre x -480 give a left edge of -630, so x becomes -350.
		if (sliderPosition.x - slider.width / 2 < screenResolution.x / -2f)
		{
			sliderPosition.x = screenResolution.x / -2f + slider.width / 2;
		}

		if (sliderPosition.x + slider.width / 2 > screenResolution.x / 2f)
		{
			sliderPosition.x = screenResolution.x / 2f - slider.width / 2;
		}

		// Keeps the arrow pointing at the button after clamping; for the example above, -480 -
		// (-350) = -130.
		arrowPosition.x = buttonRect.center.x - sliderPosition.x;

		slider.transform.localPosition = sliderPosition;
		this.arrowSprite.transform.localPosition = arrowPosition;

		// Initial sync of slider and label to the current troop count.
		this.RefreshFromTroops();
	}

	protected override void _DestroyDialog()
	{
		this.countChanged.Dispose();
		// Without this, the list keeps calling a destroyed dialog.
		this.sourceTroops.PropertyChanged -= this.OnTroopsChanged;

		this.troopSlider.onChange.Clear();

		base._DestroyDialog();
	}

	private void ApplySliderValue()
	{
		this.isUpdating = true;
		long troopAvailable = Troop.GetTroopCountByType(this.sourceTroops, this.troopType);
		// Truncates toward zero: cap 10 at slider value 0.35 gives 3, and with 5 available the
		// handlers receive -2.
		long troopCount = (long)(this.troopCap * this.troopSlider.value);
		this.countChanged.Invoke(troopCount - troopAvailable);
		this.countLabel.text = string.Format(StringTable.Get2(1990677386), troopCount, this.troopCap);
		this.isUpdating = false;
	}

	private void RefreshFromTroops()
	{
		this.isUpdating = true;
		long troopCount = Troop.GetTroopCountByType(this.sourceTroops, this.troopType);
		// A cap of zero or less shows a full slider instead of dividing by zero.
		this.troopSlider.value = (this.troopCap <= 0 ? 1f : (float)troopCount / (float)this.troopCap);
		this.countLabel.text = string.Format(StringTable.Get2(1990677386), troopCount, this.troopCap);
		this.isUpdating = false;
	}

	private void OnTroopsChanged(object sender, PropertyChangedEventArgs e)
	{
		// Ignores list changes raised while this dialog is pushing its own update.
		if (!this.isUpdating)
		{
			this.RefreshFromTroops();
		}
	}

	public static TroopCountDialog Show(Rect buttonRect, SliderAnchor pos, int troopType, long troopCap, 
		ObservableList<Troop> sourceTroop)
	{
		return CreateDialog<TroopCountDialog>(DialogRoot.kiu(), StringTable.Get2(1990677351), buttonRect, pos, troopType, troopCap, sourceTroop);
	}

	public delegate void CountChangedHandler(long delta);

	private void OnSliderChanged()
	{
		// Skips the change event fired when RefreshFromTroops sets the slider value.
		if (!this.isUpdating)
		{
			this.ApplySliderValue();
		}
	}
}

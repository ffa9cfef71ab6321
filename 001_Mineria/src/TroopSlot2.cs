/*
 * Shows one troop as a UI control, with an amount label and a PipIndicator. The prefab is chosen
 * from cellProvider.GetCell(type, 0), and the same call supplies the pip stack. The constructor
 * subscribes to the troop's PropertyChanged, so any troop change calls UpdateView; disposal
 * unsubscribes before destroying the pips. The slot is drawn in grayscale when the amount is 0 or
 * less, or when it is disabled.
 */
using System;
using System.ComponentModel;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class TroopSlot2 : UIControl
{
	public TroopSlot2(Troop troop, GameObject gameObject, ICellProvider cellProvider) : base(StringTable.Get2(1990705899), gameObject)
	{
		this.cellProvider = cellProvider;
		this.troop = troop;
		// The handler is removed in _DisposeInternal; otherwise the troop would keep calling into
		// a disposed slot.
		this.troop.PropertyChanged += new PropertyChangedEventHandler(this.OnTroopPropertyChanged);
		this.pips = new PipIndicator(MineriaExtensions.GetChild(base.UIObject, StringTable.Get2(1990711662)));
		this._gameObject.GetComponent<UIPrefabLoader>().Prefab = this.cellProvider.GetCell(this.troop.Type, 0).eyt.gyi;
		this.UpdateView();
	}

	public Troop GetTroop()
	{
		return this.troop;
	}

	public int GetWidth()
	{
		return base.UIObject.GetComponent<UIWidget>().width;
	}

	public void SetWidth(int value)
	{
		base.UIObject.GetComponent<UIWidget>().width = value;
		// The pips get the width minus 24 as their maximum width and width/200 as their scale; for
		// example, 300 gives 276 and 1.5. The current stack is then handed back in so it is
		// applied under the new size.
		this.pips.SetMaxWidth(value - 24);
		this.pips.SetScale((float)value / 200f);
		this.pips.SetTroopStack(this.pips.GetTroopStack());
	}

	public int GetHeight()
	{
		return base.UIObject.GetComponent<UIWidget>().height;
	}

	public void SetHeight(int value)
	{
		base.UIObject.GetComponent<UIWidget>().height = value;
	}

	public bool GetIsDisabled()
	{
		return this.isDisabled;
	}

	public void SetIsDisabled(bool value)
	{
		// UpdateView runs only on an actual change.
		if (this.isDisabled != value)
		{
			this.isDisabled = value;
			this.UpdateView();
		}
	}

	private void OnTroopPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		this.UpdateView();
	}

	private void UpdateView()
	{
		MineriaExtensions.GetChild<UILabel>(this._gameObject, StringTable.Get2(1990711492)).text = string.Format(StringTable.Get2(1990711789), this.troop.Amount);
		if (this.troop != null)
		{
			this.pips.SetTroopStack(this.cellProvider.GetCell(this.troop.Type, 0));
		}
		// Grayscale applies when the amount is 0 or less, or when the slot is disabled.
		MineriaExtensions.Grayscale(base.UIObject, this.troop.Amount <= 0L || this.isDisabled);
	}

	protected override void _DisposeInternal()
	{
		if (this.troop != null)
		{
			this.troop.PropertyChanged -= new PropertyChangedEventHandler(this.OnTroopPropertyChanged);
		}
		ReferenceUtil.DestroyAndClear<PipIndicator>(ref this.pips);
		base._DisposeInternal();
	}

	private PipIndicator pips;

	private ICellProvider cellProvider;

	private Troop troop;

	private bool isDisabled;
}

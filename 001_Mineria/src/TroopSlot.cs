using System;
using System.ComponentModel;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

/// <summary>
/// A troop tile (the same prefab as TroopSlot2): the troop's art, amount and pips. A click goes to
/// the registered handlers with the slot as sender. A dead, masked or healing tile is greyed.
/// </summary>
public sealed class TroopSlot : UIControl
{
	public TroopSlot(GameObject parent, ICellProvider cells) : base(StringTable.Get2(1990705899), parent)
	{
		this.cells = cells;
		this.pips = new PipIndicator(MineriaExtensions.GetChild(base.UIObject, StringTable.Get2(1990711662)));
		UIEventListener.Get(base.UIObject).onClick = this.OnClick;
		this.UpdateView();
	}

	public UIWidget kfq()
	{
		return base.UIObject.GetComponent<UIWidget>();
	}

	public Troop gal()
	{
		return this.troop;
	}

	public Troop GetTroop()
	{
		return this.troop;
	}

	public Troop GetTroopInfo()
	{
		return this.troop;
	}

	/// <summary>
	/// The slot follows the troop's changes until another troop is set or the slot is disposed.
	/// </summary>
	public void gal(Troop troop)
	{
		if (this.troop != null)
		{
			this.troop.PropertyChanged -= this.OnTroopPropertyChanged;
		}
		this.troop = troop;
		if (this.troop != null)
		{
			this.troop.PropertyChanged += this.OnTroopPropertyChanged;
		}
		this.UpdateView();
	}

	public void SetEntry(Troop troop)
	{
		this.gal(troop);
	}

	public void gal(bool dead)
	{
		this.dead = dead;
		this.UpdateView();
	}

	public void gal(EventHandler handler)
	{
		this.Clicked += handler;
	}

	public void Register(EventHandler handler)
	{
		this.Clicked += handler;
	}

	public void AddClick(EventHandler handler)
	{
		this.Clicked += handler;
	}

	public void gam(EventHandler handler)
	{
		this.Clicked -= handler;
	}

	/// <summary>
	/// Shows or hides the pips.
	/// </summary>
	public void gam(bool showPips)
	{
		this.showPips = showPips;
		this.UpdateView();
	}

	public void SetMaskActive(bool masked)
	{
		this.masked = masked;
		this.UpdateView();
	}

	public void ToggleHealingEntry(bool healing)
	{
		this.healing = healing;
		this.UpdateView();
	}

	/// <summary>
	/// A slot without its level button still takes clicks only as a healing entry.
	/// </summary>
	public void ToggleLevelButton(bool enabled)
	{
		this.levelButton = enabled;
	}

	public void OnTroopLevelupdate(long delta)
	{
		this.UpdateView();
	}

	public void OnTroopLevelupdate(UIDialog dialog)
	{
		this.UpdateView();
	}

	private event EventHandler Clicked;

	private void OnClick(GameObject go)
	{
		if (this.Clicked != null && (this.levelButton || this.healing))
		{
			this.Clicked(this, EventArgs.Empty);
		}
	}

	private void OnTroopPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		this.UpdateView();
	}

	/// <summary>
	/// An empty slot shows no art, amount or pips.
	/// </summary>
	private void UpdateView()
	{
		UILabel amount = MineriaExtensions.GetChild<UILabel>(base.UIObject, StringTable.Get2(1990711492));
		amount.text = (this.troop == null) ? string.Empty : string.Format(StringTable.Get2(1990711789), this.troop.Amount);
		base.UIObject.GetComponent<UIPrefabLoader>().Prefab = (this.troop == null) ? null : this.cells.GetCell(this.troop.Type, 0).eyt.gyi;
		MineriaExtensions.GetChild(base.UIObject, StringTable.Get2(1990711662)).SetActive(this.showPips && this.troop != null);
		if (this.troop != null)
		{
			this.pips.SetTroopStack(this.cells.GetCell(this.troop.Type, 0));
		}
		MineriaExtensions.Grayscale(base.UIObject, this.dead || this.masked || (this.healing && (this.troop == null || this.troop.Amount <= 0L)));
	}

	protected override void _DisposeInternal()
	{
		if (this.troop != null)
		{
			this.troop.PropertyChanged -= this.OnTroopPropertyChanged;
		}
		ReferenceUtil.DestroyAndClear<PipIndicator>(ref this.pips);
		base._DisposeInternal();
	}

	private ICellProvider cells;

	private PipIndicator pips;

	private Troop troop;

	private bool showPips = true;

	private bool dead;

	private bool masked;

	private bool healing;

	private bool levelButton = true;
}

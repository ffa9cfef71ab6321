using System.Collections.Generic;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The troops of an army as tiles in a scene panel; a disabled panel shows them masked.
/// </summary>
public sealed class ArmyPanel : UIControl
{
	public ArmyPanel(HeroInventory inventory, GameObject root) : base(root)
	{
		this.slots = new List<TroopSlot>();
		TroopDetailPanel.GetFilledViews(root, this.slots, inventory.Army.Troops, inventory.Player);
	}

	public void SetEnabled(bool enabled)
	{
		for (int i = 0; i < this.slots.Count; i++)
		{
			this.slots[i].SetMaskActive(!enabled);
		}
	}

	protected override void _DisposeInternal()
	{
		for (int i = 0; i < this.slots.Count; i++)
		{
			this.slots[i].Dispose();
		}
		this.slots.Clear();
		base._DisposeInternal();
	}

	private List<TroopSlot> slots;
}

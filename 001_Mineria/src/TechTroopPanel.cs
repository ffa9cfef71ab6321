using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The troop a research levels up, in the technology popup: its art and name.
/// </summary>
public sealed class TechTroopPanel : UIControl
{
	public TechTroopPanel(UIWidget widget) : base(widget.gameObject)
	{
		this.widget = widget;
	}

	public UIWidget GetWidget()
	{
		return this.widget;
	}

	public void UpdateInformation(GridCell troop)
	{
		UIPrefabLoader art = this.widget.GetComponentInChildren<UIPrefabLoader>();
		if (art != null)
		{
			art.Prefab = (troop == null) ? null : troop.eyt.gyi;
		}
		UILabel name = this.widget.GetComponentInChildren<UILabel>();
		if (name != null)
		{
			name.text = (troop == null) ? string.Empty : troop.Name;
		}
	}

	private UIWidget widget;
}

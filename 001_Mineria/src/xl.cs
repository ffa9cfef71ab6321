using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A row of a troop list; the two flags say what the row offers and a click goes to the callback.
/// </summary>
public sealed class xl : UIControl, IVirtualizedListItem
{
	public xl(GameObject row, bool primary, bool secondary, Callback<xl> selected) : base(row)
	{
		this.item = row.GetComponent<UIWidget>();
		this.Primary = primary;
		this.Secondary = secondary;
		this.selected = selected;
		UIEventListener.Get(row).onClick = this.OnClick;
	}

	public bool Primary { get; private set; }

	public bool Secondary { get; private set; }

	public UIWidget Item
	{
		get { return this.item; }
	}

	public object Data { get; set; }

	public int Index { get; set; }

	public int Total { get; set; }

	private void OnClick(GameObject row)
	{
		if (this.selected != null)
		{
			this.selected(this);
		}
	}

	private UIWidget item;

	private Callback<xl> selected;
}

using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A row of the reinforcement list in a battle report; selecting it goes to the summary panel's
/// reinforcement handler.
/// </summary>
public sealed class qk : UIControl, IVirtualizedListItem
{
	public qk(GameObject row, Callback<qk> selected) : base(row)
	{
		this.item = row.GetComponent<UIWidget>();
		this.selected = selected;
		UIEventListener.Get(row).onClick = this.OnClick;
	}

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

	private Callback<qk> selected;
}

/*
 * Wraps a row GameObject as a virtualized list item. Setting Data writes its ToString into the
 * row's first child label, and a click on the root passes this item to the callback given at
 * construction.
 */
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// A list row showing its data's text; tapping it tells the selection callback.
/// </summary>
public sealed class SelectableListItem : UIControl, IVirtualizedListItem
{
	private object _data;

	public SelectableListItem(GameObject root, Callback<SelectableListItem> onSelected) : base(root)
	{
		// A null callback means no click handler is attached.
		if (onSelected != null)
		{
			root.GetEventListener().onClick = delegate(GameObject go) { onSelected(this); };
		}
	}

	public UIWidget Item
	{
		get { return UIObject.GetComponent<UIWidget>(); }
	}

	public object Data
	{
		get { return _data; }
		set
		{
			_data = value;
			UILabel label = UIObject.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				// Null data shows empty text. With no label found, only the data is stored.
				label.text = (value != null) ? value.ToString() : string.Empty;
			}
		}
	}

	public int Index { get; set; }
	public int Total { get; set; }
}

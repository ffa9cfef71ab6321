using System;
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// The row of a virtualized list that was tapped, with the data it shows.
/// </summary>
public class ListItemEventArgs : EventArgs
{
	public ListItemEventArgs(IVirtualizedListItem row)
	{
		Item = row.Item;
		Data = row.Data;
	}

	public UIWidget Item { get; private set; }
	public object Data { get; private set; }

	public GameObject UIObject
	{
		get { return Item.gameObject; }
	}
}

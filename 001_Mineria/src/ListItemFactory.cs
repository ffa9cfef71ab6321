/*
 * Creates a PackageListItem for each given GameObject, passing one fixed string.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class ListItemFactory : IVirtualizedItemFactory
{
	public ListItemFactory() {}

	public IVirtualizedListItem Create(GameObject instance)
	{
		return new PackageListItem(StringTable.Get2(1990715774), instance);
	}
}

/*
 * Creates a PackageListItem for each source object, using the "Unit_MapUnitIcon" name.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ItemViewFactory : IVirtualizedItemFactory
{
	public IVirtualizedListItem Create(GameObject source)
	{
		return new PackageListItem ("Unit_MapUnitIcon", source);
	}
}

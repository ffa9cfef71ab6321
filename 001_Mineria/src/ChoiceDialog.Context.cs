/*
 * A tapped choice stores its own index as the owner's selection, then closes the owner's dialog.
 */
using UnityEngine;

public sealed partial class ChoiceDialog
{
	private sealed partial class ChoiceItemContext
	{
		internal void OnItemClick(GameObject go)
		{
			owner.selectedIndex = index;
			owner.CloseDialog();
		}
	}
}

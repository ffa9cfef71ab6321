using UnityEngine;
using Mineria.Data;
using SH.GUI.Control;

/// <summary>
/// Crystal, mithril and gold counters of a resource view. Amounts and capacities are kept apart,
/// so setting one animates the counter toward the new value against the other.
/// </summary>
public abstract class ViewBase : DisposableObject
{
	protected ResourceAnimation hbn;
	protected ResourceAnimation hbo;
	protected ResourceAnimation hbp;

	private long[] _amounts = new long[3];
	private long[] _capacities = new long[3];

	protected ViewBase(GameObject instance)
	{
		hbn = instance.GetChild<ResourceAnimation>(StringTable.Get2(1990697941));
		hbo = instance.GetChild<ResourceAnimation>(StringTable.Get2(1990697981));
		hbp = instance.GetChild<ResourceAnimation>(StringTable.Get2(1990697867));
	}

	private void _Show(int index, ResourceAnimation view)
	{
		if (view != null)
		{
			view.UpdateResource(_amounts[index], _capacities[index], AnimationSeconds);
		}
	}

	protected void hbw(long crystal) { _amounts[0] = crystal; _Show(0, hbn); }
	protected void hby(long mithril) { _amounts[1] = mithril; _Show(1, hbo); }
	protected void hca(long gold) { _amounts[2] = gold; _Show(2, hbp); }
	protected void hbx(long crystalCapacity) { _capacities[0] = crystalCapacity; _Show(0, hbn); }
	protected void hbz(long mithrilCapacity) { _capacities[1] = mithrilCapacity; _Show(1, hbo); }
	protected void hcb(long goldCapacity) { _capacities[2] = goldCapacity; _Show(2, hbp); }

	private const float AnimationSeconds = 1f;
}

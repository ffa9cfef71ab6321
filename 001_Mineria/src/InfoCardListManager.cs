using UnityEngine;
using Mineria.Data;
using Mineria.Utils;

/// <summary>
/// Keeps the info cards under a root stacked downward from its top, so a card that hides leaves
/// no gap.
/// </summary>
public sealed class InfoCardListManager : DisposableObject, IUpdatable
{
	private GameObject _root;

	public InfoCardListManager(GameObject root)
	{
		_root = root;
		OnUpdate();
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
	}

	public void OnUpdate()
	{
		if (_root == null)
		{
			return;
		}
		float y = 0f;
		Transform parent = _root.transform;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform card = parent.GetChild(i);
			UIWidget widget = card.GetComponent<UIWidget>();
			if (card.gameObject.activeSelf && widget != null)
			{
				card.localPosition = new Vector3(card.localPosition.x, y - widget.height / 2f, card.localPosition.z);
				y -= widget.height;
			}
		}
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
		_root = null;
	}
}

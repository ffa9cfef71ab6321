using UnityEngine;
using Mineria.GUI;

/// <summary>
/// A dialog whose controls sit in rows under one content object. Only active controls are laid
/// out: as many per row as fit in maxWidth, each row centred, rows going down from offsetY.
/// </summary>
public class DialogBase2 : UIDialog
{
	public DialogBase2()
	{
	}

	/// <summary>
	/// The child the controls are created under, or the dialog object when it has none.
	/// </summary>
	public GameObject GetContentObject()
	{
		GameObject content = DialogObject.FindChildByName(ContentName);
		return (content != null) ? content : DialogObject;
	}

	public GameObject GetContentRoot() { return GetContentObject(); }
	protected GameObject _GetItemStackList() { return GetContentObject(); }
	protected GameObject _GetAnchor() { return GetContentObject(); }
	protected GameObject csf() { return GetContentObject(); }

	/// <summary>
	/// minHeight is the least height the background gets. With animate set the controls slide to
	/// their places.
	/// </summary>
	protected void _toggles(UIControl[] controls, int itemWidth, int itemHeight, int spacing, int minHeight, int offsetY, int maxWidth, bool animate)
	{
		int count = 0;
		for (int i = 0; i < controls.Length; i++)
		{
			if (controls[i] != null && controls[i].UIObject.activeSelf)
			{
				count++;
			}
		}
		int perRow = Mathf.Max(1, (maxWidth + spacing) / (itemWidth + spacing));
		int rows = (count + perRow - 1) / perRow;
		int placed = 0;
		for (int i = 0; i < controls.Length; i++)
		{
			if (controls[i] == null || !controls[i].UIObject.activeSelf)
			{
				continue;
			}
			int row = placed / perRow;
			int inRow = Mathf.Min(perRow, count - row * perRow);
			float x = (placed % perRow - (inRow - 1) / 2f) * (itemWidth + spacing);
			float y = offsetY - row * itemHeight;
			Vector3 position = new Vector3(x, y, 0f);
			if (animate)
			{
				TweenPosition.Begin(controls[i].UIObject, 0.2f, position);
			}
			else
			{
				controls[i].UIObject.transform.localPosition = position;
			}
			placed++;
		}
		UIWidget background = DialogObject.FindChildComponentByName<UIWidget>(BackgroundName);
		if (background != null)
		{
			background.width = Mathf.Min(count, perRow) * (itemWidth + spacing) - spacing;
			background.height = Mathf.Max(minHeight, rows * itemHeight);
		}
	}

	protected void SyncControlLayout(UIControl[] controls, int itemWidth, int itemHeight, int spacing, int minHeight, int offsetY, int maxWidth)
	{
		_toggles(controls, itemWidth, itemHeight, spacing, minHeight, offsetY, maxWidth, false);
	}

	protected void ArrangeControls(UIControl[] controls, int itemWidth, int itemHeight, int spacing, int minHeight, int offsetY, int maxWidth)
	{
		_toggles(controls, itemWidth, itemHeight, spacing, minHeight, offsetY, maxWidth, false);
	}

	protected void _SetItemStackList(UIControl[] controls, int itemWidth, int itemHeight, int spacing, int minHeight, int offsetY, int maxWidth)
	{
		_toggles(controls, itemWidth, itemHeight, spacing, minHeight, offsetY, maxWidth, false);
	}

	protected void csf(UIControl[] controls, int itemWidth, int itemHeight, int spacing, int minHeight, int offsetY, int maxWidth)
	{
		_toggles(controls, itemWidth, itemHeight, spacing, minHeight, offsetY, maxWidth, false);
	}

	private const string ContentName = "Content";
	private const string BackgroundName = "Background";
}

using UnityEngine;

/// <summary>
/// Fits dialogs to the screen and shows plain texts.
/// </summary>
public static class UiLayout
{
	/// <summary>
	/// Refreshes the dialog's anchors, then scales it down evenly when it is larger than the UI.
	/// </summary>
	public static void Adjust(GameObject dialog)
	{
		UiRefresh.ResetAnchorsRecursive(dialog);
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(dialog.transform, dialog.transform);
		Vector3 size = bounds.extents * 2f;
		Vector2 screen = StorageHelper.GetUiSize();
		float scale = 1f;
		if (size.x > screen.x)
		{
			scale = screen.x / size.x;
		}
		if (size.y * scale > screen.y)
		{
			scale = screen.y / size.y;
		}
		dialog.transform.localScale = new Vector3(scale, scale, 1f);
	}

	public static void dlc(GameObject dialog)
	{
		Adjust(dialog);
	}

	public static MessageDialog3 ShowText(string title, string text)
	{
		return MessageDialog3.ShowMessage(title, text);
	}
}

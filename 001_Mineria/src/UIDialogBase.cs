using UnityEngine;
using Mineria.GUI;

/// <summary>
/// An information popup with a title and a text, shown above the rectangle it describes.
/// </summary>
public class UIDialogBase : UIDialog
{
	public UIDialogBase()
	{
	}

	protected void SetData(Rect anchor, string title, string text)
	{
		DialogObject.GetChild<UILabel>(StringTable.Get2(1990660918), StringTable.Get2(1990669363), StringTable.Get2(1990719329)).text = title;
		DialogObject.GetChild<UILabel>(StringTable.Get2(1990660918), StringTable.Get2(1990669363), StringTable.Get2(1990699686)).text = text;
		Vector3 position = DialogObject.transform.localPosition;
		DialogObject.transform.localPosition = new Vector3(anchor.center.x, anchor.yMax, position.z);
	}
}

using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// Keeps the dialogs opened within a window's region (wholly inside it) after the handle is made,
/// so the window can close them with itself.
/// </summary>
public class DialogHandle
{
	private Rect _region;
	private List<UIDialog> _dialogs = new List<UIDialog>();
	private Callback<UIDialog> _onCreated;

	public DialogHandle(Rect region)
	{
		_region = region;
		_onCreated = new Callback<UIDialog>(OnDialogCreated);
		UIDialog.RegisterDialogCreatedCallback(_onCreated);
	}

	private void OnDialogCreated(UIDialog dialog)
	{
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(dialog.DialogObject.transform.parent, dialog.DialogObject.transform);
		if (bounds.min.x >= _region.xMin && bounds.max.x <= _region.xMax && bounds.min.y >= _region.yMin && bounds.max.y <= _region.yMax)
		{
			_dialogs.Add(dialog);
		}
	}

	public void CloseDialog()
	{
		if (_onCreated != null)
		{
			UIDialog.UnregisterDialogCreatedCallback(_onCreated);
			_onCreated = null;
		}
		for (int i = 0; i < _dialogs.Count; i++)
		{
			if (!_dialogs[i].IsDisposed)
			{
				_dialogs[i].CloseDialog();
			}
		}
		_dialogs.Clear();
	}
}

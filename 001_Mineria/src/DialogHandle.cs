using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// Keeps the dialogs opened inside a window's region after the handle is made, so the window can
/// close them with itself.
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
		Vector3 position = dialog.DialogObject.transform.localPosition;
		if (position.x >= _region.xMin && position.x <= _region.xMax && position.y >= _region.yMin && position.y <= _region.yMax)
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

using UnityEngine;
using Mineria.GUI;

// Handlers of the dialogs' per-button and deferred-layout contexts.

public sealed partial class MessageDialog3
{
	private sealed partial class ButtonClickContext
	{
		/// <summary>
		/// Tells the listeners the button's caption and index, then closes the dialog.
		/// </summary>
		internal void HandleClick(GameObject go)
		{
			owner._callback.Invoke(owner._buttons[buttonIndex].GetCaption(), buttonIndex);
			owner.CloseDialog();
		}
	}
}

public sealed partial class MessageDialog2
{
	private sealed partial class DialogLayout
	{
		/// <summary>
		/// Slides the panel in from beyond the right edge until its right side meets the edge.
		/// </summary>
		internal void ApplyLayout()
		{
			if (!dialog.IsDisposed)
			{
				Vector3 position = dialog.DialogObject.transform.localPosition;
				TweenPosition.Begin(dialog.DialogObject, 0.2f, new Vector3(screenSize.x / 2 - sidePanel.width / 2, position.y, position.z));
			}
		}
	}
}

public sealed partial class OptionSelectDialog
{
	private sealed partial class OptionButtonScope
	{
		internal void OnClick(GameObject go)
		{
			owner._curr = index;
			owner.CloseDialog();
		}
	}
}

using UnityEngine;

public sealed partial class TimedNotificationDialog
{
	/// <summary>
	/// Settles the notice exactly where the slide ends and lets its anchors follow.
	/// </summary>
	private void OnSlideInFinished(Vector2 displaySize, Vector3 center)
	{
		if (!IsDisposed && DialogObject)
		{
			DialogObject.transform.localPosition = new Vector3(0f, displaySize.y / 8f * 3.1f, center.z);
			UiRefresh.UpdateAnchorsRecursive(DialogObject, UIRect.AnchorUpdate.OnEnable);
		}
	}
}

using UnityEngine;
using Mineria.Data;
using Mineria.Utils;

/// <summary>
/// Pulses a widget's alpha between 0 and 1, one cycle every two seconds, while it lives.
/// </summary>
public sealed class AnimatedAlphaWidget : DisposableObject, IUpdatable
{
	private UIWidget _widget;

	public AnimatedAlphaWidget(GameObject obj)
	{
		_widget = obj.GetComponent<UIWidget>();
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
	}

	public void OnUpdate()
	{
		if (_widget != null)
		{
			Color color = _widget.color;
			color.a = 0.5f + 0.5f * Mathf.Cos(Time.time * Mathf.PI);
			_widget.color = color;
		}
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
		_widget = null;
	}
}

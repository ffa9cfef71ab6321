using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A research's own line in the technology popup: its name and level out of its last level.
/// </summary>
public sealed class TechBonusPanel : UIControl
{
	private UIWidget widget;

	public TechBonusPanel(UIWidget widget) : base(widget.gameObject)
	{
		this.widget = widget;
	}

	public UIWidget GetWidget()
	{
		return this.widget;
	}

	public void UpdateInformation(Technology technology)
	{
		UILabel label = this.widget.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = string.Format("{0} {1}/{2}", technology.Info.Name, technology.Level, technology.MaxLevel);
		}
	}
}

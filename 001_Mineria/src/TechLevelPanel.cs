using Mineria.GUI;
using UnityEngine;

/// <summary>
/// What the next level of a research asks, in the technology popup: its name, time and
/// resources.
/// </summary>
public sealed class TechLevelPanel : UIControl
{
	private UIWidget widget;

	public TechLevelPanel(UIWidget widget) : base(widget.gameObject)
	{
		this.widget = widget;
	}

	public UIWidget GetWidget()
	{
		return this.widget;
	}

	public void UpdateInformation(RequirementSpec current, RequirementSpec next)
	{
		UILabel label = this.widget.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = (next == null) ? string.Empty : string.Format("{0}: {1} / {2} / {3}, {4}", next.Name, next.Cost.Crystal, next.Cost.Mithril, next.Cost.Gold, TimeFormatter.FormatDuration(System.TimeSpan.FromSeconds(next.Cost.Time)));
		}
	}
}

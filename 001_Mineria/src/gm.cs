using SH.Model;
using UnityEngine;

/// <summary>
/// One section of the army summary: a title over a content area named by the caller. The section
/// shows only while it has armies; a selection is kept when it is one of them.
/// </summary>
public class gm : Mineria.Data.DisposableObject
{
	public gm(UIWidget title, string text, string content, ArmySummaryPanel owner)
	{
		this.title = title;
		this.owner = owner;
		UILabel label = title.GetComponent<UILabel>();
		if (label != null)
		{
			label.text = text;
		}
		this.content = title.gameObject.GetChild(content);
		this.cat(new Army[0]);
	}

	public UIWidget cat()
	{
		return this.title;
	}

	public void cat(Army[] armies)
	{
		this.armies = (armies != null) ? armies : new Army[0];
		this.title.gameObject.SetActive(this.armies.Length > 0);
		if (this.content != null)
		{
			this.content.SetActive(this.armies.Length > 0);
		}
	}

	public void cat(object selection)
	{
		this.selected = (selection is Army && System.Array.IndexOf(this.armies, selection) >= 0) ? (Army)selection : null;
	}

	protected override void _DisposeInternal()
	{
		this.armies = null;
		this.selected = null;
	}

	private UIWidget title;

	private GameObject content;

	private ArmySummaryPanel owner;

	private Army[] armies;

	private Army selected;
}

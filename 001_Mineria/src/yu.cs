using SH.Model;
using UnityEngine;

/// <summary>
/// The attacker's side of the army summary; a section like gm under the names its callers use.
/// </summary>
public sealed class yu : gm
{
	public yu(UIWidget title, string text, string content, ArmySummaryPanel owner) : base(title, text, content, owner)
	{
	}

	public UIWidget fey()
	{
		return this.cat();
	}

	public void fey(Army[] armies)
	{
		this.cat(armies);
	}

	public void fey(object selection)
	{
		this.cat(selection);
	}
}

using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A research filter button of the research picker: its text and picture, and the research
/// running in its group with the share done.
/// </summary>
public sealed class TechnologyButton : UIControl
{
	public TechnologyButton(GameObject parent) : base("TechnologyButton", parent)
	{
	}

	public void SetText(string text)
	{
		UILabel label = UIObject.GetComponentInChildren<UILabel>();
		if (label != null)
			label.text = text;
	}

	public void SetPrefab(string prefab)
	{
		UIPrefabLoader loader = UIObject.GetComponentInChildren<UIPrefabLoader>();
		if (loader != null)
			loader.Prefab = prefab;
	}

	public void egd(Technology technology)
	{
		UISlider progress = UIObject.GetComponentInChildren<UISlider>();
		if (progress != null)
			progress.value = technology.ResearchProgress;
	}
}

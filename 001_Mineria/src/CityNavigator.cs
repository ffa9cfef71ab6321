using UnityEngine;

/// <summary>
/// Tells the player about a continent's maintenance at a place on the HUD: the maintenance text
/// and, while the window is still ahead, the time left until it starts.
/// </summary>
public static class CityNavigator
{
	public static MessageBox crk(Continent continent, Vector3 position, bool fromNotice)
	{
		return FocusContinent(continent, position, fromNotice);
	}

	public static MessageBox FocusContinent(Continent continent, Vector3 position, bool fromNotice)
	{
		string text = Localization.Get(StringTable.Get2(1990719009));
		MaintenanceWindow window = MaintenanceLookup.Find(continent.ContinentId);
		if (window != null && window.StartTime > ServerClock.Now())
		{
			text = text + "\n" + TimeFormatter.FormatDuration(window.StartTime - ServerClock.Now());
		}
		MessageBox box = MessageBox.ShowNotice(text);
		box.DialogObject.transform.localPosition = position;
		return box;
	}
}

using System;
using UnityEngine;

/// <summary>
/// Writes the settings changed so far (the chosen language) to storage before the game restarts
/// at the splash scene, then calls back.
/// </summary>
public static class amj
{
	public static void hps(Action done)
	{
		PlayerPrefs.Save();
		if (done != null)
		{
			done();
		}
	}
}

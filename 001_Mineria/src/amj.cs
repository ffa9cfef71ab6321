using System;
using Mineria.GUI;

/// <summary>
/// Makes the newly chosen language the stored one before the game restarts at the splash
/// scene, then calls back.
/// </summary>
public static class amj
{
	public static void hps(Action done)
	{
		LocalizationLanguage.Initialize();
		if (done != null)
		{
			done();
		}
	}
}

using System;
using Mineria.Utils;

/// <summary>
/// Runs a login step on the main thread once the current handlers have run.
/// </summary>
public static class abd
{
	public static void fpk(Action step)
	{
		UpdateManager.BeginInvoke(step);
	}
}

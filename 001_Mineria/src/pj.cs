using System;
using Mineria.Utils;

/// <summary>
/// Runs a login step on the main thread once the current handlers have run.
/// </summary>
public static class pj
{
	public static void dno(Action step)
	{
		UpdateManager.BeginInvoke(step);
	}
}

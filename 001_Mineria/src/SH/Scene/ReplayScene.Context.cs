using System;
using Mineria.Utils;

namespace SH.Scene
{
	public sealed partial class ReplayScene
	{
		private sealed partial class ReplayUserContext
		{
			/// <summary>
			/// The replay is left once its result is closed, on a later update.
			/// </summary>
			internal void OnResultClosed()
			{
				UpdateManager.BeginInvoke(new Action(ReplayScene.LeaveReplay));
			}
		}
	}
}

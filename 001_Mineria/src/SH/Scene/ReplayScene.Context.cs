using System;
using Mineria.Utils;

namespace SH.Scene
{
	public sealed partial class ReplayScene
	{
		private sealed partial class ReplayUserContext
		{
			/// <summary>
			/// The replay is left once its result is closed, at once: left inside an update, the
			/// battle's views disposed with the scene would still get that update's callbacks.
			/// </summary>
			internal void OnResultClosed()
			{
				ReplayScene.LeaveReplay();
			}
		}
	}
}

/*
 * Splash scene that waits one second and then navigates onward, optionally swapping in a new
 * current player first. OpenWithPlayer clears the socket URI and stores the player statically. If
 * a player was already current, OnTimeout first wipes that player's caches and chat logs.
 */
using System;

using Mineria.Utils;

using UnityEngine;

using SH.Controller;
using SH.GUI.Control;
using SH.Model;

namespace SH.Scene
{
	public sealed class SplashScene : Mineria.GUI.BaseScene
	{
		private static Player LoadChanges;

		/// <summary>
		/// True when the current scene is not HomeScene and fewer than 15 seconds have passed since
		/// the last recorded quit time.
		/// </summary>
		public static bool IsWithinSplashWindow()
		{
			return (
				!(Mineria.GUI.SceneManager.CurrentScene is HomeScene) &&
				(DateTime.Now - ApplicationEvent.GetLastQuitTime()).TotalSeconds < 15);
		}

		public static void NavigateToSplash()
		{
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990684171), StringTable.Get2(1990684184));
		}

		public static void OpenWithPlayer(Player player)
		{
			SocketConfig.SetCurrentUri(null);
			LoadChanges = player;
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990684171), StringTable.Get2(1990684184));
		}

		protected override void Start()
		{
			base.Start();
			DialogRoot.SetContainer(this.FindChildByName(StringTable.Get2(1990683852)));
			
			Message.SetSuspended(true);
			Mineria.Utils.UpdateManager.IsPaused = false;

			this.BeginInvoke(OnTimeout, 1.0f);
		}

		private static void OnTimeout()
		{
			// The pending player is used only once: it becomes current and the static field is
			// reset to null.
			if (LoadChanges != null)
			{
				if (Player.Current != null)
				{
					AlchemyView.WipeCache();
					MailboxState.ResetInstance();
					MapView.WipeCache();
					
					// player is being changed, kill all that junk
					ChatLogs.WorldChat.Clear();
					ChatLogs.GuildChatOrigin.Clear();
				}

				Player.Current = LoadChanges;
				LoadChanges = null;
			}
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990683982));
		}
	}
}

/*
 * Runs the account session at scene start, shows its progress on the loading bar, and navigates to
 * the next scene when it completes.
 */
using Mineria.GUI;
using SH.GUI.Control;
using SH.Model;
using System;
using UnityEngine;

namespace SH.Scene
{
	public sealed class RegisterScene : BaseScene, ILoadingProgress
	{
		/// <summary>
		/// Created in Start and kept for the life of the scene, so its callbacks stay attached.
		/// </summary>
		private LoginFlow accountOp;
		
		public void FinishLoading()
		{}
		
		/// <summary>
		/// Looked up each time; without a loading bar, reads give 0 and writes are ignored.
		/// </summary>
		public float Progress
		{
			get
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				return (!(loadingBar != null)) ? 0f : loadingBar.Progress;
			}
			set
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				if (loadingBar != null)
				{
					loadingBar.Progress = value;
				}
			}
		}
		
		public float Target
		{
			get
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				return (!(loadingBar != null)) ? 0f : loadingBar.Target;
			}
			set
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				if (loadingBar != null)
				{
					loadingBar.Target = value;
				}
			}
		}
		
		protected override void Start()
		{
			base.Start();
			DialogRoot.VisitHistoryInstantiator(this.FindChildByName(StringTable.Get2(1990683852)));
			// Both callbacks are registered before BeginSession, so reports sent during startup
			// are not missed.
			this.accountOp = new LoginFlow();
			this.accountOp.RegisterProgress(new LoginFlow.ProgressCallback(this.LoginProgress));
			this.accountOp.RegisterCompletion(new Callback<bool>(this.RegisterSuccess));
			this.accountOp.BeginSession(true);
		}
		
		/// <summary>
		/// Navigates away whether ret is true or false.
		/// </summary>
		private void RegisterSuccess(bool ret)
		{
			SceneManager.NavigateTo(StringTable.Get2(1990683766));
		}
		
		/// <summary>
		/// Copies the session's current and target values onto the loading bar.
		/// </summary>
		private void LoginProgress(float cur, float tar)
		{
			this.Progress = cur;
			this.Target = tar;
		}
	}
}

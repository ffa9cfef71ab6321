/*
 * Reports a finished store purchase. OpenWithProduct stores the result statically, requests
 * homeland focus and navigates here. Start opens the shop dialog, creates a data cache and begins
 * a login session. When the session completes, a non-null purchase is passed to
 * ErrorMessageHandler.ShowError, and after its callback runs the scene navigates on three seconds
 * later.
 */
using Mineria.Utils;

using SH.Controller;
using SH.GUI.Control;
using SH.Model;

using UnityEngine;

namespace SH.Scene
{
	public sealed class WP8IAPScene : Mineria.GUI.BaseScene
	{
		private static BillingService.PurchaseResult OpenIAP;
		
		private LoginFlow	m_loginFlow;
		private DataCache	m_dataCache;
		private ShopDialog	m_shopDialog;
		private BillingService.PurchaseResult m_purchase;

		public static void OpenWithProduct(BillingService.PurchaseResult iap)
		{
			OpenIAP = iap;
			MainScene.SetPendingHomelandFocus(true);
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990627727), StringTable.Get2(1990678884));
		}
		
		protected override void Start()
		{
			base.Start();
			
			DialogRoot.SetContainer(this.FindChildByName(StringTable.Get2(1990683852)));
			Message.SetSuspended(true);
			HideLoading();
			
			m_shopDialog = ShopDialog.OpenBlueDialog();
			m_dataCache = DataCache.Create();
			// The purchase is copied into the instance before the login starts, so
			// RequestCompleted can read it.
			m_purchase = OpenIAP;
			
			m_loginFlow = new LoginFlow();
			m_loginFlow.RegisterCompletion(new Callback<bool>(RequestCompleted));
			m_loginFlow.BeginSession(false);
		}

		private void RequestCompleted(bool result)
		{
			if (m_purchase != null)
			{
				ErrorMessageHandler.ShowError(
					m_purchase,
					() => UpdateManager.BeginInvoke(
						() => Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990683766)),
						3f));
			}
		}
		
		protected override void _DisposeInternal()
		{	
			ReferenceUtil.DestroyAndClear(ref m_loginFlow);
			ReferenceUtil.DestroyAndClear(ref m_dataCache);
			ReferenceUtil.DestroyAndClear(ref m_shopDialog);
			base._DisposeInternal();
		}
	}
}

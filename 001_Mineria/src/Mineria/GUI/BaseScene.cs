using UnityEngine;

using Mineria.Data;

namespace Mineria.GUI
{
	/// <summary>
	/// Base of every scene's root behaviour. It registers with SceneManager on Start and owns the
	/// loading screen that covers the scene until it is ready.
	/// </summary>
	public abstract class BaseScene : DisposableMonoBehavior
	{
		private GameObject _loading;

		public bool IsLoadingVisible
		{
			get { return _loading != null; }
		}

		protected virtual void Start()
		{
			SceneManager.RegisterCurrent(this);
		}

		protected virtual void OnDestroy()
		{
			Dispose();
		}

		/// <summary>
		/// Shows the loading prefab over the scene. A null prefab or a loading screen already shown
		/// leaves things as they are.
		/// </summary>
		public void ShowLoading(string loadingPrefab)
		{
			if (_loading == null && !string.IsNullOrEmpty(loadingPrefab))
			{
				_loading = ReferenceUtil.AddChildComponent(loadingPrefab, gameObject);
			}
		}

		public void HideLoading()
		{
			ReferenceUtil.DestroyAndClear(ref _loading);
		}

		/// <summary>
		/// Lifts the dialog's panels into the band above the loading screen, so it can be seen
		/// while loading is still shown.
		/// </summary>
		public void MoveDialogOverLoading(UIDialog dialog)
		{
			UIPanel panel = (_loading != null) ? _loading.GetComponent<UIPanel>() : null;
			if (panel != null && dialog != null && dialog.DialogObject != null)
			{
				UIDialog.AdjustPanelDepth(panel, dialog.DialogObject);
			}
		}

		protected void OnBackClicked(GameObject sender)
		{
			DialogRoot.NavigateBack();
		}

		protected static void OnReturnClicked(GameObject sender)
		{
			DialogRoot.NavigateBack();
		}

		protected static void OnCloseClicked(GameObject sender)
		{
			DialogRoot.NavigateBack();
		}

		protected override void _DisposeInternal()
		{
			HideLoading();
			if (gameObject != null)
			{
				Object.Destroy(gameObject);
			}
		}
	}
}

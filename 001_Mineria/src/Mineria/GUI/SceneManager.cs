/*
 * Tracks the active scene through one static instance. NavigateTo shows a loading view on the
 * current scene, clears dialogs and scene services, drops the current scene and starts loading the
 * next level asynchronously. The loading prefab it stores is handed to the scene later passed to
 * RegisterCurrent and then cleared.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class SceneManager
	{
		public static SceneManager s_instance = new SceneManager();
		
		private BaseScene _currentScene;
		private string _loadingPrefab;
		
		
		
		public static BaseScene CurrentScene
		{
			get 
			{
				return s_instance._currentScene;
			}
		}


		public static void NavigateTo(string sceneName)
		{
			NavigateTo(sceneName, null);
		}

		public static void NavigateTo(string sceneName, string loadingPrefab)
		{
			s_instance._loadingPrefab = loadingPrefab;
			if (s_instance._currentScene != null)
			{
				s_instance._currentScene.ShowLoading(loadingPrefab);
			}

			UIDialog.ClearAllDialogs();
			SceneServices.GetInstance().ClearAll();
			ReferenceUtil.DestroyAndClear(ref s_instance._currentScene);

			// Go to new scene.
			Application.LoadLevelAsync(sceneName);
		}


		public static void RegisterCurrent(BaseScene baseScene)
		{
			UIDialog.ClearAllDialogs();
			ReferenceUtil.DestroyAndClear(ref s_instance._currentScene);

			s_instance._currentScene = baseScene;

			if (s_instance._currentScene != null)
			{
				s_instance._currentScene.ShowLoading(s_instance._loadingPrefab);
			}

			s_instance._loadingPrefab = null;
		}
	}
}

using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

/// <summary>
/// The city half of the main scene: its root and camera are shown while the city is the active
/// view. With a loading screen up, the load is reported finished once the city is set up.
/// </summary>
public sealed class CityScene : DisposableObject
{
	private GameObject _root;
	private GameObject _camera;

	public CityScene(GameObject root, GameObject camera, GameObject scene, Material gridOverlay, ILoadingProgress progress)
	{
		_root = root;
		_camera = camera;
		if (progress != null)
		{
			progress.Target = 1f;
			UpdateManager.BeginInvoke(progress.FinishLoading);
		}
	}

	public bool Active()
	{
		return _root != null && _root.activeSelf;
	}

	public void Active(bool value)
	{
		_root.SetActive(value);
		_camera.SetActive(value);
	}

	protected override void _DisposeInternal()
	{
		_root = null;
		_camera = null;
	}
}

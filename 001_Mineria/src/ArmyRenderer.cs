using Mineria.Data;
using UnityEngine;

/// <summary>
/// The city view of a scene: the city and the camera that shows it, released with the scene.
/// </summary>
public sealed class ArmyRenderer : DisposableObject
{
	public ArmyRenderer(PlayerCity city, Camera camera)
	{
		this.city = city;
		this.camera = camera;
	}

	protected override void _DisposeInternal()
	{
		this.city = null;
		this.camera = null;
	}

	private PlayerCity city;

	private Camera camera;
}

using UnityEngine;

/// <summary>
/// Spins its object about the view axis while enabled, as a busy indicator does.
/// </summary>
public class AutoRotate : MonoBehaviour
{
	public float DegreesPerSecond = -360f;

	private void Update()
	{
		transform.localRotation = transform.localRotation * Quaternion.Euler(0f, 0f, DegreesPerSecond * Time.deltaTime);
	}
}

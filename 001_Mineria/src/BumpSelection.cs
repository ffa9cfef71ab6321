using System.Collections;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// A short bump on selection: the object grows by a fifth and settles back over the duration.
/// </summary>
public static class BumpSelection
{
	public static void ilw(GameObject view, float duration)
	{
		UpdateManager.BeginCoroutine(Bump(view.transform, view.transform.localScale, duration));
	}

	private static IEnumerator Bump(Transform target, Vector3 scale, float duration)
	{
		float elapsed = 0f;
		while (target != null && elapsed < duration)
		{
			// Up and back down: 0 at both ends, the full fifth halfway.
			float t = elapsed / duration;
			target.localScale = scale * (1f + 0.2f * Mathf.Sin(t * Mathf.PI));
			yield return null;
			elapsed += Time.deltaTime;
		}
		if (target != null)
		{
			target.localScale = scale;
		}
	}
}

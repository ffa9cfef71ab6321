using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// The object dialogs open under, set by each scene as it starts, and the history of visited
/// scenes that back navigation returns through. The many getters are the names callers use for
/// the one container.
/// </summary>
public static class DialogRoot
{
	private sealed class Visit
	{
		internal string scene;
		internal IExecutable context;
	}

	private static GameObject s_container;
	private static readonly List<Visit> s_history = new List<Visit>();

	// The map camera looks along +x/+z, 45 degrees down.
	private static readonly Vector3 s_lookAt = new Vector3(0.5f, -0.70710678f, 0.5f);

	public static Material HomelandPrototype;

	public static Material OverlayMaterial
	{
		get { return HomelandPrototype; }
	}

	public static void SetContainer(GameObject container)
	{
		s_container = container;
	}

	public static void SetRoot(GameObject root)
	{
		SetContainer(root);
	}

	/// <summary>
	/// Sets the container and records the running scene as a visit. Coming back to a scene that is
	/// already in the history drops the visits made after it.
	/// </summary>
	public static void VisitHistoryInstantiator(GameObject container)
	{
		SetContainer(container);
		string scene = Application.loadedLevelName;
		int index = s_history.FindIndex(v => v.scene == scene);
		if (index >= 0)
		{
			s_history.RemoveRange(index, s_history.Count - index);
		}
		s_history.Add(new Visit { scene = scene });
	}

	/// <summary>
	/// The context is run when back navigation returns to the latest visit, before its scene loads.
	/// </summary>
	public static void VisitHistoryInstantiator(IExecutable context)
	{
		if (s_history.Count > 0)
		{
			s_history[s_history.Count - 1].context = context;
		}
	}

	/// <summary>
	/// Leaves the running scene for the visit before it. A scene that recorded no visit returns to
	/// the latest one. With nothing to return to, nothing happens.
	/// </summary>
	public static void NavigateBack()
	{
		if (s_history.Count > 0 && s_history[s_history.Count - 1].scene == Application.loadedLevelName)
		{
			s_history.RemoveAt(s_history.Count - 1);
		}
		if (s_history.Count == 0)
		{
			return;
		}
		Visit previous = s_history[s_history.Count - 1];
		if (previous.context != null)
		{
			previous.context.Execute();
		}
		SceneManager.NavigateTo(previous.scene);
	}

	/// <summary>
	/// Dismisses the frontmost dialog as the back button would.
	/// </summary>
	public static void Dismiss()
	{
		UIDialog.HandleBackButton();
	}

	public static GameObject kiu() { return s_container; }
	public static GameObject Get() { return s_container; }
	public static GameObject GetRoot() { return s_container; }
	public static GameObject GetInstance() { return s_container; }
	public static GameObject GetCanvas() { return s_container; }
	public static GameObject GetUIRoot() { return s_container; }
	public static GameObject GetRootObject() { return s_container; }
	public static GameObject GetHost() { return s_container; }
	public static GameObject GetHud() { return s_container; }
	public static GameObject GetCamera() { return s_container; }
	public static GameObject GetForegroundContainer() { return s_container; }
	public static GameObject DialogLayer() { return s_container; }
	public static GameObject Modal() { return s_container; }

	public static Vector3 GetForwardVector() { return new Vector3(s_lookAt.x, 0f, s_lookAt.z); }
	public static Vector3 HighlightLookAtDirection() { return s_lookAt; }
	public static Vector3 ObliqueOffsetRef() { return s_lookAt; }
	public static Vector3 kis() { return s_lookAt; }
	public static Vector3 HighlightLevelOffset() { return new Vector3(0f, 1f, 0f); }

	public static Color White() { return new Color(1f, 1f, 1f); }
	public static Color Red() { return new Color(0.9f, 0.2f, 0.2f); }
	public static Color Green() { return new Color(0.3f, 0.8f, 0.3f); }
	public static Color Blue() { return new Color(0.3f, 0.55f, 0.95f); }
	public static Color Highlight() { return new Color(1f, 0.85f, 0.3f); }
	public static Color GetHighlightColor() { return Highlight(); }
	public static Color GetShortageColor() { return Red(); }
	public static Color GetWarningColor() { return new Color(1f, 0.6f, 0.2f); }
	public static Color GetAlertColor() { return Red(); }
	public static Color GetDisabledColor() { return new Color(0.5f, 0.5f, 0.5f); }
	public static Color GetNeutralColor() { return White(); }
	public static Color GetOwnedColor() { return Green(); }
	public static Color GetHomeContinentColor() { return Green(); }
	public static Color GetForeignContinentColor() { return GetWarningColor(); }
	public static Color OwnColor() { return Green(); }
	public static Color AllyColor() { return Blue(); }
	public static Color EnemyColor() { return Red(); }
	public static Color hpd() { return Blue(); }
	public static Color hpf() { return Green(); }
	public static Color hpl() { return Red(); }
	// Item rarities, lowest first.
	public static Color Common() { return White(); }
	public static Color NSR() { return Green(); }
	public static Color SR() { return Blue(); }
	public static Color SSR() { return new Color(0.7f, 0.35f, 0.9f); }
	public static Color SSSR() { return Highlight(); }
}

using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Mineria.GUI;
using Mineria.Utils;

/// <summary>
/// Extension helpers for the client. Name and tag searches are depth first, check the starting
/// object before its children, and return null when nothing matches.
/// </summary>
public static class MineriaExtensions
{
	#region UnityEngine.GameObject extensions

	#region Containment

	/// <summary>
	/// Returns true if this transform, or any of its children recursively, contains the transform specified.
	/// </summary>
	public static bool Contains(this Transform a, Transform b)
	{
		bool v = a == b;
		if (!v)
			for (int i = 0; i < a.childCount && !v; i++)
				v |= a.GetChild(i).Contains(b);
		return v;
	}

	/// <summary>
	/// Returns true if this game object, or any of its children recursively, contains the game object specified.
	/// </summary>
	public static bool Contains(this GameObject a, GameObject b)
	{
		return a.transform.Contains(b.transform);
	}

	#endregion

	#region Game Object Path Functions

	/// <summary>
	/// Converts an array of strings to a string seperated by the forward-slash character.
	/// </summary>
	public static string GameObjectPathToString(string[] a_rgPath)
	{
		StringBuilder sb = new StringBuilder();
		// Every element is prefixed with a slash, so ["Root","UI"] gives "/Root/UI" and an empty
		// array gives an empty string.
		for (int i = 0; i < a_rgPath.Length; i++)
			sb.AppendFormat("/{0}", a_rgPath[i]);
		return sb.ToString();
	}

	/// <summary>
	/// Converts a string seperated by the forward-slash character to an array of strings.
	/// </summary>
	public static string[] StringToGameObjectPath(string a_strPath)
	{
		// A leading slash produces an empty first element, so "/Root/UI" splits into three
		// entries.
		return a_strPath.Split('/');
	}


	/// <summary>
	/// Returns the game object path, an array of strings containing the path to this transform.
	/// The path will contain at least this transform's name but will
	/// contain parent names if found as well.
	/// </summary>
	public static string[] GetGameObjectPath(this Transform a_tTransform)
	{
		List<string> rgPaths = new List<string>();
		_GetGameObjectPath(a_tTransform, rgPaths);
		return rgPaths.ToArray();
	}

	/// <summary> See GetGameObjectPath(Transform) </summary>
	public static string[] GetGameObjectPath(this MonoBehaviour a_tMonoBehaviour)
	{
		return GetGameObjectPath(a_tMonoBehaviour.transform);
	}

	/// <summary> See GetGameObjectPath(Transform) </summary>
	public static string[] GetGameObjectPath(this GameObject a_tGameObject)
	{
		return GetGameObjectPath(a_tGameObject.transform);
	}

	private static void _GetGameObjectPath(Transform a_tTransform, List<string> a_rgPaths)
	{
		// Recursing before adding puts the root first, so Root/Panel/Button yields
		// ["Root","Panel","Button"].
		if (a_tTransform.parent != null)
			_GetGameObjectPath(a_tTransform.parent, a_rgPaths);
		a_rgPaths.Add(a_tTransform.name);
	}

	#endregion

	/// <summary>
	/// Sets the layer recursively for all children of this game object.
	/// </summary>
	public static void SetLayerRecursively(this GameObject a, int a_iLayer)
	{
		a.layer = a_iLayer;
		// Transform children include inactive objects, so the layer is set on the whole hierarchy
		// regardless of active state.
		for (int i = 0; i < a.transform.childCount; i++)
			a.transform.GetChild(i).gameObject.SetLayerRecursively(a_iLayer);
	}

	#region Child Searching Functions (with optional Game Object path)

	/// <summary>
	/// Returns the Transform of the first child found within the Transform's hierarchy that has the specified name.
	/// This function will also return true of the TransformName itself is a match.
	/// The method used to find the Transform is via Depth First Search.
	/// </summary>
	public static Transform FindChildByName(this Transform a, string[] a_kPath)
	{
		return a.FindChildByName(a_kPath, 0);
	}

	/// <summary>
	/// Returns the Transform of the first child found within the Transform's hierarchy that has the specified name.
	/// This function will also return true of the TransformName itself is a match.
	/// The method used to find the Transform is via Depth First Search.
	/// </summary>
	public static Transform FindChildByName(this Transform a, string[] a_kPath, int a_iIndex)
	{
		// Each segment is searched from the previous match, and that match is itself a candidate.
		// So ["A","A"] returns the first A rather than a nested one. The path needs at least one
		// element, since index 0 is read unguarded.
		Transform tChildResult = a.FindChildByName(a_kPath[a_iIndex]);
		if (tChildResult != null && a_iIndex + 1 < a_kPath.Length)
			tChildResult = tChildResult.FindChildByName(a_kPath, a_iIndex + 1);
		return tChildResult;
	}


	/// <summary>
	/// Finds the child game object within this Game Object's hierarchy matching the path specified.
	/// </summary>
	public static GameObject FindChildByName(this MonoBehaviour a, string[] a_kPath)
	{
		return a.gameObject.FindChildByName(a_kPath);
	}

	/// <summary>
	/// Finds the child game object within this Game Object's hierarchy matching the path specified.
	/// </summary>
	public static GameObject FindChildByName(this GameObject a, string[] a_kPath)
	{
		GameObject tResult = null;
		Transform tChildResult = a.transform.FindChildByName(a_kPath);
		if (tChildResult != null)
			tResult = tChildResult.gameObject;
		return tResult;
	}

	/// <summary>
	/// Returns all of the components T found within the Game Object's hierarchy,
	/// including itself.
	/// </summary>
	public static List<T> GetAllComponents<T>(this GameObject a)
		where T : Component
	{
		List<T> rgComponents = new List<T>();
		// GetComponentsInChildren with a type and no flag skips inactive descendants.
		Component[] rgComps = a.GetComponents(typeof(T));
		if (rgComps != null)
			for (int i = 0; i < rgComps.Length; i++)
				rgComponents.Add(rgComps[i] as T);
		rgComps = a.GetComponentsInChildren(typeof(T));
		if (rgComps != null)
			for (int i = 0; i < rgComps.Length; i++)
				if (rgComps[i].gameObject != a)
					rgComponents.Add(rgComps[i] as T);
		return rgComponents;
	}

	/// <summary>
	/// Returns all of the components T found within the MonoBehaviour's Game Object hierarchy,
	/// including itself.
	/// </summary>
	public static List<T> GetAllComponents<T>(this MonoBehaviour a)
		where T : Component
	{
		return a.gameObject.GetAllComponents<T>();
	}

	/// <summary>
	/// Finds the child game object's Component T within this MonoBehaviours' hierarchy,
	/// including this MonoBehaviour if it matches the path specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByName<T>(this MonoBehaviour a, string[] a_kPath)
		where T : Component
	{
		return a.gameObject.FindChildComponentByName<T>(a_kPath);
	}

	/// <summary>
	/// Finds the child game object's Component T within this Game Object's hierarchy,
	/// including itself if it matches the path specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByName<T>(this GameObject a, string[] a_kPath)
		where T : Component
	{
		T t = null;
		Transform tChildResult = a.transform.FindChildByName(a_kPath);
		// Only the first transform matching the name is checked for T; if it lacks the component
		// the result is null, even when a later match has it.
		if (tChildResult != null)
			t = tChildResult.gameObject.GetComponent<T>();
		return t;
	}


	/// <summary>
	/// Returns the Transform of the first child found within the Transform's hierarchy that has the specified name.
	/// This function will also return true of the name of the transform itself is a match.
	/// The method used to find the Transform is via Depth First Search.
	/// </summary>
	public static Transform FindChildByName(this Transform a, string a_strName)
	{
		if (a.name == a_strName)
			return a;
		for (int i = 0; i < a.childCount; i++)
		{
			Transform tChildResult = a.GetChild(i).FindChildByName(a_strName);
			if (tChildResult != null)
				return tChildResult;
		}
		return null;
	}

	/// <summary>
	/// Returns the Transform of the first child found within the Transform's hierarchy that has the specified tag.
	/// This function will also return true of the tag of the transform itself is a match.
	/// The method used to find the Transform is via Depth First Search.
	/// </summary>
	public static Transform FindChildByTag(this Transform a, string a_strTag)
	{
		if (a.tag == a_strTag)
			return a;
		for (int i = 0; i < a.childCount; i++)
		{
			Transform tChildResult = a.GetChild(i).FindChildByTag(a_strTag);
			if (tChildResult != null)
				return tChildResult;
		}
		return null;
	}


	/// <summary>
	/// Finds the child Game Object game object within this MonoBehaviours' hierarchy,
	/// including itself if it matches the tag specified.
	/// </summary>
	public static GameObject FindChildByTag(this MonoBehaviour a, string a_strTag)
	{
		return a.gameObject.FindChildByTag(a_strTag);
	}

	/// <summary>
	/// Finds the child Game Object game object within this GameObjects' hierarchy,
	/// including itself if it matches the tag specified.
	/// </summary>
	public static GameObject FindChildByTag(this GameObject a, string a_strTag)
	{
		GameObject tResult = null;
		Transform tChildResult = a.transform.FindChildByTag(a_strTag);
		if (tChildResult != null)
			tResult = tChildResult.gameObject;
		return tResult;
	}

	/// <summary>
	/// Finds the child Game Object's Component T game object within this MonoBehaviour's hierarchy,
	/// including itself if it matches the tag specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByTag<T>(this MonoBehaviour a, string a_strTag)
		where T : Component
	{
		return a.gameObject.FindChildComponentByTag<T>(a_strTag);
	}

	/// <summary>
	/// Finds the child Game Object's Component T game object within this GameObject's hierarchy,
	/// including itself if it matches the tag specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByTag<T>(this GameObject a, string a_strTag)
		where T : Component
	{
		T t = null;
		Transform tChildResult = a.transform.FindChildByTag(a_strTag);
		if (tChildResult != null)
			t = tChildResult.gameObject.GetComponent<T>();
		return t;
	}


	/// <summary>
	/// Finds the child Game Object game object within this MonoBehaviours' hierarchy,
	/// including itself if it matches the name specified.
	/// </summary>
	public static GameObject FindChildByName(this MonoBehaviour a, string a_strName)
	{
		return a.gameObject.FindChildByName(a_strName);
	}

	/// <summary>
	/// Finds the child Game Object game object within this Game Object's hierarchy,
	/// including itself if it matches the name specified.
	/// </summary>
	public static GameObject FindChildByName(this GameObject a, string a_strName)
	{
		GameObject tResult = null;
		Transform tChildResult = a.transform.FindChildByName(a_strName);
		if (tChildResult != null)
			tResult = tChildResult.gameObject;
		return tResult;
	}

	/// <summary>
	/// Finds the child Game Object's Component T game object within this MonoBehaviour's hierarchy,
	/// including itself if it matches the name specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByName<T>(this MonoBehaviour a, string a_strName)
		where T : Component
	{
		return a.gameObject.FindChildComponentByName<T>(a_strName);
	}

	/// <summary>
	/// Finds the child Game Object's Component T game object within this Game Object's hierarchy,
	/// including itself if it matches the name specified and contains the component T.
	/// </summary>
	public static T FindChildComponentByName<T>(this GameObject a, string a_strName)
		where T : Component
	{
		T t = null;
		Transform tChildResult = a.transform.FindChildByName(a_strName);
		if (tChildResult != null)
			t = tChildResult.gameObject.GetComponent<T>();
		return t;
	}

	#endregion

	#region Shortened Child Searching Functions

	/// <summary>
	/// Returns the Child Game Object with a name matching the a_strName param.
	/// Shortened form of the FindChildByName function.
	/// </summary>
	public static GameObject GetChild(this GameObject a, string a_strName)
	{
		return a.FindChildByName(a_strName);
	}

	/// <summary>
	/// Returns the Child Game Object matching the a_kPath param.
	/// Shortened form of the FindChildByName function.
	/// </summary>
	public static GameObject GetChild(this GameObject a, string[] a_kPath)
	{
		return a.FindChildByName(a_kPath);
	}

	/// <summary>
	/// Returns the Child Game Object matching the a_kPath param.
	/// Shortened form of the FindChildByName function.
	/// </summary>
	public static GameObject GetChild(this GameObject a, params object[] a_kPath)
	{
		// Each element is converted with ToString, so numbers can name children, as in
		// GetChild("Row", 3). A null element throws.
		string[] rgPath = new string[a_kPath.Length];
		for (int i = 0; i < a_kPath.Length; i++)
			rgPath[i] = a_kPath[i].ToString();
		return a.GetChild(rgPath);
	}

	/// <summary>
	/// Returns the Child Game Object matching the a_kPath param.
	/// Shortened form of the FindChildByName function.
	/// </summary>
	public static GameObject GetChild(this MonoBehaviour a, params object[] a_kPath)
	{
		return a.gameObject.GetChild(a_kPath);
	}

	/// <summary>
	/// Returns the Child Game Object Component T with a name
	/// matching the a_strName param.
	/// Shortened form of the FindChildComponentByName function.
	/// </summary>
	public static T GetChild<T>(this GameObject a, string a_strName)
		where T : Component
	{
		return a.FindChildComponentByName<T>(a_strName);
	}

	/// <summary>
	/// Returns the Child Game Object Component T with a name
	/// matching the a_kPath param.
	/// Shortened form of the FindChildComponentByName function.
	/// </summary>
	public static T GetChild<T>(this GameObject a, string[] a_kPath)
		where T : Component
	{
		return a.FindChildComponentByName<T>(a_kPath);
	}

	/// <summary>
	/// Returns the Child Game Object Component T with a name
	/// matching the a_kPath param.
	/// Shortened form of the FindChildComponentByName function.
	/// </summary>
	public static T GetChild<T>(this GameObject a, params object[] a_kPath)
		where T : Component
	{
		string[] rgPath = new string[a_kPath.Length];
		for (int i = 0; i < a_kPath.Length; i++)
			rgPath[i] = a_kPath[i].ToString();
		return a.GetChild<T>(rgPath);
	}

	/// <summary>
	/// Returns the Child Game Object Component T with a name
	/// matching the a_kPath param.
	/// Shortened form of the FindChildComponentByName function.
	/// </summary>
	public static T GetChild<T>(this MonoBehaviour a, params object[] a_kPath)
		where T : Component
	{
		return a.gameObject.GetChild<T>(a_kPath);
	}

	#endregion

	#region Shortened Child UI Searching Functions

	/// <summary>
	/// Finds a child UILabel Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UILabel GetLabel(this GameObject a, string a_strName)
	{
		return a.GetChild<UILabel>(a_strName);
	}

	/// <summary>
	/// Finds a child UILabel Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UILabel GetLabel(this GameObject a, string[] a_kPath)
	{
		return a.GetChild<UILabel>(a_kPath);
	}

	/// <summary>
	/// Finds a child UILabel Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UILabel GetLabel(this GameObject a, params object[] a_kPath)
	{
		return a.GetChild<UILabel>(a_kPath);
	}

	/// <summary>
	/// Finds a child UISprite Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UISprite GetSprite(this GameObject a, string a_strName)
	{
		return a.GetChild<UISprite>(a_strName);
	}

	/// <summary>
	/// Finds a child UISprite Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UISprite GetSprite(this GameObject a, string[] a_kPath)
	{
		return a.GetChild<UISprite>(a_kPath);
	}

	/// <summary>
	/// Finds a child UISprite Component in this GameObjects hierarchy, matching the supplied path.
	/// </summary>
	public static UISprite GetSprite(this GameObject a, params object[] a_kPath)
	{
		return a.GetChild<UISprite>(a_kPath);
	}

	#endregion

	#region UI

	/// <summary>
	/// Makes the sprite's width and height equal to the exact size so that
	/// one screen pixel is exactly one texture pixel.
	/// </summary>
	public static void MakePixelPerfect(this GameObject o)
	{
		o.transform.MakePixelPerfect();
	}

	/// <summary>
	/// Makes the sprite's width and height equal to the exact size so that
	/// one screen pixel is exactly one texture pixel.
	/// </summary>
	public static void MakePixelPerfect(this Transform o)
	{
		UISprite s = o.GetComponent<UISprite>();
		if (s != null)
			s.MakePixelPerfect();
		// Recurses through every descendant, not only the root, resizing each UISprite found.
		for (int i = 0; i < o.transform.childCount; i++)
			o.transform.GetChild(i).MakePixelPerfect();
	}

	/// <summary>
	/// Convenience method that finds UIWidget component and changes the width and height.
	/// </summary>
	/// <param name="go">The game object</param>
	/// <param name="x">new width</param>
	/// <param name="y">new height</param>
	public static void SetWidgetSize(this GameObject go, int x, int y)
	{
		UIWidget widget = go.GetComponent<UIWidget>();
		// Does nothing when the object has no UIWidget.
		if (widget != null)
		{
			widget.width = x;
			widget.height = y;
		}
	}

	/// <summary>
	/// Fades the game object in.
	/// </summary>
	public static void FadeIn(this GameObject go)
	{
		// Unity's bool conversion is false for both null and destroyed objects, so the tween is
		// skipped for either. Alpha reaches 1 over 0.2 seconds.
		if (go)
			TweenAlpha.Begin(go, 0.2f, 1);
	}

	/// <summary>
	/// Fades the game object out.
	/// </summary>
	public static void FadeOut(this GameObject go)
	{
		// Same guard as FadeIn; alpha reaches 0 over 0.2 seconds.
		if (go)
			TweenAlpha.Begin(go, 0.2f, 0);
	}

	/// <summary>
	/// Switches the game object to or from the grayscale atlas.
	/// </summary>
	public static void Grayscale(this GameObject go, bool bGrayscale = true)
	{
		if (bGrayscale)
			AtlasSwitcher.SetGrayscaleAtals(go);
		else
			AtlasSwitcher.ClearGrayscaleAtlas(go);
	}

	public static bool IsGrayscaled(this UISprite sprite)
	{
		// Grayscale state is read only from the atlas name suffix, so the sprite must have an
		// atlas assigned.
		return sprite.atlas.name.EndsWith(AtlasSwitcher.GrayscaleAtlasPostfix);
	}

	#endregion

	/// <summary>
	/// Returns true if a and b, Unity Rect components, overlap.
	/// This method does not account for negative Rect dimensions.
	/// </summary>
	public static bool IsOverlapped(this Rect a, Rect b)
	{
		// Strict comparisons mean rectangles that only share an edge do not overlap: a.xMax of 10
		// against b.xMin of 10 returns false.
		return !(a.xMax <= b.xMin || a.xMin >= b.xMax || a.yMax <= b.yMin || a.yMin >= b.yMax);
	}

	/// <summary> Removes all Components T from the GameObject </summary>
	public static void RemoveComponents<T> (this GameObject o) where T : Component
	{
		T[] rgScripts = o.GetComponents<T>();
		foreach (T t in rgScripts)
			GameObject.Destroy(t);
	}

	/// <summary> Same as UIEventListener.Get(Game Object) but available as an extension method. </summary>
	public static UIEventListener GetEventListener(this GameObject o)
	{
		// NGUI's UIEventListener.Get adds a listener component when none exists, so calling it has
		// a side effect on the object.
		return UIEventListener.Get(o);
	}

	/// <summary>
	/// Same as UIEventListener.Get(Game Object) but available as an extension method.
	/// Uses a path to find the game object to get the component of.
	/// </summary>
	public static UIEventListener GetEventListener(this GameObject o, string a_strPath)
	{
		// The name is searched depth first from o, o itself included.
		return FindChildByName(o, a_strPath).GetEventListener();
	}

	/// <summary> Same as UIEventListener.Get(Game Object) but available as an extension method. </summary>
	public static UIEventListener GetEventListener(this MonoBehaviour o)
	{
		return UIEventListener.Get(o.gameObject);
	}

	/// <summary>
	/// Same as UIEventListener.Get(Game Object) but available as an extension method.
	/// Uses a path to find the game object to get the component of.
	/// </summary>
	public static UIEventListener GetEventListener(this MonoBehaviour o, string a_strPath)
	{
		return o.gameObject.GetEventListener(a_strPath);
	}

	public static void EnableParticleEffect(this GameObject a)
	{
		List<ParticleSystem> rgParticles = a.GetAllComponents<ParticleSystem>();
		for (int i = 0; i < rgParticles.Count; i++)
			rgParticles[i].Play(true);
		List<TrailRenderer> rgTrails = a.GetAllComponents<TrailRenderer>();
		for (int i = 0; i < rgTrails.Count; i++)
		{
			TrailRenderer tr = rgTrails[i];
			GameObject go = tr.gameObject;
			// Each iteration declares its own tr, so every delayed callback clears and enables
			// its own trail 0.2 seconds later.
			UpdateManager.BeginInvoke(() =>
			{
				tr.ClearTrail();
				tr.enabled = true;
			}, 0.2f);
		}
	}

	public static void DisableParticleEffect(this GameObject a)
	{
		List<ParticleSystem> rgParticles = a.GetAllComponents<ParticleSystem>();
		for (int i = 0; i < rgParticles.Count; i++)
		{
			// Stop alone lets live particles finish their lifetime; Clear afterwards removes them
			// at once, and running it after Stop keeps new emissions from refilling the system.
			rgParticles[i].Stop(true);
			rgParticles[i].Clear(true);
		}

		List<TrailRenderer> rgTrails = a.GetAllComponents<TrailRenderer>();
		for (int i = 0; i < rgTrails.Count; i++)
			rgTrails[i].enabled = false;
	}

	public static Renderer GetTopLevelRenderer(this GameObject a)
	{
		Renderer r = a.renderer;
		// The loop body is empty: the increment assigns the search result of child i before moving
		// on, and the condition stops at the first non-null renderer. The object's own renderer
		// wins, then children in depth-first order.
		for (int i = 0; i < a.transform.childCount && r == null; r = a.transform.GetChild(i).gameObject.GetTopLevelRenderer(), i++) ;
		return r;
	}

	/// <summary> Returns the Rendered Bounds of this game object and all of its renderer children recursively. </summary>
	public static Bounds GetOutermostRendererBounds(this GameObject a)
	{
		// A node without a renderer still contributes its position as a zero-size box, so empty
		// transforms can stretch the result. A renderer-less root at the origin with a unit cube
		// child at (5,0,0) gives x from 0 to 5.5.
		Bounds b = (a.renderer != null) ? a.renderer.bounds : new Bounds(a.transform.position, Vector3.zero);
		for (int i = 0; i < a.transform.childCount; i++)
			b.Encapsulate(a.transform.GetChild(i).gameObject.GetOutermostRendererBounds());
		return b;
	}

	#endregion

	/// <summary> Returns a value representing the distance from this Vector to a Rectangle. </summary>
	public static float DistanceToRect (this Vector2 v, Rect r)
	{
		float fDist = 0;
		// The plane is split into nine regions around the rectangle: corner regions use the
		// distance to the nearest corner, side regions the distance along one axis, and the inside
		// gives 0. For a rect at (0,0) size 10x10, the point (13,14) gives 5 and (-2,5) gives 2.
		if (v.x < r.xMin)
		{
			if (v.y < r.yMin)
				fDist = Vector2.Distance(v, new Vector2(r.xMin, r.yMin));
			else if (v.y < r.yMax)
				fDist = (r.xMin - v.x);
			else
				fDist = Vector2.Distance(v, new Vector2(r.xMin, r.yMax));
		}
		else if (v.x < r.xMax)
		{
			if (v.y < r.yMin)
				fDist = (r.yMin - v.y);
			else if (v.y < r.yMax)
				fDist = 0;
			else
				fDist = (v.y - r.yMax);
		}
		else
		{
			if (v.y < r.yMin)
				fDist = Vector2.Distance(v, new Vector2(r.xMax, r.yMin));
			else if (v.y < r.yMax)
				fDist = (v.x - r.xMax);
			else
				fDist = Vector2.Distance(v, new Vector2(r.xMax, r.yMax));
		}
		return fDist;
	}

	/// <summary>
	/// Rotation is defined as <-180, 180] and this
	/// method is required for some angle calculations.
	/// Here we convert the value to fit these requirements.
	/// </summary>
	public static float RegulateAngle(this float a_fAngle)
	{
		// Applies at most one 360-degree shift, so the result lands in range only for inputs
		// within [-540, 540]; for example 270 becomes -90 and -190 becomes 170.
		if (Mathf.Abs(a_fAngle) > 180)
			a_fAngle -= 360 * Mathf.Sign(a_fAngle);
		return a_fAngle;
	}

	public static bool IsWithin(this float a, float kMin, float kMax)
	{
		// Both ends are inclusive.
		return kMin <= a && a <= kMax;
	}

	public static Vector3 RegulateAngle(this Vector3 a_vAngle)
	{
		return new Vector3(RegulateAngle(a_vAngle.x), RegulateAngle(a_vAngle.y), RegulateAngle(a_vAngle.z));
	}


	/// <summary>
	/// Schedules a delegate to be invoked on the next frame.
	/// </summary>
	public static void BeginInvoke(this MonoBehaviour mb, Action callback)
	{
		UpdateManager.BeginInvoke(callback);
	}

	/// <summary>
	/// Schedules a delegate to be invoked after a delay.
	/// </summary>
	public static void BeginInvoke(this MonoBehaviour mb, Action callback, float delay)
	{
		UpdateManager.BeginInvoke(callback, delay);
	}

	#region Integer extension methods

	static KeyValuePair<int, string>[] s_rgRomanNumbers = new KeyValuePair<int, string>[]
	{
		new KeyValuePair<int,string>(1000, "M"),
		new KeyValuePair<int,string> (900, "CM"),
		new KeyValuePair<int,string> (500, "D"),
		new KeyValuePair<int,string> (400, "CD"),
		new KeyValuePair<int,string> (100, "C"),
		new KeyValuePair<int,string> (90, "XC"),
		new KeyValuePair<int,string> (50, "L"),
		new KeyValuePair<int,string> (40, "XL"),
		new KeyValuePair<int,string> (10, "X"),
		new KeyValuePair<int,string> (9, "IX"),
		new KeyValuePair<int,string> (5, "V"),
		new KeyValuePair<int,string> (4, "IV"),
		new KeyValuePair<int,string> (1, "I")
	};
	
	public static string ToRomanString(this int value)
	{
		StringBuilder rtn = new StringBuilder(5);
		// Greedy over the table, which must stay in descending order with the subtractive pairs in
		// place. For example 1994 becomes M, CM, XC, IV, giving MCMXCIV; zero or negative input
		// yields an empty string.
		foreach (var rn in s_rgRomanNumbers)
			while (value >= rn.Key)
			{
				value -= rn.Key;
				rtn.Append(rn.Value);
			}
		return rtn.ToString();
	}

	//returns a hexadecimal representation (text) of the passed in byte array
	public static string ToHexString(this byte[] data)
	{
		StringBuilder hex = new StringBuilder();
		if (data != null)
		{
			// Output is the length in brackets followed by unpadded uppercase bytes, so {0x0A,
			// 0xFF} gives "[(2)A,FF]".
			hex.Append(string.Format("[({0})", data.Length));
			for (int i = 0; i < data.Length; i++)
			{
				if (i > 0)
					hex.Append(',');
				hex.Append(data[i].ToString("X"));
			}
			hex.Append("]");
		}
		else
			hex.Append("null");
		return hex.ToString();
	}

	public static string LimitLengthTo(this string s, int l)
	{
		// The floor of 4 keeps at least one character before the ellipsis. "Hello world" limited
		// to 8 gives "Hello..." and "abcdef" limited to 2 gives "a...".
		l = Math.Max(4, l);
		if (s.Length > l)
			s = s.Substring(0, l - 3) + "...";
		return s;
	}

	public static string ToJson(this object o)
	{
		return fastJSON.JSON.ToJson(o);
	}

	public static bool IsEven(this int n)
	{
		// Checking the low bit also works for negatives in two's complement, so -3 is odd.
		return (n & 1) == 0;
	}

	public static bool IsOdd(this int n)
	{
		return !n.IsEven();
	}

	public static int SnapTo(this int n, bool isEven)
	{
		// Always rounds upward: 7 snapped to even gives 8 and 4 snapped to odd gives 5.
		// int.MaxValue snapped to even wraps to int.MinValue in unchecked arithmetic.
		return n.IsEven() != isEven ? n + 1 : n;
	}

	#endregion
}

/// <summary>
/// Starts with nothing played, nothing scheduled and no acting variation.
/// </summary>
[SerializeField]
public class PlaySoundResult
{
	public PlaySoundResult()
	{
		SoundPlayed = false;
		SoundScheduled = false;
		ActingVariation = null;
	}

	public bool SoundPlayed { get; set; }

	public bool SoundScheduled { get; set; }

	public SoundGroupVariation ActingVariation { get; set; }
}

// Stand-in for NGUI's helpers NGUITools and NGUIMath.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	// Sizes the box collider to the widget's rectangle.
	public static void UpdateWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		// Without a UIWidget on go, this stub leaves the collider unchanged, whereas NGUI then
		// sizes it to the bounds of the widgets below go.
		if (box == null || w == null) return;
		Vector3 bl, tr;
		w.GetLocalCorners(out bl, out tr);
		box.center = (bl + tr) * 0.5f;
		box.size = new Vector3(tr.x - bl.x, tr.y - bl.y, 0f);
	}

	// The rects under go find their anchor targets again.
	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>())
			rect.ResetAnchors();
	}
}

public static class NGUIMath
{
	// The box around the active widgets under content, in relativeTo's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool found = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Vector3 bl, tr;
			w.GetLocalCorners(out bl, out tr);
			Vector3[] corners = { bl, tr, new Vector3(bl.x, tr.y, 0f), new Vector3(tr.x, bl.y, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(c));
				if (!found) b = new Bounds(p, Vector3.zero);
				else b.Encapsulate(p);
				found = true;
			}
		}
		return b;
	}
}

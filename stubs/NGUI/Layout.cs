// Stand-in for NGUI's layout parts (UIPanel, UIScrollView, UIDragScrollView, UIGrid, UIRoot,
// UIAtlas): clip regions, scrolling and grid placement are worked out for real. Nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	public int depth;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	float mAlpha = 1f;

	internal override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; }
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	// The clip size; an unclipped panel sees the whole screen in its UIRoot's units.
	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0f || baseClipRegion.w > 0f) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float adjust = root != null ? (float)root.manualHeight / Screen.height : 1f;
		return new Vector2(Screen.width * adjust, Screen.height * adjust);
	}

	// Bottom-left, top-left, top-right, bottom-right of the clip region.
	public Vector3[] worldCorners
	{
		get
		{
			Vector3 bl, tr;
			GetLocalCorners(out bl, out tr);
			return new Vector3[] { transform.TransformPoint(bl), transform.TransformPoint(new Vector3(bl.x, tr.y, 0f)), transform.TransformPoint(tr), transform.TransformPoint(new Vector3(tr.x, bl.y, 0f)) };
		}
	}

	internal override void GetLocalCorners(out Vector3 bl, out Vector3 tr)
	{
		Vector2 size = GetViewSize();
		float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
		bl = new Vector3(cx - size.x / 2f, cy - size.y / 2f, 0f);
		tr = new Vector3(cx + size.x / 2f, cy + size.y / 2f, 0f);
	}

	internal override void OnAnchor(float left, float bottom, float right, float top)
	{
		Vector3 pos = transform.localPosition;
		Vector3 bl, tr;
		GetLocalCorners(out bl, out tr);
		if (float.IsNaN(left)) left = pos.x + bl.x;
		if (float.IsNaN(right)) right = pos.x + tr.x;
		if (float.IsNaN(bottom)) bottom = pos.y + bl.y;
		if (float.IsNaN(top)) top = pos.y + tr.y;
		baseClipRegion = new Vector4((left + right) / 2f - pos.x - clipOffset.x, (bottom + top) / 2f - pos.y - clipOffset.y, right - left, top - bottom);
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	// Layout files can't set it: a scroll view of one scrolls down, as the game's lists do.
	public Movement movement = Movement.Vertical;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// Moves the content by relative while the clip region stays where it is on screen.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	// Brings the content's start (top, or left) to the start of the clip region.
	public void ResetPosition()
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		Vector3 clipMin, clipMax;
		panel.GetLocalCorners(out clipMin, out clipMax);
		if (movement == Movement.Vertical) MoveRelative(new Vector3(0f, clipMax.y - b.max.y, 0f));
		else MoveRelative(new Vector3(clipMin.x - b.min.x, 0f, 0f));
	}

	// Content larger than the clip region may not leave a gap at either end; smaller content
	// keeps to the start.
	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		Vector3 clipMin, clipMax;
		panel.GetLocalCorners(out clipMin, out clipMax);
		Vector3 offset = Vector3.zero;
		if (movement == Movement.Vertical)
			offset.y = Constrain(b.min.y, b.max.y, clipMin.y, clipMax.y, false);
		else
			offset.x = Constrain(b.min.x, b.max.x, clipMin.x, clipMax.x, true);
		if (offset.x == 0f && offset.y == 0f) return false;
		MoveRelative(offset);
		return true;
	}

	static float Constrain(float min, float max, float clipMin, float clipMax, bool startAtMin)
	{
		if (max - min > clipMax - clipMin)
		{
			if (min > clipMin) return clipMin - min;
			if (max < clipMax) return clipMax - max;
			return 0f;
		}
		return startAtMin ? clipMin - min : clipMax - max;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnDrag(Vector2 delta)
	{
		if (scrollView == null) return;
		bool vertical = scrollView.movement == UIScrollView.Movement.Vertical;
		scrollView.MoveRelative(new Vector3(vertical ? 0f : delta.x, vertical ? delta.y : 0f, 0f));
		scrollView.RestrictWithinBounds(true);
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;

	// Active children go left to right, a new row every maxPerLine (0: one row).
	public void Reposition()
	{
		int x = 0, y = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { FixedSizeOnMobiles }

	public Scaling scalingStyle;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;

	// Widgets hold no drawn state here, so there is nothing to rebuild.
	public void MarkAsChanged()
	{
	}
}

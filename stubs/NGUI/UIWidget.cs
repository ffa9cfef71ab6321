// Stand-in for NGUI's widgets (UIWidget, UIBasicSprite, UISprite, UITexture, UI2DSprite): they hold
// size, pivot, depth and colour, and are placed by their anchors. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	/// <summary>
	/// A settable field here; NGUI derives it from the pivot and has no setter.
	/// </summary>
	public Vector2 pivotOffset = new Vector2(0.5f, 0.5f);
	public bool autoResizeBoxCollider;
	public int depth;
	public Color color = Color.white;

	protected int mWidth = 100;
	protected int mHeight = 100;

	public virtual int width
	{
		get { return mWidth; }
		// Any value is kept, zero and negatives too; NGUI raises a width or height below the
		// minimum (2 for a plain widget) to that minimum.
		set { mWidth = value; if (autoResizeBoxCollider) NGUITools.UpdateWidgetCollider(gameObject); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = value; if (autoResizeBoxCollider) NGUITools.UpdateWidgetCollider(gameObject); }
	}

	internal override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	// Whole-pixel position and unit scale; sizes come from the image where the widget has one.
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), 1f);
	}

	internal override void GetLocalCorners(out Vector3 bl, out Vector3 tr)
	{
		bl = new Vector3(-pivotOffset.x * mWidth, -pivotOffset.y * mHeight, 0f);
		tr = new Vector3(bl.x + mWidth, bl.y + mHeight, 0f);
	}

	internal override void OnAnchor(float left, float bottom, float right, float top)
	{
		Vector3 pos = transform.localPosition;
		Vector3 scale = transform.localScale;
		float w = mWidth * scale.x, h = mHeight * scale.y;
		float l = pos.x - pivotOffset.x * w, b = pos.y - pivotOffset.y * h;
		if (float.IsNaN(left)) left = l;
		if (float.IsNaN(right)) right = l + w;
		if (float.IsNaN(bottom)) bottom = b;
		if (float.IsNaN(top)) top = b + h;
		transform.localPosition = new Vector3(left + (right - left) * pivotOffset.x, bottom + (top - bottom) * pivotOffset.y, pos.z);
		width = Mathf.RoundToInt((right - left) / scale.x);
		height = Mathf.RoundToInt((top - bottom) / scale.y);
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically }
	public enum Type { Simple }

	public Flip flip;
	public Type type;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Material material;
	public Texture mainTexture;

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mainTexture == null) return;
		width = mainTexture.width;
		height = mainTexture.height;
	}
}

public class UI2DSprite : UIBasicSprite
{
}

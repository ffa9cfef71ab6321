// Stand-in for NGUI's UIRect (the base of widgets and panels): anchors place and size the rect
// from their targets' rectangles, worked out in the parent's space. Nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
		internal UIRect rect;

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public enum AnchorUpdate { OnEnable, OnUpdate }

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	internal abstract float alpha { get; set; }

	// Corners (bottom-left, top-right) in this rect's own local space.
	internal abstract void GetLocalCorners(out Vector3 bl, out Vector3 tr);

	// Called with the sides wanted in the parent's space; NaN where the side has no anchor.
	internal abstract void OnAnchor(float left, float bottom, float right, float top);

	public void ResetAnchors()
	{
		foreach (AnchorPoint a in new AnchorPoint[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor })
			a.rect = a.target != null ? a.target.GetComponent<UIRect>() : null;
	}

	public void UpdateAnchors()
	{
		if (isAnchored)
			OnAnchor(Side(leftAnchor, true), Side(bottomAnchor, false), Side(rightAnchor, true), Side(topAnchor, false));
	}

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	float Side(AnchorPoint a, bool horizontal)
	{
		if (a.target == null) return float.NaN;
		UIRect r = a.rect != null && a.rect.transform == a.target ? a.rect : a.target.GetComponent<UIRect>();
		Vector3 lo = a.target.position, hi = lo;
		if (r != null)
		{
			r.GetLocalCorners(out lo, out hi);
			lo = a.target.TransformPoint(lo);
			hi = a.target.TransformPoint(hi);
		}
		Transform parent = transform.parent;
		if (parent != null)
		{
			lo = parent.InverseTransformPoint(lo);
			hi = parent.InverseTransformPoint(hi);
		}
		float from = horizontal ? lo.x : lo.y, to = horizontal ? hi.x : hi.y;
		return from + (to - from) * a.relative + a.absolute;
	}

	protected virtual void Start()
	{
		ResetAndUpdateAnchors();
	}

	protected virtual void Update()
	{
		if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
	}
}

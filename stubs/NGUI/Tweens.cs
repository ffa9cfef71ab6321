// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenAlpha, TweenScale, TweenRotation):
// driven by the frame loop (Update), each reaches its end value once the duration has passed,
// then calls its finished callbacks and turns itself off.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseInOut }

	public Method method;
	public float duration = 1f;

	float mStart = -1f;
	List<EventDelegate> mFinished = new List<EventDelegate>();

	public void AddOnFinished(EventDelegate.Callback del)
	{
		mFinished.Add(new EventDelegate(del));
	}

	protected abstract void OnUpdate(float factor);

	protected void Restart()
	{
		mStart = -1f;
		mFinished.Clear();
		enabled = true;
	}

	protected virtual void Update()
	{
		if (mStart < 0f) mStart = Time.time;
		// A duration of zero or less gives factor 1 at the first Update, a frame later; NGUI's
		// Begin with such a duration sets the end value at once and turns the tween off.
		float factor = duration > 0f ? Mathf.Clamp01((Time.time - mStart) / duration) : 1f;
		// EaseInOut here is the smoothstep curve 3f²−2f³, while NGUI uses factor −
		// sin(2π·factor)/(2π).
		if (method == Method.EaseInOut) factor = factor * factor * (3f - 2f * factor);
		OnUpdate(factor);
		if (factor >= 1f)
		{
			enabled = false;
			mStart = -1f;
			EventDelegate.Execute(mFinished);
		}
	}

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.duration = duration;
		tween.method = Method.Linear;
		tween.Restart();
		return tween;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = from + (to - from) * factor;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Begin<TweenPosition>(go, duration);
		tween.from = go.transform.localPosition;
		tween.to = pos;
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localScale = from + (to - from) * factor;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Begin<TweenScale>(go, duration);
		tween.from = go.transform.localScale;
		tween.to = scale;
		return tween;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localRotation = Quaternion.Euler(from + (to - from) * factor);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation tween = Begin<TweenRotation>(go, duration);
		tween.from = go.transform.localRotation.eulerAngles;
		tween.to = rot.eulerAngles;
		return tween;
	}
}

// Fades the widget or panel on the object.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect != null) rect.alpha = from + (to - from) * factor;
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = Begin<TweenAlpha>(go, duration);
		UIRect rect = go.GetComponent<UIRect>();
		tween.from = rect != null ? rect.alpha : 1f;
		tween.to = alpha;
		return tween;
	}
}

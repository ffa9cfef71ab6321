// Stand-in for NGUI's event parts (UIEventListener, EventDelegate, UIButton, UIInput, UIProgressBar,
// UISlider). Clicks and presses arrive as the OnClick/OnPress messages that UICamera sends to the
// object under the pointer (GameObject.SendMessage), typed text through UIInput.value, where a
// new line is the Enter key: the text before it is kept and the input gets OnSubmit.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public VoidDelegate onDoubleClick;
	public VoidDelegate onSubmit;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	internal static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
			if (del.mCallback != null) del.mCallback();
	}
}

public class UIButton : MonoBehaviour
{
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	string mNormalSprite;
	bool mEnabled = true;

	public string normalSprite
	{
		get
		{
			UISprite sprite = GetComponent<UISprite>();
			return mNormalSprite ?? (sprite != null ? sprite.spriteName : null);
		}
		set { mNormalSprite = value; if (mEnabled) SetSprite(value); }
	}

	// A disabled button turns its collider off, so the pointer no longer reaches it.
	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			string normal = normalSprite;
			mEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetSprite(value ? normal : disabledSprite);
		}
	}

	void OnPress(bool isPressed)
	{
		if (mEnabled) SetSprite(isPressed ? pressedSprite : normalSprite);
	}

	void SetSprite(string name)
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(name)) sprite.spriteName = name;
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public UILabel label;
	public int characterLimit;
	public OnValidate onValidate;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = "";

	// The label that the editor links to an input is its own child label; a layout file can't
	// link it.
	void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
	}

	// Each character passes onValidate and the character limit, as typed text does.
	public string value
	{
		get { return mValue; }
		set
		{
			StringBuilder sb = new StringBuilder();
			string typed = value ?? "";
			int enter = typed.IndexOf('\n');
			foreach (char c in enter < 0 ? typed : typed.Substring(0, enter))
			{
				if (characterLimit > 0 && sb.Length >= characterLimit) break;
				char ch = onValidate != null ? onValidate(sb.ToString(), sb.Length, c) : c;
				if (ch != 0) sb.Append(ch);
			}
			string v = sb.ToString();
			if (v != mValue)
			{
				mValue = v;
				if (label != null) label.text = v;
				EventDelegate.Execute(onChange);
			}
			if (enter >= 0) gameObject.SendMessage("OnSubmit", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (isSelected) UICamera.selectedObject = null;
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar
{
}

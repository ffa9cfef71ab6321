using System;
using UnityEngine;
using Mineria.GUI;

/// <summary>
/// A small popup window of buttons under a header, placed beside the rectangle it was opened
/// from. Subclasses build the buttons, set the header and then arrange the window.
/// </summary>
public class DialogBase3 : UIDialog
{
	public enum ButtonLayout
	{
		Default,
		Horizontal,
		Vertical,
		Up,
		Upper,
		Left,
		BOTTOM
	}

	/// <summary>
	/// One button. The caption is a localization key; the prepare hook gets the new button object.
	/// </summary>
	public sealed class DialogButton
	{
		public string dut;
		public Action duv;
		public Callback<GameObject> duw;

		public string Text { get { return dut; } set { dut = value; } }
		public string Caption { get { return dut; } set { dut = value; } }
		public Action OnClick { get { return duv; } set { duv = value; } }
		public Action Callback { get { return duv; } set { duv = value; } }
		public Callback<GameObject> OnPrepare { get { return duw; } set { duw = value; } }
		public Callback<GameObject> OnCreated { get { return duw; } set { duw = value; } }
		public Callback<GameObject> Activate { get { return duw; } set { duw = value; } }
	}

	private UILabel _header;

	public DialogBase3()
	{
	}

	/// <summary>
	/// Creates one button per definition under parent, in order.
	/// </summary>
	public static UIWidget[] dum(GameObject parent, DialogButton[] buttons)
	{
		UIWidget[] widgets = new UIWidget[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			DialogButton definition = buttons[i];
			StyledButton button = StyledButton.Create(StyledButton.CreateOption(Localization.Get(definition.dut), StyledButton.ButtonStyle.Normal), parent);
			// Nothing keeps the wrapper: its finalizer must not destroy the button, which goes with the popup.
			GC.SuppressFinalize(button);
			GameObject obj = button.UIObject;
			if (definition.duv != null)
			{
				obj.GetEventListener().onClick = delegate(GameObject go) { definition.duv(); };
			}
			if (definition.duw != null)
			{
				definition.duw(obj);
			}
			widgets[i] = obj.GetComponent<UIWidget>();
		}
		return widgets;
	}

	public static UIWidget[] MakeButtons(GameObject parent, DialogButton[] buttons) { return dum(parent, buttons); }
	public static UIWidget[] CreateButtons(GameObject parent, DialogButton[] buttons) { return dum(parent, buttons); }
	protected UIWidget[] _InitializeButtons(GameObject parent, DialogButton[] buttons) { return dum(parent, buttons); }

	/// <summary>
	/// Sets the header text; the header is placed by the arrange call.
	/// </summary>
	public void dum(string title)
	{
		_header = DialogObject.FindChildComponentByName<UILabel>(HeaderName);
		if (_header != null)
		{
			_header.text = title;
		}
	}

	public void SetTitle(string title) { dum(title); }
	protected void _MakeTextControl(string title) { dum(title); }
	protected void _InitializeHeader(string title) { dum(title); }

	/// <summary>
	/// Stacks the buttons (in a row for Horizontal, else in a column) under the header, sizes the
	/// background to fit with the given padding, and places the window beside anchor: above it for
	/// Up/Upper, below for BOTTOM, left for Left, right otherwise, kept on screen. Returns the
	/// window's rectangle in UI coordinates.
	/// </summary>
	public Rect dum(Rect anchor, UIWidget[] buttons, float paddingX, float paddingY, float headerGap, float spacing, ButtonLayout layout)
	{
		bool row = layout == ButtonLayout.Horizontal;
		float contentWidth = 0f;
		float contentHeight = 0f;
		for (int i = 0; i < buttons.Length; i++)
		{
			float gap = (i > 0) ? spacing : 0f;
			if (row)
			{
				contentWidth += buttons[i].width + gap;
				contentHeight = Mathf.Max(contentHeight, buttons[i].height);
			}
			else
			{
				contentWidth = Mathf.Max(contentWidth, buttons[i].width);
				contentHeight += buttons[i].height + gap;
			}
		}
		float headerHeight = 0f;
		if (_header != null)
		{
			headerHeight = _header.height + headerGap;
			contentWidth = Mathf.Max(contentWidth, _header.width);
		}
		float width = contentWidth + paddingX * 2f;
		float height = contentHeight + headerHeight + paddingY * 2f;

		// Children are placed from the window's top-left corner, with the window centred on 0.
		float top = height / 2f - paddingY;
		if (_header != null)
		{
			_header.transform.localPosition = new Vector3(0f, top - _header.height / 2f, 0f);
			top -= headerHeight;
		}
		float x = -contentWidth / 2f;
		for (int i = 0; i < buttons.Length; i++)
		{
			if (row)
			{
				buttons[i].transform.localPosition = new Vector3(x + buttons[i].width / 2f, top - contentHeight / 2f, 0f);
				x += buttons[i].width + spacing;
			}
			else
			{
				buttons[i].transform.localPosition = new Vector3(0f, top - buttons[i].height / 2f, 0f);
				top -= buttons[i].height + spacing;
			}
		}
		UIWidget background = DialogObject.FindChildComponentByName<UIWidget>(BackgroundName);
		if (background != null)
		{
			background.width = (int)width;
			background.height = (int)height;
		}

		Vector2 center = anchor.center;
		switch (layout)
		{
		case ButtonLayout.Up:
		case ButtonLayout.Upper:
			center.y = anchor.yMax + height / 2f;
			break;
		case ButtonLayout.BOTTOM:
			center.y = anchor.yMin - height / 2f;
			break;
		case ButtonLayout.Left:
			center.x = anchor.xMin - width / 2f;
			break;
		default:
			center.x = anchor.xMax + width / 2f;
			break;
		}
		Vector2 screen = StorageHelper.GetUiSize();
		center.x = Mathf.Clamp(center.x, (width - screen.x) / 2f, (screen.x - width) / 2f);
		center.y = Mathf.Clamp(center.y, (height - screen.y) / 2f, (screen.y - height) / 2f);
		DialogObject.transform.localPosition = new Vector3(center.x, center.y, DialogObject.transform.localPosition.z);
		return new Rect(center.x - width / 2f, center.y - height / 2f, width, height);
	}

	public Rect ArrangeWindow(Rect anchor, UIWidget[] buttons, float paddingX, float paddingY, float headerGap, float spacing, ButtonLayout layout)
	{
		return dum(anchor, buttons, paddingX, paddingY, headerGap, spacing, layout);
	}

	protected Rect _InitializeCustomControl(Rect anchor, UIWidget[] buttons, float paddingX, float paddingY, float headerGap, float spacing, ButtonLayout layout)
	{
		return dum(anchor, buttons, paddingX, paddingY, headerGap, spacing, layout);
	}

	protected Rect _InitializeContent(Rect anchor, UIWidget[] buttons, float paddingX, float paddingY, float headerGap, float spacing, ButtonLayout layout)
	{
		return dum(anchor, buttons, paddingX, paddingY, headerGap, spacing, layout);
	}

	private const string HeaderName = "Header";
	private const string BackgroundName = "Background";
}

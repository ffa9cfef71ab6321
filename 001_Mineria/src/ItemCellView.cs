/*
 * Wraps a cell control built under a parent and caches its sprite, two labels and root widget. The
 * name accessors read and write the Label label, the description accessors the Level label, and
 * the icon accessor returns the Status sprite.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class ItemCellView : Mineria.GUI.UIControl {
	private UIWidget Widget;
	private UILabel Level;
	private UILabel Label;
	private UISprite Status;

	public ItemCellView(GameObject parent) : base(StringTable.Get2(1990716836), parent) {
		Status = UIObject.GetChild<UISprite>(StringTable.Get2(1990712304));
		Label = UIObject.GetChild<UILabel>(StringTable.Get2(1990702797));
		Level = UIObject.GetChild<UILabel>(StringTable.Get2(1990716326));
		Widget = UIObject.GetComponent<UIWidget>();
	}

	public UIWidget GetWidget() {
		return Widget;
	}

	public string GetName() {
		return Label.text;
	}

	public void SetName( string value ) {
		Label.text = value;
	}

	public string GetDescription() {
		return Level.text;
	}

	public void SetDescription( string value ) {
		Level.text = value;
	}

	public UISprite GetIconSprite() {
		return Status;
	}
}

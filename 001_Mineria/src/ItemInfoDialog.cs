/*
 * Shows an inventory item's details in a light-dismiss dialog that expands in on the given layer.
 * Create passes the rect, item and layer to the generic dialog factory. Initialization joins the
 * item's non-empty attribute texts into one body, sets the title and body, then tints a title
 * label by the item's rarity.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class ItemInfoDialog : UIDialogBase {
	public ItemInfoDialog() {
	}

	protected void _InitializeDialog(Rect rect, InventoryItem data, int layer) {
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		_lightDismissLayer = layer;
		_animation = Mineria.GUI.UIDialog.AnimationType.Expand;
		UILabel DescriptionTitle;
		GameItem item = data.Info;
		string StringLevel = string.Empty;

		// Empty texts are skipped, and the separator goes only between kept texts: attributes
		// giving A, empty and B yield A, separator, B.
		for (int index = 0; index < item.Attributes.Length; ++index) {
			var text = item.Attributes[index].GetText(item);
			if (!string.IsNullOrEmpty(text)) {
				if (!string.IsNullOrEmpty(StringLevel)) StringLevel += StringTable.Get2(1990669370);
				switch (item.Attributes[index].Type) {
					case 13:
					case 14:
						text = string.Format(StringTable.Get2(1990719054), text);
						break;
				}
				StringLevel += text;
			}
		}
		SetData(rect, item.NameForInfoDialog, StringLevel);
		DescriptionTitle = DialogObject.GetChild<UILabel>(StringTable.Get2(1990660918), StringTable.Get2(1990669363), StringTable.Get2(1990719329));
		// Rarities 0 and 2 to 5 get their own colors; 1 and any other value fall back to white.
		switch (data.Rarity) { 
			case 0:
				DescriptionTitle.color = DialogRoot.Common();
			break; case 1:
				DescriptionTitle.color = Color.white;
			break; case 2:
				DescriptionTitle.color = DialogRoot.NSR();
			break; case 3:
				DescriptionTitle.color = DialogRoot.SR();
			break; case 4:
				DescriptionTitle.color = DialogRoot.SSR();
			break; case 5:
				DescriptionTitle.color = DialogRoot.SSSR();
			break; default:
				DescriptionTitle.color = Color.white;
			break;
		}
	}

	public static ItemInfoDialog Create(Rect rect, InventoryItem data, int layer) {
		return Mineria.GUI.UIDialog.CreateDialog<ItemInfoDialog>(DialogRoot.DialogLayer(), StringTable.Get2(1990670286), rect, data, layer);
	}
}

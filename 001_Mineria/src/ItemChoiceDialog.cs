/*
 * Dialog with two choices. Each opens a single-selection item list built from one inventory
 * account (item 49 or item 50) at the region saved during setup. Only one child list exists at a
 * time, because SetChildDialog destroys the previous one before storing the next, and closing this
 * dialog clears it too. The first choice shows a message instead when the player has no item 49,
 * and its button gets a different sprite in that case.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed partial class ItemChoiceDialog : DialogBase3
{
	private Rect _region;
	private UIDialog _childDialog;

	public ItemChoiceDialog()
	{
	}

	protected UIDialog GetChildDialog()
	{
		return _childDialog;
	}

	protected void SetChildDialog(UIDialog dialog)
	{
		ReferenceUtil.DestroyAndClear(ref _childDialog);
		_childDialog = dialog;
	}

	protected void _InitializeDialog(Rect outerRegion)
	{
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;

		DialogButton[] buttons = new DialogButton[]
		{
			new DialogButton
			{
				Text = StringTable.Get2(1990670546),
				OnClick = OnPrimaryOption,
				OnCreated = StylePrimaryButton
			},
			new DialogButton
			{
				Text = StringTable.Get2(1990670581),
				OnClick = OnSecondaryOption
			}
		};

		SetTitle(Localization.Get("STORY INTERFACE_4001586"));
		// The arranged region is kept because both options open their item lists at this position.
		_region = ArrangeWindow(outerRegion, CreateButtons(DialogObject, buttons), 16f, 12f, 20f, 6f, ButtonLayout.Horizontal);
	}

	private void OnPrimaryOption()
	{
		if (Player.Current.GetItemCount(49) > 0)
		{
			AccountBundle[] bundles = new AccountBundle[]
			{
				new AccountBundle { account = Player.Current.GetItemAccount(49) }
			};
			ItemListDialog optionDialog = ItemListDialog.Open(ItemListDialog.ListMode.Single, bundles, LightDismissLayer, _region);
			// The delegate captures optionDialog, so the handler knows which list produced the
			// chosen item.
			optionDialog.AddItemListener(delegate(InventoryItem item) { OnPrimaryItemSelected(optionDialog, item); });
			SetChildDialog(optionDialog);
		}
		else
		{
			MessageBox.ShowMessage(Localization.Get(StringTable.Get2(1990670508)));
		}
	}

	private void OnSecondaryOption()
	{
		AccountBundle[] bundles = new AccountBundle[]
		{
			new AccountBundle { account = Player.Current.GetItemAccount(50) }
		};
		ItemListDialog optionDialog = ItemListDialog.Open(ItemListDialog.ListMode.Single, bundles, LightDismissLayer, _region);
		optionDialog.AddItemListener(delegate(InventoryItem item) { OnSecondaryItemSelected(optionDialog, item); });
		SetChildDialog(optionDialog);
	}

	protected override void _DestroyDialog()
	{
		// Passing null destroys any open item list together with this dialog.
		SetChildDialog(null);
		base._DestroyDialog();
	}

	/// <summary>
	/// UIEvent handler for creating this dialog
	/// </summary>
	public static ItemChoiceDialog Open(Rect outerRegion)
	{
		return CreateDialog<ItemChoiceDialog>(DialogRoot.GetInstance(), StringTable.Get2(1990660116), (object)outerRegion);
	}

	private static void StylePrimaryButton(GameObject button)
	{
		if (Player.Current.GetItemCount(49) == 0)
		{
			button.GetComponent<UISprite>().spriteName = StringTable.Get2(1990700509);
		}
	}
}

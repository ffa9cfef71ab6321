/*
 * Shows a two-entry menu for one lord inside a hosting dialog, and each entry opens a further
 * dialog for that lord. Show builds and hosts it, and BuildControls fills it from the lord passed
 * as data. The back action rebuilds it from the stored lord, so going back lands on the same lord.
 */
using Mineria;
using Mineria.GUI;
using UnityEngine;

public sealed class LordInfoDialog2 : GridDialogBase
{
    /// <summary>
    /// Set in BuildControls and reused by the back action and both click handlers; it is null if
    /// data was not a LordInfo.
    /// </summary>
    private SH.Model.LordInfo _lord;

    /// <summary>
    /// Gets the host backaction.
    /// </summary>
    /// <value>The host backaction.</value>
    public override IHostedDialogBackAction BackAction
	{
		get
		{
			// A new back action is built on each read, wrapping RecreateDialog together with this
			// dialog's type.
			return new SimpleGoBackAction(new SimpleGoBackAction.CreateHostedDialogHandler(RecreateDialog), GetType());
		}
	}

    /// <summary>
    /// Inits the dialog.
    /// </summary>
    /// <param name="data">Data.</param>
    protected override void BuildControls(GameObject uiObject, object data)
	{
		_lord = data as SH.Model.LordInfo;
		SetTitle(Localization.Get(StringTable.Get2(1990658916)));
		Layout = LayoutMode.Default;
		ArrangeVertically = true;
		ExtraFlag = true;
		ShowCityStats = false;

		ListItemControl item = new ListItemControl(uiObject);
		item.SetLabel(Localization.Get(StringTable.Get2(1990660664)));
		item.SetSpriteName(StringTable.Get2(1990661376));
		item.Icon.SetSprite(IconCatalog.Current.GetIcon(2));
		// The icon index 2 matches the number this entry's handler passes to DialogManager.Open;
		// the second entry pairs 6 the same way.
		item.UIObject.GetEventListener().onClick = OnFirstEntryClicked;
		Controls.Add(item);

		item = new ListItemControl(uiObject);
		item.SetLabel(Localization.Get(StringTable.Get2(1990661581)));
		item.SetSpriteName(StringTable.Get2(1990661417));
		item.Icon.SetSprite(IconCatalog.Current.GetIcon(6));
		item.UIObject.GetEventListener().onClick = OnSecondEntryClicked;
		Controls.Add(item);
    }

    public static LordInfoDialog2 Show(IHostingDialog host, SH.Model.LordInfo lord)
    {
        var dialog = UIDialog.CreateDialog<LordInfoDialog2>(host, StringTable.Get2(1990661337), lord);
        host.HostDialog(dialog);

        return dialog;
    }

    /// <summary>
    /// Creates dialog.
    /// </summary>
    /// <returns>The dialog.</returns>
    /// <param name="host">Host.</param>
    private IHostedDialog RecreateDialog(IHostingDialog host, IHostedDialog previous)
    {
        // Uses the same name key as Show but does not host the dialog; it is returned to the back
        // action's caller.
        var dialog = UIDialog.CreateDialog<LordInfoDialog2>(host, StringTable.Get2(1990661337), _lord);
        return dialog;
    }

    private void OnFirstEntryClicked(GameObject obj)
    {
        DialogManager.Open(_host, 2, -1, _lord, Navigation.Destination.Shop);
    }

    private void OnSecondEntryClicked(GameObject obj)
    {
        DialogManager.Open(_host, 6, -1, _lord, Navigation.Destination.Shop);
    }
}

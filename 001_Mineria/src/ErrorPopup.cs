using Mineria.GUI;

/// <summary>
/// An error notice with one OK button. A top-level one shows above every other dialog and the
/// loading screen.
/// </summary>
public static class ErrorPopup
{
	public static ConfirmDialog Show(string title, string text, bool topLevel)
	{
		UIDialog.BackgroundMode mode = topLevel ? UIDialog.BackgroundMode.BlockedAndTopLevel : UIDialog.BackgroundMode.Blocked;
		return ConfirmDialog.fzp(DialogRoot.kiu(), title, text, StyledButton.CreateOptions(new string[] { Localization.Get("id_ok") }, StyledButton.ButtonStyle.Normal), mode);
	}

	public static ConfirmDialog Show(string title, string text)
	{
		return Show(title, text, true);
	}

	public static ConfirmDialog fdd(string title, string text)
	{
		return Show(title, text, true);
	}
}

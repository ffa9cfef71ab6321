using System;
using Mineria.GUI;

/// <summary>
/// Asks before a march: the confirm button carries the given caption key, and the action runs
/// only when it is pressed.
/// </summary>
public static class apz
{
	public static ConfirmDialog ihy(string title, string text, string button, Action onConfirm)
	{
		StyledButton.ButtonOption[] options = new StyledButton.ButtonOption[]
		{
			StyledButton.CreateOption(Localization.Get(button), StyledButton.ButtonStyle.Good),
			StyledButton.CreateOption(Localization.Get("id_cancel"), StyledButton.ButtonStyle.No)
		};
		return ConfirmDialog.fzp(DialogRoot.kiu(), title, text, options, UIDialog.BackgroundMode.Blocked).fzp(onConfirm);
	}
}

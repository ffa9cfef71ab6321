using SH.Model;

/// <summary>
/// Opens a lord's profile full screen.
/// </summary>
public static class ProfileNavigator
{
	public static LordInfoDialog hba(LordInfo lord)
	{
		return LordInfoDialog.Open(GameHost.GUI.Dialog.FullScreenDialog.ShowBlue(), lord);
	}
}

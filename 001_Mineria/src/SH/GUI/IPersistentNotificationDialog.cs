namespace SH.GUI
{
	/// <summary>
	/// A notification that stays up by itself; such dialogs are closed together when the screen
	/// effect or the player's dialog asks for it.
	/// </summary>
	public interface IPersistentNotificationDialog
	{
	}
}

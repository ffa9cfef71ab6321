using Mineria.GUI;

/// <summary>
/// Base of the layout scene's information dialogs.
/// </summary>
public class DialogBase : UIDialog
{
	public DialogBase()
	{
	}
}

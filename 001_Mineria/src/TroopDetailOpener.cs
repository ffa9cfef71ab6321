/// <summary>
/// Shows what a troop is when its card asks for details.
/// </summary>
public static class TroopDetailOpener
{
	public static void Open(GridCell troop)
	{
		MessageBox.Info(troop.Name);
	}
}

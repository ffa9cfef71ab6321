/// <summary>
/// Map cell types by meaning.
/// </summary>
public static class Position
{
	public static class PositionType
	{
		public const int PLAYER = 1;
	}
}

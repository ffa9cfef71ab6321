public sealed partial class StyledButton
{
	/// <summary>
	/// Picked per ButtonOption; Create maps some styles to a sprite name.
	/// </summary>
	public enum ButtonStyle
	{
		Normal,
		Info,
		Good,
		Warning,
		Bad,
		No
	}
}

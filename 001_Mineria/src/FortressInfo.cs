using fastJSON;

/// <summary>
/// A battle report pushed with the game state: the event kind (2 also asks for the session
/// request) and the report itself.
/// </summary>
public sealed class FortressInfo
{
	[SerializedName("A")]
	public int eventType;

	[SerializedName("B")]
	public ItemDisplayInfo gsz;
}

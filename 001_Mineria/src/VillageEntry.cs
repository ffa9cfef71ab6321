using fastJSON;

/// <summary>
/// One saved city layout of the layout editor.
/// </summary>
public sealed class VillageEntry
{
	[SerializedName("A")]
	public PlayerCity Layout;
}

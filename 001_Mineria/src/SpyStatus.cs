/// <summary>
/// Where a spying army is: gone, on its way, spying, or coming back.
/// </summary>
public enum SpyStatus
{
	Remove,
	Heading,
	Spying,
	Returning
}

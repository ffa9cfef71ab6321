/// <summary>
/// The details panel a TitledListItem opens beside itself; the item only keeps it.
/// </summary>
public sealed class DetailsPanel
{
}

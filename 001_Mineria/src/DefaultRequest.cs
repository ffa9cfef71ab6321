/// <summary>
/// A SlotCounters subtype that adds nothing beyond an empty constructor.
/// </summary>
public sealed class DefaultRequest : SlotCounters
{
    public DefaultRequest()
    {
    }
}

/// <summary>
/// Request sent with code 511 as "role.sell_items", with no custom handling.
/// </summary>
public sealed class TechUpgradeRequest : RequestBase<TrainTroopsRequest, MarchResult>
{
    public TechUpgradeRequest() : base(511, "role.sell_items") { }
}

/// <summary>
/// Request sent with code 924 as "greset", with no custom handling.
/// </summary>
public sealed class ProductionRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public ProductionRequest() : base(924, "greset") { }
}

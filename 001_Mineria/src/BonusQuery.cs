using Mineria.Network;
using fastJSON;

/// <summary>
/// Asks for the player's bonuses.
/// </summary>
public sealed class BonusQuery : BaseRequest
{
}

public sealed class BonusResponse : BaseResponse
{
    [SerializedName("A")] public long[][] Bonus;
}

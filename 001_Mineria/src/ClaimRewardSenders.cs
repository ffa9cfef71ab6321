/// <summary>
/// Claims a referral code (eqs).
/// </summary>
public sealed class np : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public np() : base(125, "referral.claim")
    {
    }
}

/// <summary>
/// Claims a guild gift (Id).
/// </summary>
public sealed class RequestSender2 : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public RequestSender2() : base(129, "gift.claim")
    {
    }
}

/// <summary>
/// Searches lords by name (Nickname) within a faction (Tier).
/// </summary>
public sealed class PlayerFactionSearchRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public PlayerFactionSearchRequest() : base(133, "lord.search")
    {
    }
}

/// <summary>
/// Checks whether an e-mail address (Email) can be bound.
/// </summary>
public sealed class AccountService : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public AccountService() : base(135, "email.check")
    {
    }
}

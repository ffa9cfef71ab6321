using Mineria.Network;

/// <summary>
/// Code 700. The code shows nothing of what this push carries, so it is accepted and dropped.
/// </summary>
public sealed class yn : RequestBase<BaseRequest, BaseResponse>
{
    public yn() : base(700, "push700")
    {
        SetShowErrors(false);
    }
}

using Mineria.Network;

/// <summary>
/// Code 705. The code shows nothing of what this push carries, so it is accepted and dropped.
/// </summary>
public sealed class aqp : RequestBase<BaseRequest, BaseResponse>
{
    public aqp() : base(705, "push705")
    {
        SetShowErrors(false);
    }
}

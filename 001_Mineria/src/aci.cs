using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The army summary: the armies of the current order (fuu resources, fuv reinforcements) and of
/// the current attackers (fus resources, fut reinforcements).
/// </summary>
public sealed class aci : BaseResponse
{
    [SerializedName("A")] public Army[] fuu;
    [SerializedName("B")] public Army[] fuv;
    [SerializedName("C")] public Army[] fus;
    [SerializedName("D")] public Army[] fut;
}

public sealed class acs : RequestBase<BaseRequest, aci>
{
    public acs() : base(530, "army.summary")
    {
    }
}

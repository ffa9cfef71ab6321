using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The reply of the march requests: the army as it now marches.
/// </summary>
public sealed class MarchResult : BaseResponse
{
    [SerializedName("A")] public Army fdl;
}

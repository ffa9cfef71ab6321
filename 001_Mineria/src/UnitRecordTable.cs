/// <summary>
/// Request wrapper that hands code 143 and the Army_Info_Ack prefab to its base.
/// </summary>
public sealed class UnitRecordTable : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public UnitRecordTable() : base(143, Prefabs.Army_Info_Ack)
    {
    }
}

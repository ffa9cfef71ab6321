/// <summary>
/// The march requests: Troops from the city, or the army Label, to the cell Hash, Slot, Amount.
/// </summary>
public sealed class MarchSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public MarchSender() : base(520, "city.attack")
    {
    }
}

public sealed class AttackSenderCombined : RequestBase<TrainTroopsRequest, MarchResult>
{
    public AttackSenderCombined() : base(521, "city.temple")
    {
    }
}

public sealed class GatherSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public GatherSender() : base(522, "city.gather")
    {
    }
}

public sealed class AttackSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public AttackSender() : base(523, "city.reinforce")
    {
    }
}

public sealed class MoveSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public MoveSender() : base(524, "army.move")
    {
    }
}

public sealed class ScoutSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public ScoutSender() : base(525, "army.scout")
    {
    }
}

public sealed class ReinforceSender : RequestBase<TrainTroopsRequest, MarchResult>
{
    public ReinforceSender() : base(526, "army.reinforce")
    {
    }
}

/// <summary>
/// Marks the army Label's report as read.
/// </summary>
public sealed class ArmyService : RequestBase<TrainTroopsRequest, MarchResult>
{
    public ArmyService() : base(527, "army.read")
    {
        SetShowErrors(false);
    }
}

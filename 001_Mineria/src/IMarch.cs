/// <summary>
/// Read-only DataRecord, float arrival time and IPositioned target of a movement, as handed to
/// ArmyMoveHandler listeners.
/// </summary>
public interface IMarch {
    DataRecord Info {
        get;
    }

    float ArrivalTime {
        get;
    }
    IPositioned Target {
        get;
    }
}

/// <summary>
/// Looks up a unit's DataRecord by its int id.
/// </summary>
public interface IUnitInfoProvider {
    DataRecord GetUnitInfo(int id);
}

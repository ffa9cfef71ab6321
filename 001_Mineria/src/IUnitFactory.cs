/// <summary>
/// Builds an IUnitState from an int id and a name.
/// </summary>
public interface IUnitFactory {
    IUnitState Create(int id, string name);
}

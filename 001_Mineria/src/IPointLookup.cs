/// <summary>
/// Maps an int index to an IVectorPair of start and end Vector3 positions.
/// </summary>
public interface IPointLookup {
    IVectorPair GetPoint(int index);
}

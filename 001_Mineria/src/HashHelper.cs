/// <summary>
/// Order-dependent hash of a value list, the same as MathUtils.ComputeHash: seeded with 17, each
/// value folded in as hash * 23 + value hash.
/// </summary>
public static class HashHelper
{
    public static int ComputeHash(object[] values)
    {
        int hash = 17;
        foreach (object value in values)
        {
            hash = hash * 23 + value.GetHashCode();
        }
        return hash;
    }
}

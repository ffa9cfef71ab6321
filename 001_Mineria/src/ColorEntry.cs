/*
 * A deserialized colour whose four components are read from the keys R, G, B and A; the transient
 * getters only return those stored fields and are left out of serialization.
 */
using fastJSON;

/// <summary>
/// One badge colour of GameData, components 0-255.
/// </summary>
public sealed class ColorEntry
{
    [SerializedName("R")]
    public int R;

    [SerializedName("G")]
    public int G;

    [SerializedName("B")]
    public int B;

    [SerializedName("A")]
    public int A;

    /// <summary>
    /// Each of these four getters returns one stored component unchanged.
    /// </summary>
    [Transient] public int iko { get { return R; } }
    [Transient] public int ikp { get { return G; } }
    [Transient] public int ikq { get { return B; } }
    [Transient] public int ikn { get { return A; } }
}

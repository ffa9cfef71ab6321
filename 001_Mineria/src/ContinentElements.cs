using fastJSON;
using Mineria.Data;

/// <summary>
/// The four element regions of a continent, in its own tiles.
/// </summary>
public sealed class ContinentElements
{
    [SerializedName("A")]
    public Rectangle Air;

    [SerializedName("B")]
    public Rectangle Fire;

    [SerializedName("C")]
    public Rectangle Water;

    [SerializedName("D")]
    public Rectangle Earth;
}

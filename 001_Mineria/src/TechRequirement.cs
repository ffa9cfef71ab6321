using fastJSON;

/// <summary>
/// A research a level needs first: technology gdk at level gdl or above.
/// </summary>
public sealed class TechRequirement
{
    [SerializedName("A")]
    public int gdk;

    [SerializedName("B")]
    public int gdl;
}

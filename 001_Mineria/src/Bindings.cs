/// <summary>
/// Input axis names the gesture listener reads.
/// </summary>
public static class Bindings
{
    public const string kAxis_ScrollWheel = "Mouse ScrollWheel";
}

/// <summary>
/// A colour from the game data, one 0..255 channel each.
/// </summary>
public class ColorEntry
{
    public int R;
    public int G;
    public int B;
    public int A;
}

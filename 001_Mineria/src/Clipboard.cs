/// <summary>
/// The text last copied in the game (an invite code, a chat line).
/// </summary>
public static class Clipboard
{
    public static string Text;

    public static void Copy(string text)
    {
        Text = text;
    }

    public static void bdb(string text)
    {
        Copy(text);
    }
}

/// <summary>
/// Short notices over the world map.
/// </summary>
public static class MessageDisplay
{
    public static void els(string text)
    {
        MessageBox.ShowToast(text);
    }
}

namespace Mineria.WinRT
{
    /// <summary>
    /// On this platform the clipboard is not touched; text passed in is dropped.
    /// </summary>
    public class ClipboardUtils
    {
        public static void SetText(string text)
        {
        }
    }
}

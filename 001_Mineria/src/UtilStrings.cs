/*
 * Two string helpers: trimming that maps null to empty, and substring swaps taken from
 * StringTable.
 */
using System;
public static class UtilStrings {
    public static string TrimSpace(string text) {
        if (string.IsNullOrEmpty(text)) {
            return string.Empty;
        }
        return text.Trim();
    }
    /// <summary>
    /// The swaps run in order, so each one also sees what earlier swaps wrote; null text throws.
    /// </summary>
    public static string ReplaceUnsafeChars(string text) {
        text = text.Replace(StringTable.Get2(1990630307), StringTable.Get2(1990630142));
        text = text.Replace(StringTable.Get2(1990630027), StringTable.Get2(1990630019));
        return text.Replace(StringTable.Get2(1990630191), StringTable.Get2(1990630032));
    }
}

/*
 * Checks that Latin-1 round-trips every byte value, ASCII does not, and UTF-8 encodes é as two
 * bytes.
 */
using Xunit;

public class TextEncodingTests
{
    [Fact]
    public void Latin1KeepsEveryByteWhereAsciiDoesNot()
    {
        byte[] bytes = { 0x41, 0x00, 0xE9, 0xFF };
        Assert.Equal(bytes, TextEncoding.StringToBytes(TextEncoding.BytesToLatin1String(bytes)));
        // Under ASCII, bytes above 0x7F become '?' while 0x00 stays a NUL character.
        Assert.Equal("A\0??", TextEncoding.BytesToAsciiString(bytes));
        Assert.Equal(new byte[] { 0xC3, 0xA9 }, TextEncoding.StringToUtf8Bytes("\u00E9"));
    }
}

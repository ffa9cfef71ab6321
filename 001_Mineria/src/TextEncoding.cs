/*
 * Static helpers that turn strings, char arrays and byte arrays into one another, either one char
 * per byte or through the ASCII and UTF-8 encodings, plus a string search.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public static class TextEncoding
{
    /// <summary>
    /// Linear search by string equality; a null array throws.
    /// </summary>
    internal static bool Contains(string a, string[] b)
    {
        foreach(var x in b)
        {
            if(a == x)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Maps each byte to the char with the same code, so 0xE9 becomes 'é'.
    /// </summary>
    public static string BytesToLatin1String(byte[] a)
    {
        var chars = new char[a.Length];
        for(int i = 0; i < chars.Length; i++)
        {
            chars[i] = Convert.ToChar(a[i]);
        }
        return new string(chars);
    }
    /// <summary>
    /// Convert.ToByte throws OverflowException for any char above 255, so input must stay within
    /// that range.
    /// </summary>
    public static byte[] CharsToBytes(char[] a)
    {
        var bytes = new byte[a.Length];
        for(int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(a[i]);
        }
        return bytes;
    }
    public static byte[] StringToBytes(string a)
    {
        var bytes = new byte[a.Length];
        for(int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(a[i]);
        }
        return bytes;
    }
    public static string BytesToAsciiString(byte[] a)
    {
        return Encoding.ASCII.GetString(a, 0, a.Length);
    }
    /// <summary>
    /// Encoding.ASCII replaces chars outside 0 to 127 with '?'.
    /// </summary>
    public static byte[] CharsToAsciiBytes(char[] a)
    {
        return Encoding.ASCII.GetBytes(a);
    }
    public static byte[] StringToAsciiBytes(string a)
    {
        return Encoding.ASCII.GetBytes(a);
    }
    public static string BytesToUtf8String(byte[] a)
    {
        return Encoding.UTF8.GetString(a, 0 , a.Length);
    }
    public static byte[] CharsToUtf8Bytes(char[] a)
    {
        return Encoding.UTF8.GetBytes(a);
    }
    public static byte[] StringToUtf8Bytes(string a)
    {
        return Encoding.UTF8.GetBytes(a);
    }
}

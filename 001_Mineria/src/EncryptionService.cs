using System;
using System.Security.Cryptography;
using fastJSON;

/// <summary>
/// The session key the server hands out at login. It signs the challenges the server pushes, so
/// the server can tell its own client.
/// </summary>
public sealed class EncryptionService
{
    public static EncryptionService Current;

    // Base64 of the key bytes
    [SerializedName("A")]
    public string Key;

    /// <summary>
    /// HMAC-SHA256 of the data under the key; null without a key.
    /// </summary>
    public byte[] GetServicePubKeySignature(byte[] data)
    {
        if (string.IsNullOrEmpty(Key) || data == null)
            return null;
        using (HMACSHA256 hmac = new HMACSHA256(Convert.FromBase64String(Key)))
        {
            return hmac.ComputeHash(data);
        }
    }
}

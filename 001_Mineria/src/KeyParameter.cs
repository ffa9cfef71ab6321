using System;

/// <summary>
/// The key bytes for a block processor. The bytes are copied, so later changes to the caller's
/// array do not reach the key.
/// </summary>
public class KeyParameter : EncodingOptions
{
    private readonly byte[] key;

    public KeyParameter(byte[] key)
    {
        this.key = (byte[])key.Clone();
    }

    public byte[] GetKey()
    {
        return (byte[])key.Clone();
    }
}

/// <summary>
/// Big-endian reads and writes of 32- and 64-bit words for the digests.
/// </summary>
public static class ByteConverter
{
    public static void UInt32ToBigEndian(uint value, byte[] buffer, int offset)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    public static uint BigEndianToUInt32(byte[] buffer, int offset)
    {
        return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
    }

    /// <summary>
    /// Writes a 64-bit word big-endian, high half first.
    /// </summary>
    public static void fvv(ulong value, byte[] buffer, int offset)
    {
        UInt32ToBigEndian((uint)(value >> 32), buffer, offset);
        UInt32ToBigEndian((uint)value, buffer, offset + 4);
    }

    public static ulong BigEndianToUInt64(byte[] buffer, int offset)
    {
        return (ulong)BigEndianToUInt32(buffer, offset) << 32 | BigEndianToUInt32(buffer, offset + 4);
    }
}

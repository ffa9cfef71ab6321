/// <summary>
/// Initialize chooses encoding or decoding.
/// </summary>
public interface ICompressor {
    /// <summary>
    /// Call Initialize before any encode or decode call.
    /// </summary>
    void Initialize(bool forEncoding, EncodingOptions options);
    int EncodeInt(int value);
    int DecodeInt(int value);
    byte[] Encode(byte value);
    int EncodeInto(byte value, byte[] output, int offset);
    byte[] Encode(byte[] input);
    byte[] EncodeRange(byte[] input, int offset, int count);
    int EncodeInto(byte[] input, byte[] output, int offset);
    /// <summary>
    /// Range forms take an offset and count into the input and an offset into the output.
    /// </summary>
    int EncodeRangeInto(byte[] input, int offset, int count, byte[] output, int outputOffset);
    byte[] Decode(byte[] input);
    byte[] DecodeRange(byte[] input, int offset, int count);
    int EncodeInPlace(byte[] buffer, int offset);
    int DecodeInto(byte[] input, byte[] output, int offset);
    int DecodeRangeInto(byte[] input, int offset, int count, byte[] output, int outputOffset);
}

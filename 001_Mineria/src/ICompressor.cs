/// <summary>
/// Set up by Init for one direction with EncodingOptions, then fed a byte, an array or a range
/// through Process or Decode; each call either returns a new array or writes into an output at an
/// offset, and Flush also writes into a buffer.
/// </summary>
public interface ICompressor {
    void Init(bool forEncoding, EncodingOptions options);
    int GetProcessSize(int value);
    int DecodeInt(int value);
    byte[] Process(byte value);
    int ProcessInto(byte value, byte[] output, int offset);
    byte[] Process(byte[] input);
    byte[] ProcessRange(byte[] input, int offset, int count);
    int ProcessInto(byte[] input, byte[] output, int offset);
    int ProcessRangeInto(byte[] input, int offset, int count, byte[] output, int outputOffset);
    byte[] Decode(byte[] input);
    byte[] DecodeRange(byte[] input, int offset, int count);
    int Flush(byte[] buffer, int offset);
    int DecodeInto(byte[] input, byte[] output, int offset);
    int DecodeRangeInto(byte[] input, int offset, int count, byte[] output, int outputOffset);
}

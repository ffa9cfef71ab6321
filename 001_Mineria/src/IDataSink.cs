/// <summary>
/// Accepts byte arrays, byte ranges, a header or a long value to write.
/// </summary>
public interface IDataSink {
    void Write(byte[] data);
    void Write(long value);
    void WriteHeader(byte[] data);
    void Write(byte[] data, int offset, int count);
}

/// <summary>
/// Byte buffer written by byte or by range, copied out through ReadInto and cleared by Reset.
/// </summary>
public interface IBufferWriter {
    int GetCount();
    void WriteByte(byte value);
    void Write(byte[] buffer, int offset, int count);
    int ReadInto(byte[] buffer, int offset);
    int GetSize();
    string DescribeRange();
    void Reset();
}

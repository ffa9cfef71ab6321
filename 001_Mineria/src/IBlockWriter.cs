using System.IO;
/// <summary>
/// Each overload writes into the given stream and returns an int.
/// </summary>
public interface IBlockWriter {
    int Write(byte[] buffer, int offset, int count, Stream stream);
    int WriteChunk(byte[] buffer, int offset, int count, Stream stream);
    int Write(string text, Stream stream);
}

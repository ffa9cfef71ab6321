/*
 * Writes encoded, chunked or text-decoded bytes to a Stream, each call returning an int.
 */
using System.IO;
public interface IBlockWriter {
    int Encode(byte[] buffer, int offset, int count, Stream stream);
    int WriteChunk(byte[] buffer, int offset, int count, Stream stream);
    int Decode(string text, Stream stream);
}

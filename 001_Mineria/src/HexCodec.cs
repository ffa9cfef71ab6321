/// <summary>
/// Converts bytes to a two-symbol-per-byte text form and back. Encode splits each byte into its
/// high and low 4-bit halves and writes the table entry for each. WriteChunk and Decode reverse
/// this from a byte array or a string. On the way back, newline, carriage return, tab and space are
/// skipped between symbols and trimmed from the end first, so trailing whitespace never starts a
/// pair. Both tables are built once in the static constructor.
/// </summary>
public sealed class HexCodec : IBlockWriter {
    private static readonly byte[] EncodeTable;
    internal static readonly byte[] DecodeTable;

    static HexCodec() {
        EncodeTable = new byte[] {
            48, 49, 50, 51, 52, 53, 54, 55, 56, 57,
            97, 98, 99, 100, 101, 102
        };
        // The 128 slots cover every index below 128. Unset entries stay 0, so any other byte in
        // that range decodes as 0.
        DecodeTable = new byte[128];
        for (int i = 0; i < EncodeTable.Length; ++i) {
            DecodeTable[EncodeTable[i]] = (byte)i;
        }
        // Bytes 65 to 70 receive the same values as 97 to 102, so either set decodes to the same
        // nibbles.
        DecodeTable[65] = DecodeTable[97];
        DecodeTable[66] = DecodeTable[98];
        DecodeTable[67] = DecodeTable[99];
        DecodeTable[68] = DecodeTable[100];
        DecodeTable[69] = DecodeTable[101];
        DecodeTable[70] = DecodeTable[102];
    }

    public int Encode(byte[] data, int offset, int length, System.IO.Stream outStream) {
        for (int i = offset; i < offset + length; ++i) {
            int valAsInt = data[i];
            // Example: input 167 writes entries 10 (167 >> 4) and 7 (167 & 0x0f). The return value
            // counts output bytes, two per input byte.
            outStream.WriteByte(EncodeTable[valAsInt >> 4]);
            outStream.WriteByte(EncodeTable[valAsInt & 0x0f]);
        }
        return length * 2;
    }

    private bool IsWhitespace(char byteValue) {
        return byteValue == '\n' || byteValue == '\r' || byteValue == '\t' || byteValue == ' ';
    }

    /// <summary>
    /// Same algorithm as Decode, but over a slice of a byte array. It returns the number of decoded
    /// bytes written.
    /// </summary>
    public int WriteChunk(byte[] data, int offset, int length, System.IO.Stream outStream) {
        int n = 0;
        int iEnd = offset + length;
        while (iEnd > offset) {
            if (!IsWhitespace((char)data[iEnd - 1])) {
                break;
            }
            iEnd--;
        }
        int i = offset;
        while (i < iEnd) {
            while (i < iEnd && IsWhitespace((char)data[i])) {
                i++;
            }
            byte b1 = DecodeTable[data[i++]];
            while (i < iEnd && IsWhitespace((char)data[i])) {
                i++;
            }
            byte b2 = DecodeTable[data[i++]];
            // Example: nibbles 10 and 7 combine to (10 << 4) | 7 = 167. n counts one per pair.
            outStream.WriteByte((byte)((b1 << 4) | b2));
            n++;
        }
        return n;
    }

    public int Decode(string data, System.IO.Stream outStream) {
        int n = 0;
        int iEnd = data.Length;
        while (iEnd > 0) {
            if (!IsWhitespace(data[iEnd - 1])) {
                break;
            }
            iEnd--;
        }
        int i = 0;
        while (i < iEnd) {
            while (i < iEnd && IsWhitespace(data[i])) {
                i++;
            }
            byte b1 = DecodeTable[data[i++]];
            while (i < iEnd && IsWhitespace(data[i])) {
                i++;
            }
            byte b2 = DecodeTable[data[i++]];
            outStream.WriteByte((byte)((b1 << 4) | b2));
            n++;
        }
        return n;
    }
}

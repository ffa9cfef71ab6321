using System;
using System.Text;

/// <summary>
/// Self-contained MD5 over byte arrays. Every digest is 16 bytes, and the hex helpers hash their
/// input before formatting it.
/// </summary>
public sealed class Md5Hash
{
    /// <summary>
    /// The constructor is private, so the type is used only through its static members.
    /// </summary>
    private Md5Hash()
    {
    }

    /// <span class="code-summary">Computes the MD5 for a string representation, using the specified encoding. Throws if the input string or the encoding is null</span>
    public static byte[] ComputeHash(string input, Encoding encoding)
    {
        if (input == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692086), StringTable.Get2(1990691969));
        }
        if (encoding == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692021), StringTable.Get2(1990691904));
        }
        // The encoding decides which bytes are hashed, so the same text under UTF-8 and under
        // UTF-16 gives different digests.
        byte[] inputBytes = encoding.GetBytes(input);
        return ComputeMd5(inputBytes);
    }

    /// <span class="code-summary">Convenience method, computes the MD5 using UTF8Encoding</span>
    public static byte[] ComputeHash(string input)
    {
        return ComputeHash(input, new System.Text.UTF8Encoding());
    }

    /// <span class="code-summary">Computes the MD5 of a byte[] and returns it as hex formatted text</span>
    public static string ToHexString(byte[] md5Hash)
    {
        if (md5Hash == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692826), StringTable.Get2(1990691969));
        }
        // The argument is hashed here, so ToHexString(bytes) returns the hex of MD5(bytes) and
        // does not format bytes already hashed. BitConverter.ToString gives two uppercase hex
        // digits per byte, and the Replace then removes a table string from that text.
        string s = BitConverter.ToString(ComputeMd5(md5Hash));
        s = s.Replace(StringTable.Get2(1990692821), string.Empty);
        return s;
    }

    /// <span class="code-summary">Convenience method, computes the MD5 for a string representation, using the specified encoding, and returns the formatted result as text</span>
    public static string ComputeHashHex(string input, Encoding encoding)
    {
        if (input == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692845), StringTable.Get2(1990691969));
        }
        if (encoding == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692856), StringTable.Get2(1990692851));
        }
        byte[] inputBytes = encoding.GetBytes(input);
        return ToHexString(inputBytes);
    }

    /// <span class="code-summary">Convenience method, computes the MD5 for a string representation, using the UTF8Encoding encoding, and returns the formatted result as text</span>
    public static string ComputeHashHexString(string input)
    {
        return ComputeHashHex(input, new System.Text.UTF8Encoding());
    }

    /// <span class="code-summary">Internal implementation of MD5 algorithm. Returns a 16 byte array containing the MD5 computation</span>
    public static byte[] ComputeMd5(byte[] input)
    {
        if (input == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692611), StringTable.Get2(1990691969));
        }

        // Left, Top, Right and Bottom hold the four MD5 words in this order, and FinalizeHash
        // writes them out in the same order.
        UIntQuad state = new UIntQuad();

        // initial MD5 state values
        state.Left = 1732584193;
        state.Top = 4023233417;
        state.Right = 2562383102;
        state.Bottom = 271733878;

        // for each full 512-bit (64 byte) block of input, update the MD5 state. The remaining
        //   bytes are padded and processed in FinalizeHash
        int offset = 0;
        // Only whole 64-byte blocks run here. A 100-byte input runs one block and leaves 36 bytes,
        // a 64-byte input runs one block and leaves 0, and an empty input runs none.
        for (; offset <= input.Length - 64; offset += 64)
        {
            ProcessBlock(input, ref state, offset);
        }

        // The bit length is computed as a long so inputs over 256 MB do not overflow an int. For
        // example, 100 bytes gives 800.
        return FinalizeHash(input, offset, input.Length - offset, state, input.Length * 8L);
    }


    /// <span class="code-summary">Called during the final op loop. Will pad data before the last operation</span>
    internal static byte[] FinalizeHash(byte[] input, int start, int remaining, UIntQuad state, long total)
    {
        // chunk for the 512-bit (64 byte) padded
        byte[] chunk = new byte[64];

        // the bit length is appended in little endian format
        byte[] totalBytes = System.BitConverter.GetBytes(total);

        // remaining is 0 to 63 here, so the tail always fits in one chunk and chunk[remaining] is
        // always in range.
        Array.Copy(input, start, chunk, 0, remaining);

        // The 0x80 marker follows the data even when remaining is 0.
        chunk[remaining] = 0x80;
        // The 8-byte length must occupy bytes 56 to 63. It fits in this block only when the tail
        // plus the marker ends before byte 56.
        if (remaining < 56)
        {
            Array.Copy(totalBytes, 0, chunk, 56, 8);
            ProcessBlock(chunk, ref state, 0);
        }
        else
        {
            // With 56 to 63 tail bytes, the marker shares this block and the length needs a second
            // block of zeros. For example, remaining 60 puts 0x80 at byte 60 and processes two
            // blocks.
            ProcessBlock(chunk, ref state, 0);
            // the first chunk block is now updated, any second op must then be 64 zeros followed
            // by the ulong/long input bytes - which will then be op
            chunk = new byte[64];
            Array.Copy(totalBytes, 0, chunk, 56, 8);
            ProcessBlock(chunk, ref state, 0);
        }

        // The 'state' members now contain the current state of the MD5
        // generation. Produce the byte[] result.
        byte[] result = new byte[16];

        // BitConverter writes each word in platform byte order, as it does the length bytes above.
        // Standard MD5 output expects little-endian words.
        Array.Copy(BitConverter.GetBytes(state.Left), 0, result, 0, 4);
        Array.Copy(BitConverter.GetBytes(state.Top), 0, result, 4, 4);
        Array.Copy(BitConverter.GetBytes(state.Right), 0, result, 8, 4);
        Array.Copy(BitConverter.GetBytes(state.Bottom), 0, result, 12, 4);

        return result;
    }

    /// <span class="code-summary">Update the MD5 state by processing a single 512-bit chunk. This loop is fairly CPU intensive</span>
    internal static void ProcessBlock(byte[] input, ref UIntQuad state, int offset)
    {
        uint a, b, c, d;

        // Reads 64 bytes from offset, so callers must pass an offset with a full block behind it.
        uint[] block = ToUInt32Block(input, offset);

        a = state.Left;
        b = state.Top;
        c = state.Right;
        d = state.Bottom;

        // Round 1 uses F with shifts 7, 12, 17 and 22 over words 0 to 15 in order. The roles of a,
        // d, c and b rotate each step, so reordering any line changes the digest.
        a = F(a, b, c, d, block[0], 7, 0xd76aa478);
        d = F(d, a, b, c, block[1], 12, 0xe8c7b756);
        c = F(c, d, a, b, block[2], 17, 0x242070db);
        b = F(b, c, d, a, block[3], 22, 0xc1bdceee);
        a = F(a, b, c, d, block[4], 7, 0xf57c0faf);
        d = F(d, a, b, c, block[5], 12, 0x4787c62a);
        c = F(c, d, a, b, block[6], 17, 0xa8304613);
        b = F(b, c, d, a, block[7], 22, 0xfd469501);
        a = F(a, b, c, d, block[8], 7, 0x698098d8);
        d = F(d, a, b, c, block[9], 12, 0x8b44f7af);
        c = F(c, d, a, b, block[10], 17, 0xffff5bb1);
        b = F(b, c, d, a, block[11], 22, 0x895cd7be);
        a = F(a, b, c, d, block[12], 7, 0x6b901122);
        d = F(d, a, b, c, block[13], 12, 0xfd987193);
        c = F(c, d, a, b, block[14], 17, 0xa679438e);
        b = F(b, c, d, a, block[15], 22, 0x49b40821);

        // Round 2 uses G with shifts 5, 9, 14 and 20, and the word index steps by 5 mod 16
        // starting from 1.
        a = G(a, b, c, d, block[1], 5, 0xf61e2562);
        d = G(d, a, b, c, block[6], 9, 0xc040b340);
        c = G(c, d, a, b, block[11], 14, 0x265e5a51);
        b = G(b, c, d, a, block[0], 20, 0xe9b6c7aa);
        a = G(a, b, c, d, block[5], 5, 0xd62f105d);
        d = G(d, a, b, c, block[10], 9, 0x2441453);
        c = G(c, d, a, b, block[15], 14, 0xd8a1e681);
        b = G(b, c, d, a, block[4], 20, 0xe7d3fbc8);
        a = G(a, b, c, d, block[9], 5, 0x21e1cde6);
        d = G(d, a, b, c, block[14], 9, 0xc33707d6);
        c = G(c, d, a, b, block[3], 14, 0xf4d50d87);
        b = G(b, c, d, a, block[8], 20, 0x455a14ed);
        a = G(a, b, c, d, block[13], 5, 0xa9e3e905);
        d = G(d, a, b, c, block[2], 9, 0xfcefa3f8);
        c = G(c, d, a, b, block[7], 14, 0x676f02d9);
        b = G(b, c, d, a, block[12], 20, 0x8d2a4c8a);

        // Round 3 uses H with shifts 4, 11, 16 and 23, and the word index steps by 3 mod 16
        // starting from 5.
        a = H(a, b, c, d, block[5], 4, 0xfffa3942);
        d = H(d, a, b, c, block[8], 11, 0x8771f681);
        c = H(c, d, a, b, block[11], 16, 0x6d9d6122);
        b = H(b, c, d, a, block[14], 23, 0xfde5380c);
        a = H(a, b, c, d, block[1], 4, 0xa4beea44);
        d = H(d, a, b, c, block[4], 11, 0x4bdecfa9);
        c = H(c, d, a, b, block[7], 16, 0xf6bb4b60);
        b = H(b, c, d, a, block[10], 23, 0xbebfbc70);
        a = H(a, b, c, d, block[13], 4, 0x289b7ec6);
        d = H(d, a, b, c, block[0], 11, 0xeaa127fa);
        c = H(c, d, a, b, block[3], 16, 0xd4ef3085);
        b = H(b, c, d, a, block[6], 23, 0x4881d05);
        a = H(a, b, c, d, block[9], 4, 0xd9d4d039);
        d = H(d, a, b, c, block[12], 11, 0xe6db99e5);
        c = H(c, d, a, b, block[15], 16, 0x1fa27cf8);
        b = H(b, c, d, a, block[2], 23, 0xc4ac5665);

        a = I(a, b, c, d, block[0], 6, 0xf4292244);
        d = I(d, a, b, c, block[7], 10, 0x432aff97);
        c = I(c, d, a, b, block[14], 15, 0xab9423a7);
        b = I(b, c, d, a, block[5], 21, 0xfc93a039);
        a = I(a, b, c, d, block[12], 6, 0x655b59c3);
        d = I(d, a, b, c, block[3], 10, 0x8f0ccc92);
        c = I(c, d, a, b, block[10], 15, 0xffeff47d);
        b = I(b, c, d, a, block[1], 21, 0x85845dd1);
        a = I(a, b, c, d, block[8], 6, 0x6fa87e4f);
        d = I(d, a, b, c, block[15], 10, 0xfe2ce6e0);
        c = I(c, d, a, b, block[6], 15, 0xa3014314);
        b = I(b, c, d, a, block[13], 21, 0x4e0811a1);
        a = I(a, b, c, d, block[4], 6, 0xf7537e82);
        d = I(d, a, b, c, block[11], 10, 0xbd3af235);
        c = I(c, d, a, b, block[2], 15, 0x2ad7d2bb);
        b = I(b, c, d, a, block[9], 21, 0xeb86d391);

        // The block result is added to the incoming state. In an unchecked context uint addition
        // wraps modulo 2^32, and the algorithm relies on that.
        state.Left += a;
        state.Top += b;
        state.Right += c;
        state.Bottom += d;
    }

    private static uint F(uint a, uint b, uint c, uint d, uint x, int s, uint t)
    {
        return b + RotateLeft(a + ((b & c) | ((~b) & d)) + x + t, s);
    }

    private static uint G(uint a, uint b, uint c, uint d, uint x, int s, uint t)
    {
        return b + RotateLeft(a + ((b & d) | (c & (~d))) + x + t, s);
    }

    private static uint H(uint a, uint b, uint c, uint d, uint x, int s, uint t)
    {
        return b + RotateLeft(a + (b ^ c ^ d) + x + t, s);
    }

    private static uint I(uint a, uint b, uint c, uint d, uint x, int s, uint t)
    {
        return b + RotateLeft(a + (c ^ (b | (~d))) + x + t, s);
    }

    private static uint RotateLeft(uint v, int bits)
    {
        // Every shift passed in lies between 4 and 23.
        return (v << bits) | (v >> (32 - bits));
    }

    private static uint[] ToUInt32Block(byte[] buffer, int offset)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(StringTable.Get2(1990692638), StringTable.Get2(1990692649));
        }

        // Words are assembled little-endian, so bytes 01 02 03 04 become 0x04030201.
        uint[] result = new uint[16];

        for (int i = 0; i < 16; i++)
        {
            result[i] = (uint)buffer[offset + (i * 4)];
            result[i] += (uint)buffer[offset + (i * 4) + 1] << 8;
            result[i] += (uint)buffer[offset + (i * 4) + 2] << 16;
            result[i] += (uint)buffer[offset + (i * 4) + 3] << 24;
        }

        return result;
    }
}

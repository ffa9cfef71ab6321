/*
 * Bytes enter one at a time. They collect into 8-byte big-endian words, 16 words fill a block, and
 * each full block is folded into the eight state words. fpg closes the message with padding and
 * the bit length, after which a subclass reads state0..state7 in WriteHash. The copy constructor
 * clones every buffer, counter and state word, so a running hash can be forked and the copies
 * finished separately.
 */
using System;

/// <summary>
/// The SHA-512 family machinery over 64-bit words and 128-byte blocks: buffering, padding (fpg)
/// and compression into state0..state7. A subclass sets the starting state in Reset and writes
/// the digest.
/// </summary>
public abstract class DigestBase
{
    /// <summary>
    /// Holds the bytes of the word being built; wordBufferOffset counts how many are filled (0-7
    /// between calls).
    /// </summary>
    private readonly byte[] wordBuffer = new byte[8];
    private int wordBufferOffset;
    /// <summary>
    /// Total bytes fed, padding included; fpg captures it before padding to form the length field.
    /// </summary>
    private long byteCount;
    /// <summary>
    /// The message schedule: slots 0-15 hold the block's words, and slots 16-79 are expanded from
    /// them in ProcessBlock.
    /// </summary>
    private readonly ulong[] w = new ulong[80];
    /// <summary>
    /// The number of complete words in the current block, 0-15 between calls.
    /// </summary>
    private int wordOffset;

    protected ulong state0, state1, state2, state3, state4, state5, state6, state7;

    protected DigestBase()
    {
        // Calling the virtual Reset here runs the subclass override before the subclass
        // constructor body has run.
        Reset();
    }

    protected DigestBase(DigestBase other)
    {
        Array.Copy(other.wordBuffer, 0, wordBuffer, 0, wordBuffer.Length);
        wordBufferOffset = other.wordBufferOffset;
        byteCount = other.byteCount;
        Array.Copy(other.w, 0, w, 0, w.Length);
        wordOffset = other.wordOffset;
        state0 = other.state0;
        state1 = other.state1;
        state2 = other.state2;
        state3 = other.state3;
        state4 = other.state4;
        state5 = other.state5;
        state6 = other.state6;
        state7 = other.state7;
    }

    public abstract string AlgorithmName { get; }

    public abstract int GetDigestSize();

    public abstract int WriteHash(byte[] buffer, int pos);

    public void Update(byte input)
    {
        wordBuffer[wordBufferOffset++] = input;
        if (wordBufferOffset == wordBuffer.Length)
        {
            // Words are read big-endian, so the first byte fed becomes the highest byte of the
            // word.
            w[wordOffset] = ByteConverter.BigEndianToUInt64(wordBuffer, 0);
            // The 16th word completes a 128-byte block, which is compressed at once; ProcessBlock
            // sets wordOffset back to 0.
            if (++wordOffset == 16)
            {
                ProcessBlock();
            }
            wordBufferOffset = 0;
        }
        byteCount++;
    }

    public void BlockUpdate(byte[] input, int offset, int length)
    {
        for (int i = 0; i < length; i++)
        {
            Update(input[offset + i]);
        }
    }

    /// <summary>
    /// Pads the message: the 0x80 byte, zeros, then the 128-bit length in bits (the high word
    /// holds what the shift moves out of the low one).
    /// </summary>
    protected void fpg()
    {
        // Example: for 20 bytes, low = 160 and high = 0. high becomes non-zero only from 2^61
        // bytes, whose bit count no longer fits in 64 bits.
        ulong lowBitLength = (ulong)byteCount << 3;
        ulong highBitLength = (ulong)byteCount >> 61;
        // Update counts padding bytes in byteCount too, which is why the length was captured
        // first.
        Update(128);
        // The zeros complete the current word, so wordOffset then counts whole words.
        while (wordBufferOffset != 0)
        {
            Update(0);
        }
        // The length needs words 14 and 15 free. If 15 words are used, that block is compressed
        // first and the length goes into a fresh, zeroed block. Example: a 112-byte message fills
        // 14 words, and the 0x80 word makes 15, so a second block is needed.
        if (wordOffset > 14)
        {
            ProcessBlock();
        }
        // The slots between the padding and word 14 are already zero, because Reset and
        // ProcessBlock clear words 0-15.
        w[14] = highBitLength;
        w[15] = lowBitLength;
        ProcessBlock();
    }

    /// <summary>
    /// Only the buffers and counters are cleared here; the state words are left to the subclass.
    /// </summary>
    public virtual void Reset()
    {
        byteCount = 0;
        wordBufferOffset = 0;
        Array.Clear(wordBuffer, 0, wordBuffer.Length);
        wordOffset = 0;
        Array.Clear(w, 0, w.Length);
    }

    private void ProcessBlock()
    {
        // Expands the block's 16 words into the full 80-word schedule.
        for (int t = 16; t < 80; t++)
        {
            w[t] = Sigma1(w[t - 2]) + w[t - 7] + Sigma0(w[t - 15]) + w[t - 16];
        }
        ulong a = state0, b = state1, c = state2, d = state3, e = state4, f = state5, g = state6, h = state7;
        for (int t = 0; t < 80; t++)
        {
            // t1 combines h, the rotated e, the choice of f or g bit by bit under e, the round
            // constant and the schedule word; t2 combines the rotated a with the bitwise majority
            // of a, b and c.
            ulong t1 = h + Sum1(e) + (e & f ^ ~e & g) + K[t] + w[t];
            ulong t2 = Sum0(a) + (a & b ^ a & c ^ b & c);
            h = g;
            g = f;
            f = e;
            e = d + t1;
            d = c;
            c = b;
            b = a;
            a = t1 + t2;
        }
        // The result is added to the running state, so each block builds on all earlier ones.
        state0 += a;
        state1 += b;
        state2 += c;
        state3 += d;
        state4 += e;
        state5 += f;
        state6 += g;
        state7 += h;
        wordOffset = 0;
        // Clearing words 0-15 lets fpg rely on unused slots being zero; words 16-79 are always
        // recomputed before use.
        Array.Clear(w, 0, 16);
    }

    /// <summary>
    /// Rotations are written as paired shifts: x &lt;&lt; 36 | x &gt;&gt; 28 rotates right by 28.
    /// </summary>
    private static ulong Sum0(ulong x)
    {
        return (x << 36 | x >> 28) ^ (x << 30 | x >> 34) ^ (x << 25 | x >> 39);
    }

    private static ulong Sum1(ulong x)
    {
        return (x << 50 | x >> 14) ^ (x << 46 | x >> 18) ^ (x << 23 | x >> 41);
    }

    private static ulong Sigma0(ulong x)
    {
        // Unlike Sum0 and Sum1, the last term is a plain shift, so its low bits are dropped.
        return (x << 63 | x >> 1) ^ (x << 56 | x >> 8) ^ x >> 7;
    }

    private static ulong Sigma1(ulong x)
    {
        return (x << 45 | x >> 19) ^ (x << 3 | x >> 61) ^ x >> 6;
    }

    /// <summary>
    /// One constant per round, indexed by t in ProcessBlock.
    /// </summary>
    private static readonly ulong[] K =
    {
        0x428a2f98d728ae22, 0x7137449123ef65cd, 0xb5c0fbcfec4d3b2f, 0xe9b5dba58189dbbc,
        0x3956c25bf348b538, 0x59f111f1b605d019, 0x923f82a4af194f9b, 0xab1c5ed5da6d8118,
        0xd807aa98a3030242, 0x12835b0145706fbe, 0x243185be4ee4b28c, 0x550c7dc3d5ffb4e2,
        0x72be5d74f27b896f, 0x80deb1fe3b1696b1, 0x9bdc06a725c71235, 0xc19bf174cf692694,
        0xe49b69c19ef14ad2, 0xefbe4786384f25e3, 0x0fc19dc68b8cd5b5, 0x240ca1cc77ac9c65,
        0x2de92c6f592b0275, 0x4a7484aa6ea6e483, 0x5cb0a9dcbd41fbd4, 0x76f988da831153b5,
        0x983e5152ee66dfab, 0xa831c66d2db43210, 0xb00327c898fb213f, 0xbf597fc7beef0ee4,
        0xc6e00bf33da88fc2, 0xd5a79147930aa725, 0x06ca6351e003826f, 0x142929670a0e6e70,
        0x27b70a8546d22ffc, 0x2e1b21385c26c926, 0x4d2c6dfc5ac42aed, 0x53380d139d95b3df,
        0x650a73548baf63de, 0x766a0abb3c77b2a8, 0x81c2c92e47edaee6, 0x92722c851482353b,
        0xa2bfe8a14cf10364, 0xa81a664bbc423001, 0xc24b8b70d0f89791, 0xc76c51a30654be30,
        0xd192e819d6ef5218, 0xd69906245565a910, 0xf40e35855771202a, 0x106aa07032bbd1b8,
        0x19a4c116b8d2d0c8, 0x1e376c085141ab53, 0x2748774cdf8eeb99, 0x34b0bcb5e19b48a8,
        0x391c0cb3c5c95a63, 0x4ed8aa4ae3418acb, 0x5b9cca4f7763e373, 0x682e6ff3d6b2b8a3,
        0x748f82ee5defb2fc, 0x78a5636f43172f60, 0x84c87814a1f0ab72, 0x8cc702081a6439ec,
        0x90befffa23631e28, 0xa4506cebde82bde9, 0xbef9a3f7b2c67915, 0xc67178f2e372532b,
        0xca273eceea26619c, 0xd186b8c721c0c207, 0xeada7dd6cde0eb1e, 0xf57d4f7fee6ed178,
        0x06f067aa72176fba, 0x0a637dc5a2c898a6, 0x113f9804bef90dae, 0x1b710b35131c471b,
        0x28db77f523047d84, 0x32caab7b40c72493, 0x3c9ebe0a15c9bebc, 0x431d67c49c100d4c,
        0x4cc5d4becb3e42b6, 0x597f299cfc657e2a, 0x5fcb6fab3ad6faec, 0x6c44198c4a475817
    };
}

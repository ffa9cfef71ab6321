using System;

/// <summary>
/// Message padding and word buffering for digests over 32-bit words and 64-byte blocks. A
/// subclass takes the words (ProcessWord), the bit length (ProcessLength) and compresses blocks
/// (ProcessBlock).
/// </summary>
public abstract class HashAlgorithmBase
{
    private readonly byte[] wordBuffer = new byte[4];
    private int wordBufferOffset;
    private long byteCount;

    protected HashAlgorithmBase()
    {
    }

    protected HashAlgorithmBase(HashAlgorithmBase other)
    {
        Array.Copy(other.wordBuffer, 0, wordBuffer, 0, wordBuffer.Length);
        wordBufferOffset = other.wordBufferOffset;
        byteCount = other.byteCount;
    }

    public abstract string Name { get; }

    public abstract int HashSize();

    public abstract int DoFinal(byte[] hash, int i);

    internal abstract void ProcessWord(byte[] buffer, int i);

    internal abstract void ProcessLength(long length);

    internal abstract void ProcessBlock();

    public void Update(byte input)
    {
        wordBuffer[wordBufferOffset++] = input;
        if (wordBufferOffset == wordBuffer.Length)
        {
            ProcessWord(wordBuffer, 0);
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
    /// Appends the 0x80 byte, zeros up to a word boundary, then the message length in bits.
    /// </summary>
    public void Finish()
    {
        long bitLength = byteCount << 3;
        Update(128);
        while (wordBufferOffset != 0)
        {
            Update(0);
        }
        ProcessLength(bitLength);
        ProcessBlock();
    }

    public virtual void Init()
    {
        byteCount = 0;
        wordBufferOffset = 0;
        Array.Clear(wordBuffer, 0, wordBuffer.Length);
    }
}

public abstract partial class ByteCodec : ICompressor
{
    public abstract void Init(bool forEncoding, EncodingOptions options);
    public abstract int GetProcessSize(int length);
    public abstract int DecodeInt(int length);
    public abstract byte[] Process(byte input);
    public abstract byte[] ProcessRange(byte[] input, int offset, int length);
    public abstract byte[] DecodeRange(byte[] input, int offset, int length);
    public abstract byte[] Flush();

    protected ByteCodec()
    {
    }

    protected static readonly byte[] EmptyBytes = new byte[0];

    /// <summary>
    /// Encodes one byte through Process and copies the result to output at outOffset. A null result
    /// writes nothing and returns 0. The size check runs before any copy, so a result that does not
    /// fit throws OperationException and leaves output untouched. For example, with output length
    /// 10, outOffset 8 and a 3-byte result, 8 + 3 = 11 &gt; 10 throws.
    /// </summary>
    public virtual int ProcessInto(byte input, byte[] output, int outOffset)
    {
        byte[] result = Process(input);
        if (result == null)
        {
            return 0;
        }

        if (outOffset + result.Length > output.Length)
        {
            throw new OperationException(StringTable.Get2(1990692485));
        }

        result.CopyTo(output, outOffset);
        return result.Length;
    }

    /// <summary>
    /// Treats the whole array as the range 0..Length; a null input fails on input.Length.
    /// </summary>
    public virtual byte[] Process(byte[] input)
    {
        return ProcessRange(input, 0, input.Length);
    }

    public virtual int ProcessInto(byte[] input, byte[] output, int outOffset)
    {
        return ProcessRangeInto(input, 0, input.Length, output, outOffset);
    }

    /// <summary>
    /// Same null and bounds rules as the single-byte ProcessInto, applied to the ProcessRange
    /// result.
    /// </summary>
    public virtual int ProcessRangeInto(byte[] input, int offset, int length, byte[] output, int outOffset)
    {
        byte[] result = ProcessRange(input, offset, length);
        if (result == null)
        {
            return 0;
        }

        if (outOffset + result.Length > output.Length)
        {
            throw new OperationException(StringTable.Get2(1990692485));
        }

        result.CopyTo(output, outOffset);
        return result.Length;
    }

    /// <summary>
    /// Decodes the whole array through DecodeRange.
    /// </summary>
    public virtual byte[] Decode(byte[] input)
    {
        return DecodeRange(input, 0, input.Length);
    }

    /// <summary>
    /// Returns the number of bytes copied, after the same fit check as ProcessInto.
    /// </summary>
    public virtual int Flush(byte[] output, int outOffset)
    {
        byte[] result = Flush();
        if (outOffset + result.Length > output.Length)
        {
            throw new OperationException(StringTable.Get2(1990692485));
        }

        result.CopyTo(output, outOffset);
        return result.Length;
    }

    public virtual int DecodeInto(byte[] input, byte[] output, int outOffset)
    {
        return DecodeRangeInto(input, 0, input.Length, output, outOffset);
    }

    /// <summary>
    /// Writes the ProcessRange output and then the Flush output directly after it, and returns the
    /// sum of the two. For example, if 5 bytes are processed at outOffset 2, the flushed bytes
    /// start at 7.
    /// </summary>
    public virtual int DecodeRangeInto(byte[] input, int offset, int length, byte[] output, int outOffset)
    {
        int written = ProcessRangeInto(input, offset, length, output, outOffset);
        written += Flush(output, outOffset + written);
        return written;
    }
}

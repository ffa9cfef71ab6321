/*
 * Wraps another buffer writer and exposes only its first length bytes. Writes, Reset and GetCount
 * pass straight through to the inner writer, while GetSize and ReadInto are cut to the window. The
 * constructor rejects a null inner writer and a length greater than the inner size.
 */
using System;

public sealed class BitWindowStream : IBufferWriter
{
    private IBufferWriter inner;

    private int length;

    public BitWindowStream(IBufferWriter inner,int length)
    {
        if (inner == null)
            throw new ArgumentNullException("TAWR8");
        if (length > inner.GetSize())
            throw new ArgumentException("XRHEL");
        this.inner = inner;
        this.length = length;
    }

    public string DescribeRange()
    {
        // The window is reported in bits, so length 4 puts 32 between the two fixed strings.
        return this.inner.DescribeRange() + "DC78J" + (this.length * 8).ToString() + "WX8P7";
    }

    public int GetSize()
    {
        return this.length;
    }

    public void WriteByte(byte value)
    {
        this.inner.WriteByte(value);
    }

    public void Write(byte[] buffer,int offset,int count)
    {
        this.inner.Write(buffer, offset, count);
    }

    public int ReadInto(byte[] output,int offset)
    {
        // The whole inner buffer is read into a temporary array, and only the first length bytes
        // are copied to output at offset. With inner size 16 and length 4, 16 bytes are read and 4
        // are copied.
        byte[] full = new byte[this.inner.GetSize()];
        this.inner.ReadInto(full, 0);
        Array.Copy(full, 0, output, offset, this.length);
        return this.length;
    }

    public void Reset()
    {
        this.inner.Reset();
    }

    public int GetCount()
    {
        return this.inner.GetCount();
    }
}

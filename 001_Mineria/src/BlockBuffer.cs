/*
 * Collects bytes into a fixed buffer and hands them to an ICipherTransform only in complete
 * buffer-sized chunks. Any leftover tail is kept for the next call. TransformByte and
 * TransformBlocks share buffer and bufferUsed, so calls of either kind can be mixed. Each returns
 * the byte count the transform reported writing, which is 0 while the buffer is still filling.
 */
using System;

public sealed class BlockBuffer
{
    internal byte[] buffer;
    internal int bufferUsed;
    internal ICipherTransform blockTransform;

    public BlockBuffer(ICipherTransform transform, int size)
    {
        blockTransform = transform;
        // The buffer length must be a whole number of transform blocks, e.g. 48 for a 16-byte
        // block; 40 throws.
        if (size % transform.BlockSize != 0)
        {
            throw new ArgumentException(StringTable.Get2(1990703831));
        }
        buffer = new byte[size];
    }

    public int TransformByte(byte value, byte[] output, int outputOffset)
    {
        int written = 0;
        buffer[bufferUsed++] = value;
        if (bufferUsed == buffer.Length)
        {
            written = blockTransform.TransformBlock(buffer, 0, buffer.Length, output, outputOffset);
            bufferUsed = 0;
        }
        return written;
    }

    public int TransformBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        if (count < 0)
        {
            throw new ArgumentException(StringTable.Get2(1990692542));
        }

        int written = 0;
        // Example with a 16-byte buffer holding 10 bytes and count 30: the gap of 6 fills and
        // flushes the buffer, wholeBlocks is 16 and goes straight from input, and the last 8 bytes
        // stay buffered with bufferUsed 8.
        int gap = buffer.Length - bufferUsed;
        if (count >= gap)
        {
            Array.Copy(input, inputOffset, buffer, bufferUsed, gap);
            written += blockTransform.TransformBlock(buffer, 0, buffer.Length, output, outputOffset);
            bufferUsed = 0;
            count -= gap;
            inputOffset += gap;
            outputOffset += written;

            int wholeBlocks = count - count % buffer.Length;
            written += blockTransform.TransformBlock(input, inputOffset, wholeBlocks, output, outputOffset);
            count -= wholeBlocks;
            inputOffset += wholeBlocks;
        }

        if (count != 0)
        {
            Array.Copy(input, inputOffset, buffer, bufferUsed, count);
            bufferUsed += count;
        }
        return written;
    }
}

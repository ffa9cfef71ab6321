using System;

/// <summary>
/// Runs a block processor over data of any length, block by block. Encryption pads the last
/// block PKCS#7 style (1 to a whole block of bytes, each holding the pad length); decryption
/// checks and strips that padding, so a wrong key almost always fails in DoFinal.
/// </summary>
public class BufferedCipher : Cipher
{
    private readonly IProcessor processor;
    private readonly byte[] buffer;
    private int bufferUsed;
    private bool forEncryption;

    public BufferedCipher(IProcessor processor)
    {
        this.processor = processor;
        buffer = new byte[processor.GetBlockSize()];
    }

    public override void Init(bool forEncryption, EncodingOptions parameters)
    {
        this.forEncryption = forEncryption;
        bufferUsed = 0;
        processor.Initialize(forEncryption, parameters);
    }

    public override int GetOutputSize(int length)
    {
        int total = length + bufferUsed;
        return forEncryption ? total - total % buffer.Length + buffer.Length : total;
    }

    /// <summary>
    /// A full buffer is only transformed once more input follows, so the last block always waits
    /// for DoFinal.
    /// </summary>
    public override int ProcessBytes(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
    {
        int written = 0;
        while (length > 0)
        {
            if (bufferUsed == buffer.Length)
            {
                written += processor.TransformBlock(buffer, 0, output, outputOffset + written);
                bufferUsed = 0;
            }
            int count = Math.Min(length, buffer.Length - bufferUsed);
            Array.Copy(input, inputOffset, buffer, bufferUsed, count);
            bufferUsed += count;
            inputOffset += count;
            length -= count;
        }
        return written;
    }

    public override int DoFinal(byte[] output, int outputOffset)
    {
        int size = buffer.Length;
        int written = 0;
        try
        {
            if (forEncryption)
            {
                if (bufferUsed == size)
                {
                    written = processor.TransformBlock(buffer, 0, output, outputOffset);
                    bufferUsed = 0;
                }
                byte pad = (byte)(size - bufferUsed);
                for (int i = bufferUsed; i < size; i++)
                {
                    buffer[i] = pad;
                }
                written += processor.TransformBlock(buffer, 0, output, outputOffset + written);
            }
            else
            {
                if (bufferUsed != size)
                {
                    throw new OperationException("last block incomplete in decryption");
                }
                processor.TransformBlock(buffer, 0, buffer, 0);
                int pad = buffer[size - 1];
                if (pad < 1 || pad > size)
                {
                    throw new OperationException("pad block corrupted");
                }
                for (int i = size - pad; i < size; i++)
                {
                    if (buffer[i] != pad)
                    {
                        throw new OperationException("pad block corrupted");
                    }
                }
                written = size - pad;
                Array.Copy(buffer, 0, output, outputOffset, written);
            }
        }
        finally
        {
            bufferUsed = 0;
            processor.Reset();
        }
        return written;
    }
}

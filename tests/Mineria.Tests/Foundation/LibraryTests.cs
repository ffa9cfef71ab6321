/*
 * Exercises BinaryHeap ordering, BlockBuffer's chunking over a pass-through transform,
 * Transcoder's hex text both ways, and CBC-chained Blowfish through CipherFeedbackTransform,
 * encrypting and then decrypting in place.
 */
using System;
using Mineria.Data;
using Mineria.Security;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// Orders by Key alone and carries the HeapIndex property that IHeapIndex asks for.
    /// </summary>
    sealed class Node : IComparable<Node>, IHeapIndex
    {
        public int Key;
        public int HeapIndex { get; set; }
        public int CompareTo(Node other) { return Key.CompareTo(other.Key); }
    }

    [Fact]
    public void BinaryHeapGivesTheSmallestFirstAndReordersAnUpdatedItem()
    {
        BinaryHeap<Node> heap = new BinaryHeap<Node>();
        Node late = new Node { Key = 9 };
        foreach (int key in new[] { 5, 3, 8 })
        {
            heap.Insert(new Node { Key = key });
        }
        heap.Insert(late);
        // Lowering the key after insertion does not reorder the heap by itself; Update must be
        // called, after which this node comes out first.
        late.Key = 1;
        heap.Update(late);
        Assert.Same(late, heap.Delete());
        Assert.Equal(3, heap.Delete().Key);
        Assert.Equal(5, heap.Delete().Key);
        Assert.Equal(8, heap.Delete().Key);
        // An empty heap gives null rather than throwing.
        Assert.Null(heap.Delete());
    }

    /// <summary>
    /// TransformBlock copies count bytes unchanged and returns count, so BlockBuffer's output can
    /// be compared with its input. The Encrypt and Decrypt members return 0 and are not called
    /// here.
    /// </summary>
    sealed class CopyTransform : ICipherTransform
    {
        public int BlockSize { get { return 8; } }
        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy(input, inputOffset, output, outputOffset, count);
            return count;
        }
        public int Encrypt() { return 0; }
        public int Encrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) { return 0; }
        public int Decrypt() { return 0; }
        public int Decrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) { return 0; }
    }

    [Fact]
    public void BlockBufferPassesOnlyWholeBuffersAndKeepsTheRest()
    {
        // A buffer of 16 is accepted and one of 12 is rejected with ArgumentException; the
        // transform's block size is 8.
        BlockBuffer buffer = new BlockBuffer(new CopyTransform(), 16);
        byte[] input = new byte[44];
        for (int i = 0; i < input.Length; i++)
        {
            input[i] = (byte)i;
        }
        byte[] output = new byte[64];
        // Four bytes are held and nothing is passed on yet.
        Assert.Equal(0, buffer.TransformBlocks(input, 0, 4, output, 0));
        // 12 fill the buffer, which is flushed, 16 go straight through and 12 wait.
        Assert.Equal(32, buffer.TransformBlocks(input, 4, 40, output, 0));
        // The 32 bytes that came out are input bytes 0 to 31 in order.
        Assert.Equal(new ArraySegment<byte>(input, 0, 32), new ArraySegment<byte>(output, 0, 32));
        // One more byte joins the 12 waiting, making 13 of 16, so nothing is written.
        Assert.Equal(0, buffer.TransformByte(44, output, 32));
        Assert.Throws<ArgumentException>(() => new BlockBuffer(new CopyTransform(), 12));
    }

    [Fact]
    public void TranscoderWritesLowerHexAndReadsItBackAcrossWhitespace()
    {
        Assert.Equal("00a7ff", Transcoder.ToText(new byte[] { 0x00, 0xA7, 0xFF }));
        // ToBytes accepts upper case and skips spaces and newlines, even between the two digits of
        // a byte, as in "A\n7".
        Assert.Equal(new byte[] { 0x00, 0xA7, 0xFF }, Transcoder.ToBytes("00 A\n7ff \n"));
    }

    [Fact]
    public void CipherFeedbackTransformChainsBlowfishBlocks()
    {
        // Eric Young's Blowfish CBC vector.
        byte[] key = Convert.FromHexString("0123456789ABCDEFF0E1D2C3B4A59687");
        byte[] iv = Convert.FromHexString("FEDCBA9876543210");
        byte[] data = new byte[32];
        // The 28 ASCII bytes leave the last 4 of the 32-byte block zero.
        System.Text.Encoding.ASCII.GetBytes("7654321 Now is the time for ").CopyTo(data, 0);
        string expected = "6B77B4D63006DEE605B156E27403979358DEB9E7154616D959F1652BD5FF92CC";

        CipherFeedbackTransform cbc = new CipherFeedbackTransform(new MineriaCipherProvider());
        cbc.Initialize(true, new StaticCoordinator(new KeyParameter(key), iv));
        byte[] output = new byte[32];
        // Each call transforms one 8-byte block, chained to the previous block.
        for (int i = 0; i < 32; i += 8)
        {
            cbc.TransformBlock(data, i, output, i);
        }
        Assert.Equal(expected, Convert.ToHexString(output));

        // Initializing again restarts the chain from the IV. Decryption works in place, with input
        // and output the same array.
        cbc.Initialize(false, new StaticCoordinator(new KeyParameter(key), iv));
        for (int i = 0; i < 32; i += 8)
        {
            cbc.TransformBlock(output, i, output, i);
        }
        Assert.Equal(data, output);
    }
}

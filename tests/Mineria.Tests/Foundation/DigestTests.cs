/*
 * Checks three hash classes against fixed test vectors by comparing lower-case hex. The tests also
 * show that one instance can hash a second message after finishing the first.
 */
using System;
using System.Text;
using Xunit;

public class DigestTests
{
    /// <summary>
    /// Convert.ToHexString gives upper case, so the result is lowered to match the expected
    /// strings; length allows printing only the start of a buffer.
    /// </summary>
    static string Hex(byte[] bytes, int length)
    {
        return Convert.ToHexString(bytes, 0, length).ToLowerInvariant();
    }

    static byte[] Bytes(string text)
    {
        return Encoding.ASCII.GetBytes(text);
    }

    // FIPS 180-2 examples: "abc" and the 112-byte two-block message, whose length spills into a
    // second block.
    const string TwoBlock = "abcdefghbcdefghicdefghijdefghijkefghijklfghijklmghijklmnhijklmnoijklmnopjklmnopqklmnopqrlmnopqrsmnopqrstnopqrstu";

    [Fact]
    public void BlockDigestIsSha512()
    {
        BlockDigest digest = new BlockDigest();
        byte[] hash = new byte[64];
        digest.BlockUpdate(Bytes("abc"), 0, 3);
        // WriteHash returns the number of bytes written, 64.
        Assert.Equal(64, digest.WriteHash(hash, 0));
        Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", Hex(hash, 64));

        // WriteHash resets, so the same instance hashes the next message from scratch.
        digest.BlockUpdate(Bytes(TwoBlock), 0, TwoBlock.Length);
        digest.WriteHash(hash, 0);
        Assert.Equal("8e959b75dae313da8cf4f72814fc143f8f7779c6eb9f7fa17299aeadb6889018501d289e4900f7e4331b99dec4b5433ac7d329eeb6dd26545e96e55b874be909", Hex(hash, 64));
    }

    [Fact]
    public void Sha256DigestIsSha224()
    {
        Sha256Digest digest = new Sha256Digest();
        byte[] hash = new byte[28];
        digest.BlockUpdate(Bytes("abc"), 0, 3);
        // DoFinal returns 28. The next message's expected value is its own hash alone, so DoFinal
        // also starts the instance afresh.
        Assert.Equal(28, digest.DoFinal(hash, 0));
        Assert.Equal("23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7", Hex(hash, 28));

        const string Long = "abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq";
        digest.BlockUpdate(Bytes(Long), 0, Long.Length);
        digest.DoFinal(hash, 0);
        Assert.Equal("75388b16512776cc5dba5da1fd890150b0c6455cb4f58b1952522525", Hex(hash, 28));
    }

    [Fact]
    public void Md5HashMatchesRfc1321()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hex(Md5Hash.ComputeHash("abc"), 16));
        // The empty string gives the digest of zero bytes.
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Hex(Md5Hash.ComputeHash(""), 16));
        // ComputeMd5 takes raw bytes; this 80-byte input spans more than one 64-byte block.
        Assert.Equal("57edf4a22be3c955ac49da2e2107b67a", Hex(Md5Hash.ComputeMd5(Bytes("12345678901234567890123456789012345678901234567890123456789012345678901234567890")), 16));
    }
}

/*
 * Buffers the message as big-endian 32-bit words and compresses each full 16-word block into eight
 * chaining words. ProcessLength reserves the last two words of the final block for the 64-bit
 * length. DoFinal runs the base class's Finish, writes only the first seven chaining words as 28
 * bytes, then resets through Init, so one instance can hash one message after another. The copy
 * constructor duplicates the mid-stream state so two digests can continue from a common prefix.
 */
using System;
using Mineria.Data;
using Mineria.Utils;

/// <summary>
/// Implements the SHA-224 hash algorithm.
/// </summary>
public sealed class Sha256Digest : HashAlgorithmBase {
	private uint h0;
	private uint h1;
	private uint h2;
	private uint h3;
	private uint h4;
	private uint h5;
	private uint h6;
	private uint h7;
	/// <summary>
	/// Count of words in the current block, 0 to 15 between calls; reaching 16 triggers
	/// compression.
	/// </summary>
	private int offset = 0;

	/// <summary>
	/// Message schedule: slots 0 to 15 hold the block, and slots 16 to 63 are derived from them in
	/// ProcessBlock.
	/// </summary>
	private uint[] m = new uint[0x40];

	public Sha256Digest() {
		m = new uint[0x40];
		Init();
	}

	public Sha256Digest(Sha256Digest clone) : base(clone) {
		h0 = clone.h0;
		h1 = clone.h1;
		h2 = clone.h2;
		h3 = clone.h3;
		h4 = clone.h4;
		h5 = clone.h5;
		h6 = clone.h6;
		h7 = clone.h7;
		Array.Copy(clone.m, 0, m, 0, clone.m.Length);
		offset = clone.offset;
	}

	public override string Name {
		get { return StringTable.Get2(1990701536); }
	}
	public override int HashSize() { return 28; }

	internal override void ProcessWord(byte[] buffer, int i) {
		m[offset] = ByteConverter.BigEndianToUInt32(buffer, i);
		if (++offset == 16) {
			ProcessBlock();
		}
	}

	internal override void ProcessLength(long length) {
		// At offset 15, slot 14 is already taken, so that block is compressed first and the length
		// lands in a fresh zeroed block.
		if (offset > 14) {
			ProcessBlock();
		}

		// The high 32 bits go in slot 14 and the low 32 bits in slot 15.
		m[14] = (uint)(length >> 32);
		m[15] = (uint)length;
	}

	public override int DoFinal(byte[] hash, int i) {
		Finish();
		// h7 is left out, because seven 4-byte words make the 28-byte result.
		ByteConverter.UInt32ToBigEndian(h0, hash, i);
		ByteConverter.UInt32ToBigEndian(h1, hash, i + 4);
		ByteConverter.UInt32ToBigEndian(h2, hash, i + 8);
		ByteConverter.UInt32ToBigEndian(h3, hash, i + 12);
		ByteConverter.UInt32ToBigEndian(h4, hash, i + 16);
		ByteConverter.UInt32ToBigEndian(h5, hash, i + 20);
		ByteConverter.UInt32ToBigEndian(h6, hash, i + 24);
		Init();
		return 28;
	}

	public override void Init() {
		base.Init();
		h0 = 0xC1059ED8;
		h1 = 0x367CD507;
		h2 = 0x3070DD17;
		h3 = 0xF70E5939;
		h4 = 0xFFC00B31;
		h5 = 0x68581511;
		h6 = 0x64F98FA7;
		h7 = 0xBEFA4FA4;
		offset = 0;
		Array.Clear(m, 0, m.Length);
	}

	internal override void ProcessBlock() {
		// Expands the 16 block words into 64; word i draws on words i-2, i-7, i-15 and i-16.
		for (int i = 16; i <= 63; ++i) {
			m[i] = sigma1(m[i - 2]) + m[i - 7] + sigma0(m[i - 15]) + m[i - 16];
		}

		uint a = h0;
		uint b = h1;
		uint c = h2;
		uint d = h3;
		uint e = h4;
		uint f = h5;
		uint g = h6;
		uint h = h7;
		int x = 0;

		// Eight passes of eight unrolled rounds give 64 rounds. Instead of shifting values down,
		// each round writes the letter whose role comes next, so after eight rounds a to h line up
		// again.
		for (int i = 0; i < 8; ++i) {
			h += Sigma1(e) + Ch(e, f, g) + RoundConstants[x] + m[x];
			d += h;
			h += Sigma0(a) + Maj(a, b, c); ++x;

			g += Sigma1(d) + Ch(d, e, f) + RoundConstants[x] + m[x];
			c += g;
			g += Sigma0(h) + Maj(h, a, b); ++x;

			f += Sigma1(c) + Ch(c, d, e) + RoundConstants[x] + m[x];
			b += f;
			f += Sigma0(g) + Maj(g, h, a); ++x;

			e += Sigma1(b) + Ch(b, c, d) + RoundConstants[x] + m[x];
			a += e;
			e += Sigma0(f) + Maj(f, g, h); ++x;

			d += Sigma1(a) + Ch(a, b, c) + RoundConstants[x] + m[x];
			h += d;
			d += Sigma0(e) + Maj(e, f, g); ++x;

			c += Sigma1(h) + Ch(h, a, b) + RoundConstants[x] + m[x];
			g += c;
			c += Sigma0(d) + Maj(d, e, f); ++x;

			b += Sigma1(g) + Ch(g, h, a) + RoundConstants[x] + m[x];
			f += b;
			b += Sigma0(c) + Maj(c, d, e); ++x;

			a += Sigma1(f) + Ch(f, g, h) + RoundConstants[x] + m[x];
			e += a;
			a += Sigma0(b) + Maj(b, c, d); ++x;
		}

		h0 += a;
		h1 += b;
		h2 += c;
		h3 += d;
		h4 += e;
		h5 += f;
		h6 += g;
		h7 += h;
		offset = 0;
		// Only slots 0 to 15 need clearing, since slots 16 to 63 are rewritten by the next
		// expansion.
		Array.Clear(m, 0, 16);
	}

	private static uint Ch(uint x, uint y, uint z) {
		// Takes each bit from y where x has a 1 and from z where x has a 0.
		return x & y ^ ~x & z;
	}

	private static uint Maj(uint x, uint y, uint z) {
		return x & y ^ x & z ^ y & z;
	}

	private static uint Sigma0(uint x) {
		return (x >> 2 | x << 30) ^ (x >> 13 | x << 19) ^ (x >> 22 | x << 10);
	}

	private static uint Sigma1(uint x) {
		return (x >> 6 | x << 26) ^ (x >> 11 | x << 21) ^ (x >> 25 | x << 7);
	}

	private static uint sigma0(uint x) {
		return (x >> 7 | x << 25) ^ (x >> 18 | x << 14) ^ x >> 3;
	}

	private static uint sigma1(uint x) {
		return (x >> 17 | x << 15) ^ (x >> 19 | x << 13) ^ x >> 10;
	}

	#region Static Arrays
	internal static readonly uint[] RoundConstants = {
		0x428A2F98, 0x71374491, 0xB5C0FBCF, 0xE9B5DBA5, 0x3956C25B, 0x59F111F1, 0x923F82A4,
		0xAB1C5ED5, 0xD807AA98, 0x12835B01, 0x243185BE, 0x550C7DC3, 0x72BE5D74, 0x80DEB1FE,
		0x9BDC06A7, 0xC19BF174, 0xE49B69C1, 0xEFBE4786, 0x0FC19DC6, 0x240CA1CC, 0x2DE92C6F,

		0x4A7484AA, 0x5CB0A9DC, 0x76F988DA, 0x983E5152, 0xA831C66D, 0xB00327C8, 0xBF597FC7,
		0xC6E00BF3, 0xD5A79147, 0x06CA6351, 0x14292967, 0x27B70A85, 0x2E1B2138, 0x4D2C6DFC,
		0x53380D13, 0x650A7354, 0x766A0ABB, 0x81C2C92E, 0x92722C85, 0xA2BFE8A1, 0xA81A664B,
		0xC24B8B70, 0xC76C51A3, 0xD192E819, 0xD6990624, 0xF40E3585, 0x106AA070, 0x19A4C116,
		0x1E376C08, 0x2748774C, 0x34B0BCB5, 0x391C0CB3, 0x4ED8AA4A, 0x5B9CCA4F, 0x682E6FF3,
		0x748F82EE, 0x78A5636F, 0x84C87814, 0x8CC70208, 0x90BEFFFA, 0xA4506CEB, 0xBEF9A3F7,
		0xC67178F2
	};
	#endregion
}

/*
 * Adapts BouncyCastle's Blowfish engine to IProcessor. Initialize must run first with the key and
 * the direction. After that, each TransformBlock call encrypts or decrypts one 8-byte block on its
 * own, with no chaining between blocks.
 */
using Org.BouncyCastle.Crypto.Engines;

namespace Mineria.Security
{
    /// <summary>
    /// The payload block cipher: Blowfish (64-bit blocks) keyed with the password bytes, 4 to 56 of
    /// them.
    /// </summary>
    public class MineriaCipherProvider : IProcessor
    {
        private readonly BlowfishEngine engine = new BlowfishEngine();

        public void Initialize(bool forEncryption, EncodingOptions options)
        {
            // options must be the non-BouncyCastle KeyParameter, or the cast throws
            // InvalidCastException. Its key bytes become BouncyCastle's key parameter.
            engine.Init(forEncryption, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(((KeyParameter)options).GetKey()));
        }

        public int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
        {
            // Reads 8 bytes at inputOffset, writes 8 at outputOffset and returns 8.
            return engine.ProcessBlock(input, inputOffset, output, outputOffset);
        }

        public string AlgorithmName
        {
            get { return engine.AlgorithmName; }
        }

        public int GetBlockSize()
        {
            return engine.GetBlockSize();
        }

        public void Reset()
        {
        }
    }
}

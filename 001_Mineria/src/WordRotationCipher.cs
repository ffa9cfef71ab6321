using Org.BouncyCastle.Crypto.Engines;

/// <summary>
/// The storage block cipher: RC5 with 32-bit words and 12 rounds (64-bit blocks), whose rounds
/// rotate each word by an amount taken from the other.
/// </summary>
public class WordRotationCipher : IProcessor
{
    private readonly RC532Engine engine = new RC532Engine();

    public void Initialize(bool forEncryption, EncodingOptions options)
    {
        engine.Init(forEncryption, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(((KeyParameter)options).GetKey()));
    }

    public int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
    {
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

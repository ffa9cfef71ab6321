/// <summary>
/// Initialized for one direction, it transforms one block between offsets and reports its block
/// size.
/// </summary>
public interface IProcessor {
    void Initialize(bool forEncryption, EncodingOptions options);
    int TransformBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
    string AlgorithmName { get; }
    int GetBlockSize();
    void Reset();
}

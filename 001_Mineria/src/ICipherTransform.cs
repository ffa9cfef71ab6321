/// <summary>
/// Encrypts, decrypts or transforms byte ranges from an input array into an output array at an
/// offset, and exposes a BlockSize.
/// </summary>
public interface ICipherTransform {
    int Encrypt();
    int Encrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    int Decrypt();
    int Decrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    int BlockSize { get; }
    int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
}

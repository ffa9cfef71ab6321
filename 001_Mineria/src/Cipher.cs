/// <summary>
/// A cipher over whole messages. Set/Init chooses direction and key, Transform/ProcessBytes takes
/// the data in parts, and FinalTransform/DoFinal writes what is left. The two sets of names do
/// the same.
/// </summary>
public abstract class Cipher
{
    public abstract void Init(bool forEncryption, EncodingOptions parameters);

    /// <summary>
    /// An upper bound for the output of the given input length together with the final step.
    /// </summary>
    public abstract int GetOutputSize(int length);

    public abstract int ProcessBytes(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

    public abstract int DoFinal(byte[] output, int outputOffset);

    public void Set(bool forEncryption, EncodingOptions parameters)
    {
        Init(forEncryption, parameters);
    }

    public int Transform(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
    {
        return ProcessBytes(input, inputOffset, length, output, outputOffset);
    }

    public int FinalTransform(byte[] output, int outputOffset)
    {
        return DoFinal(output, outputOffset);
    }
}

/*
 * Wraps a block processor so that each block is chained to the previous one, in the manner of
 * cipher block chaining. Initialize takes the starting vector from a StaticCoordinator, keeps it
 * in _key and passes the coordinator's inner parameters on to the wrapped processor. Reset copies
 * that vector back into _vector, so each new message restarts the chain. Because EncryptBlock and
 * DecryptBlock carry the chain in _vector between calls, blocks must be transformed in order.
 */
using System;

using Mineria.Network;
using Mineria.Utils;

public sealed class CipherFeedbackTransform : IProcessor
{
    /// <summary>
    /// All three arrays are one block long: the starting vector, the running chain value, and
    /// scratch space used while decrypting.
    /// </summary>
    private byte[] _key;
    private byte[] _vector;
    private byte[] _next;
    private int _size;
    private IProcessor _cryptographer;
    private bool _encrypting;

    public CipherFeedbackTransform(IProcessor cryptographer)
    {
        _cryptographer = cryptographer;
        _size = cryptographer.GetBlockSize();
        _key = new byte[_size];
        _vector = new byte[_size];
        _next = new byte[_size];
    }

    public IProcessor Inner()
    {
        return _cryptographer;
    }

    public void Initialize(bool encrypting, EncodingOptions primitive)
    {
        // setup
        _encrypting = encrypting;

        // check for initializing our upstream cryptographer
        if (primitive is StaticCoordinator)
        {
            var coordinator = (StaticCoordinator)primitive;

            var bytes = coordinator.GetVector();
            // The vector must be exactly one block, because Reset and the XOR loops work over
            // _size bytes.
            if (bytes.Length != _size) throw new ArgumentException("Vector size doesnt match cryptographer!");

            // copy our bytes into the key
            Array.Copy(bytes, 0, _key, 0, bytes.Length);

            // now change it to the post cryptographer
            primitive = coordinator.GetParameters();
        }

        // initialize crypto/decrypto
        Reset();
        _cryptographer.Initialize(_encrypting, primitive);
    }

    public string AlgorithmName
    {
        get
        {
            return _cryptographer.AlgorithmName + " (Downstream)";
        }
    }

    public bool IsPartialBlockOkay
    {
        get
        {
            return false;
        }
    }

    public int GetBlockSize()
    {
        return _cryptographer.GetBlockSize();
    }

    public int TransformBlock(byte[] inBuffer, int inBufferOffset, byte[] outBuffer, int outBufferOffset)
    {
        return _encrypting ? EncryptBlock(inBuffer, inBufferOffset, outBuffer, outBufferOffset) : DecryptBlock(inBuffer, inBufferOffset, outBuffer, outBufferOffset);
    }

    public void Reset()
    {
        Array.Copy(_key, 0, _vector, 0, _key.Length);
        Array.Clear(_next, 0, _next.Length);

        _cryptographer.Reset();
    }

    private int EncryptBlock(byte[] inBuffer, int inBufferOffset, byte[] outBuffer, int outBufferOffset)
    {
        if (inBufferOffset + _size > inBuffer.Length) throw new OperationException("Bad encryption, data does not match expected length.");

        // cascade together our bytes
        for (int i = 0; i < _size; i++) _vector[i] ^= inBuffer[inBufferOffset + i];

        // The previous ciphertext was already XORed into the plaintext, so C1 = E(V0 xor P1), then
        // C2 = E(C1 xor P2), with each output copied back as the chain value.
        int bytes = _cryptographer.TransformBlock(_vector, 0, outBuffer, outBufferOffset);

        // save our next vector
        Array.Copy(outBuffer, outBufferOffset, _vector, 0, _vector.Length);

        return bytes;
    }

    private int DecryptBlock(byte[] inBuffer, int inBufferOffset, byte[] outBuffer, int outBufferOffset)
    {
        if (inBufferOffset + _size > inBuffer.Length) throw new OperationException("Bad encryption, data does not match expected length.");

        // store off next vector
        Array.Copy(inBuffer, inBufferOffset, _next, 0, _size);

        // The ciphertext was saved into _next first, so it survives even when outBuffer is the
        // same array as inBuffer. The block then becomes P1 = D(C1) xor V0.
        int bytes = _cryptographer.TransformBlock(inBuffer, inBufferOffset, outBuffer, outBufferOffset);

        // cascade together our bytes
        for (int i = 0; i < _size; i++) outBuffer[outBufferOffset + i] ^= _vector[i];

        // swap our next vector
        byte[] swap = _vector;
        // Swapping the arrays makes the saved ciphertext the new chain value without allocating.
        // The old chain array becomes scratch for the next call.
        _vector = _next;
        _next = swap;

        return bytes;
    }
}

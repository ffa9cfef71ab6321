/*
 * Configured with Options, it serializes to a string and deserializes from bytes, optionally
 * starting at an offset.
 */
using Mineria.Data;

public interface ISerializer {
    void Configure(Options options);
    string Serialize();
    int Deserialize(byte[] data, int offset);
    int Deserialize(byte[] data);
}

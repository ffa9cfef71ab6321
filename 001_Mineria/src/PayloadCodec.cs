/*
 * Turns objects into password-encrypted bytes and back. Serializing goes from the object to JSON
 * with fastJSON, then to UTF-8, through GZip, and through a cipher keyed with the password's UTF-8
 * bytes. Deserializing runs the same steps backwards, and the Base64 methods wrap the byte
 * methods. Both sides need the same password.
 */
using System;
using System.IO;
using Ionic.Zlib;
using Mineria;
using Mineria.Security;

public static class PayloadCodec {
    private static Cipher _CreateCipher(string password, bool encrypt) {
        byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
        Cipher cryptoBlock = new BufferedCipher(new MineriaCipherProvider());
        cryptoBlock.Set(encrypt, new KeyParameter(passwordBytes));
        return cryptoBlock;
    }

    private static byte[] _CryptoTransform(Cipher cryptoBlock, byte[] bytes, int offset, int count) {
        // The buffer is sized by GetOutputSize; the bytes written by Transform and FinalTransform
        // are added up and only those are copied out, e.g. 32 written into a 48-byte buffer yields
        // a 32-byte array.
        int bufferSize = cryptoBlock.GetOutputSize(count);
        byte[] outputBytes = new byte[bufferSize];
        int outputOffset = cryptoBlock.Transform(bytes, offset, count, outputBytes, 0);
        int finalOffset = cryptoBlock.FinalTransform(outputBytes, outputOffset);
        int totalOutputSize = outputOffset + finalOffset;
        byte[] retBytes = new byte[totalOutputSize];
        System.Array.Copy(outputBytes, 0, retBytes, 0, totalOutputSize);
        return retBytes;
    }

    public static string SerializeToBase64<T>(T objectToEncrypt, string password) {
        byte[] encryptedBytes = SerializeToBytes<T>(objectToEncrypt, password);
        return Convert.ToBase64String(encryptedBytes);
    }
    public static T DeserializeFromBase64<T>(string objectToDecrypt, string password) {
        byte[] base64Bytes = Convert.FromBase64String(objectToDecrypt);
        return DeserializeFromBytes<T>(base64Bytes, password);
    }

    public static byte[] SerializeToBytes<T>(T objectToEncrypt, string password) {
        MemoryStream memoryStream = new MemoryStream();
        GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress);
        // Huffman-only compression is set before any data is written.
        gzipStream.Strategy = CompressionStrategy.HuffmanOnly;
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(fastJSON.JSON.ToJson(objectToEncrypt));
        gzipStream.Write(inputBytes, 0, inputBytes.Length);
        gzipStream.Flush();
        // Close writes the GZip trailer, so ToArray is read only after it; a MemoryStream still
        // returns its bytes once closed.
        gzipStream.Close();

        Cipher cryptoBlock = _CreateCipher(password, true);

        inputBytes = memoryStream.ToArray();
        return _CryptoTransform(cryptoBlock, inputBytes, 0, inputBytes.Length);
    }
    public static T DeserializeFromBytes<T>(byte[] objectToDecrypt, string password) {
        T retObject = default(T);

        Cipher cryptoBlock = _CreateCipher(password, false);

        // The whole input is decrypted before decompression starts.
        byte[] outputBytes = _CryptoTransform(cryptoBlock, objectToDecrypt, 0, objectToDecrypt.Length);
        
        MemoryStream memoryStream = new MemoryStream(outputBytes);
        GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
        StreamReader sr = new StreamReader(gzipStream);
        retObject = fastJSON.JSON.FromJson<T>(sr.ReadToEnd());
        sr.Close();
        return retObject;
    }
}

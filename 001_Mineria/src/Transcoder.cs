/*
 * Static helpers around one shared HexCodec that encode bytes and decode them back. ToText,
 * Transcode and TranscodeRange encode into a memory stream and return bytes or an ASCII string.
 * WriteTo and WriteRangeTo encode directly into a caller's stream and return the codec's count.
 * Decode and ToBytes go the other way, from bytes or from a string.
 */
using System.IO;

public sealed class Transcoder {
	/// <summary>
	/// A private constructor keeps the class from being instantiated; all members are static.
	/// </summary>
	private Transcoder() {
	}
	static readonly IBlockWriter _serializer = new HexCodec();

	public static string ToText( byte[] buffer ) {
		byte[] result = TranscodeRange( buffer, 0, buffer.Length );
		return TextEncoding.BytesToAsciiString( result );
	}

	public static string ToText( byte[] buffer, int start, int size ) {
		byte[] result = TranscodeRange( buffer, start, size );
		return TextEncoding.BytesToAsciiString( result );
	}

	public static byte[] Transcode( byte[] buffer ) {
		return TranscodeRange( buffer, 0, buffer.Length );
	}

	public static byte[] TranscodeRange( byte[] buffer, int start, int size ) {
		// Initial capacity is two output bytes per input byte, so 16 bytes reserve 32. The stream
		// grows if more is written.
		MemoryStream ms = new MemoryStream( size * 2 );
		_serializer.Encode( buffer, start, size, ms );
		return ms.ToArray();
	}

	public static int WriteTo( byte[] buffer, Stream stream ) {
		return _serializer.Encode( buffer, 0, buffer.Length, stream );
	}

	public static int WriteRangeTo( byte[] buffer, int start, int size, Stream stream ) {
		return _serializer.Encode( buffer, start, size, stream );
	}

	public static byte[] Decode( byte[] input_buffer ) {
		// (n + 1) / 2 rounds up, so 7 input bytes reserve 4 output bytes.
		var output_ms = new MemoryStream( ( input_buffer.Length + 1 ) / 2 );
		_serializer.WriteChunk( input_buffer, 0, input_buffer.Length, output_ms );
		return output_ms.ToArray();
	}

	public static byte[] ToBytes( string str ) {
		var output_ms = new MemoryStream( ( str.Length + 1 ) / 2 );
		_serializer.Decode( str, output_ms );
		return output_ms.ToArray();
	}

	public static int ToStream( string str, Stream outputStream ) {
		return _serializer.Decode( str, outputStream );
	}
}

/// <summary>
/// Base of the parameter objects handed to a processor's Initialize (a key, a key with a vector).
/// </summary>
public class EncodingOptions
{
}

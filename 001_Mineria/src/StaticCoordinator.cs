/// <summary>
/// An initial vector together with the parameters for the inner processor.
/// </summary>
public class StaticCoordinator : EncodingOptions
{
    private readonly byte[] vector;
    private readonly EncodingOptions parameters;

    public StaticCoordinator(EncodingOptions parameters, byte[] vector)
    {
        this.parameters = parameters;
        this.vector = (byte[])vector.Clone();
    }

    public byte[] GetVector()
    {
        return vector;
    }

    public EncodingOptions GetParameters()
    {
        return parameters;
    }
}

/// <summary>
/// Settings a serializer or a decorated processor is configured with; the defaults serve every
/// caller.
/// </summary>
public sealed class Options
{
}

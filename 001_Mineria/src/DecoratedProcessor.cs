/// <summary>
/// Wraps another EncodingOptions with an Options instance, rejecting null for either, and hands
/// both back unchanged; ResolveOptions simply delegates to GetOptions.
/// </summary>
public sealed class DecoratedProcessor : EncodingOptions {
    private readonly EncodingOptions inner;
    private readonly Options options;

    public DecoratedProcessor(EncodingOptions inner, Options options) {
        if (inner == null) {
            throw new System.ArgumentNullException(StringTable.Get2(1990702066));
        }
        // The object cast makes this a reference null check, bypassing any == operator that
        // Options may overload.
        if ((object)options == null) {
            throw new System.ArgumentNullException(StringTable.Get2(1990701965));
        }
        this.inner = inner;
        this.options = options;
    }

    /// <summary>
    /// Each instance built this way gets its own new Options.
    /// </summary>
    public DecoratedProcessor(EncodingOptions inner) : this(inner, new Options()) {
    }

    public Options ResolveOptions() {
        return GetOptions();
    }

    public Options GetOptions() {
        return options;
    }

    public EncodingOptions GetInnerProcessor() {
        return inner;
    }
}

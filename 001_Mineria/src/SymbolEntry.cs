/// <summary>
/// JSON-mapped record of symbol, byte index and order; axd and axe are unserialised read-only
/// aliases of Symbol and Index.
/// </summary>
public sealed class SymbolEntry {

    [fastJSON.SerializedName("Symbol")]
    public string Symbol;

    [fastJSON.SerializedName("Index")]
    public byte Index;

    [fastJSON.SerializedName("Order")]
    public int Order;

    [fastJSON.Transient] public string axd { get { return Symbol; } }
    [fastJSON.Transient] public byte axe { get { return Index; } }
}

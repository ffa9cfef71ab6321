/// <span class="code-summary">Serialized pair of an identifier and an amount</span>
public sealed class IdValuePair
{
    /// <span class="code-summary">Identifier</span>
    [fastJSON.SerializedName("ID")]
    public string Id;

    /// <span class="code-summary">Amount</span>
    [fastJSON.SerializedName("A")]
    public int Amount;
}

using fastJSON;

/// <summary>
/// One entry of a record's ingredient list: an ingredient id and its count.
/// </summary>
public sealed class Ingredient
{
    [SerializedName("A")]
    public int IngredientId;

    [SerializedName("B")]
    public long Count;
}

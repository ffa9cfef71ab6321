using fastJSON;

/// <summary>
/// The JSON keys are the single letters, not the field names. Changing a letter changes which key
/// is read and written.
/// </summary>
public sealed class DataRecord
{
	[SerializedName("A")]
	public int Id;

	[SerializedName("B")]
	public string Name;

	[SerializedName("C")]
	public int Level;

	[SerializedName("D")]
	public string Label;

	[SerializedName("E")]
	public int Count;

	[SerializedName("F")]
	public int Rank;

	[SerializedName("G")]
	public float Ratio;

	[SerializedName("H")]
	public string Tag;

	[SerializedName("I")]
	public string Key;

	[SerializedName("J")]
	public int Value;

	/// <summary>
	/// Milliseconds an ammo's object stays after its hit before going back to the pool.
	/// </summary>
	[SerializedName("K")]
	public int Delay;
}

using System;
using fastJSON;
using SH.Model;

public sealed class LootRecord {
	[SerializedName("A")]
	public Int64 OwnerId;

	[SerializedName("B")]
	public Int64 TargetId;

	[SerializedName("C")]
	public ResourceLoot Loot;

	[SerializedName("D")]
	public Int32 Level;


	/// <summary>
	/// Level is left out of the hash, and a missing loot contributes 0.
	/// </summary>
	public Int32 Hash {
		get {
			return MathUtils.ComputeHash(new object[] {
				OwnerId,
				TargetId,
				Loot == null ? 0 : Loot.Hash
			});
		}
	}
}

/// <summary>
/// Stat values by stat id: a side's bets are an array indexed by the id, a player's bonuses
/// [id, value] pairs.
/// </summary>
public static class acp
{
	public sealed class Stat
	{
		public int ID;

		/// <summary>
		/// Localized under the stat id's decimal text.
		/// </summary>
		public string Name
		{
			get { return Localization.Get(this.ID.ToString()); }
		}
	}

	/// <summary>
	/// 0 for an id outside the array or a null array.
	/// </summary>
	public static int kel(int id, int[] values)
	{
		return (values != null && 0 <= id && id < values.Length) ? values[id] : 0;
	}

	public static Stat kem(int id)
	{
		return new Stat { ID = id };
	}

	/// <summary>
	/// The raw value of a bonus given as [id, value] pairs; 0 when the player has none.
	/// </summary>
	public static int fvr(int id, long[][] bonus)
	{
		if (bonus != null)
		{
			foreach (long[] entry in bonus)
			{
				if (entry[0] == id)
				{
					return (int)entry[1];
				}
			}
		}
		return 0;
	}
}

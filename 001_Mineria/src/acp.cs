/// <summary>
/// Stat values by stat id: a side's values (bets, bonuses) are arrays indexed by the id.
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

	public static int fvr(int id, int[] bonus)
	{
		return kel(id, bonus);
	}
}

using System;

/// <summary>
/// String comparisons for StringComparers.
/// </summary>
public static class gj
{
	public static int caf(string x, string y)
	{
		return string.CompareOrdinal(x, y);
	}

	public static int cag(string x, string y)
	{
		return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
	}

	public static int cah(string x, string y)
	{
		return string.Compare(x, y, StringComparison.InvariantCulture);
	}

	public static int cai(string x, string y)
	{
		return string.Compare(x, y, StringComparison.CurrentCulture);
	}

	/// <summary>
	/// Ordinal, ignoring leading and trailing white space; null sorts first.
	/// </summary>
	public static int caj(string x, string y)
	{
		return string.CompareOrdinal((x == null) ? null : x.Trim(), (y == null) ? null : y.Trim());
	}
}

/*
 * Guild summary embedded in lord data. Its continent is looked up by GuildID, its display name
 * combines name and short code through a localized template, and its rank maps to an icon key
 * through Guild.GetRankKey.
 */
using fastJSON;

namespace SH.Model
{	
	public class GuildInfo
	{
		[SerializedName("A")]
		public string GuildID;
		[SerializedName("B")]
		public string GuildName;
		[SerializedName("C")]
		public string GuildShortCode;
		[SerializedName("D")]
		public int GuildRank;
		[SerializedName("E")]
		public int CoA;

		[Transient]
		public Continent Continent { get { return WorldMap.Current.GetContinentForEntity(GuildID); } }
		[Transient]
		public string NameWithShortCode
		{
			get
			{
				return TimeFormatter.FormatLocalized(StringTable.Get2(1990708001), new object[] { GuildName, GuildShortCode });
			}
		}
		[Transient]
		public string GuildRankIcon
		{ 
			get { return Guild.GetRankKey(GuildRank); } 
		}
	}
}

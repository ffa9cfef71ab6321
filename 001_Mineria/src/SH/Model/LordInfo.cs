/*
 * Observable summary of a player (lord) attached to armies and other map entities. It can be built
 * from a Player or a GuildMember, or refreshed in place through Assign. Accounts whose UserID
 * equals SYSTEM_JOURNAL_ENTITY_ID are treated as system accounts: they borrow the current player's
 * continent and show their plain name.
 */
using fastJSON;
using UnityEngine;
using Mineria.Data;

namespace SH.Model
{	
	public class LordInfo : ObservableEntity, IAssignable
	{
		/// <summary>
		/// IsSystemAccount compares UserID with this value, and Army.NameWithOwner uses the same
		/// text as a localization key.
		/// </summary>
		public const string SYSTEM_JOURNAL_ENTITY_ID = "sys-jnl";

		[SerializedName("A")]
		public string Name
		{
			get { return _Name; }
			set { _SetProperty(StringTable.Get2(1990702797), ref _Name, value); }
		}
		[Transient]
		string _Name;
		[SerializedName("B")]
		public string UserID
		{
			get { return _UserID; }
			set { _SetProperty(StringTable.Get2(1990685190), ref _UserID, value); }
		}
		[Transient]
		string _UserID;
		[Transient]
		public Continent Continent
		{
			// A system account has no map entity of its own, so it reports the current player's
			// continent instead of a lookup by UserID.
			get { return IsSystemAccount ? Player.Current.Continent : WorldMap.Current.GetContinentForEntity(UserID); }
		}
		[SerializedName("C")]
		public int Portrait
		{
			get { return _Portrait; }
			set { _SetProperty(StringTable.Get2(1990713186), ref _Portrait, value); }
		}
		[Transient]
		int _Portrait;
		[Transient]
		public string PortraitPrefab { get { return Player.GetPortraitPrefab(_Portrait); } }
		[SerializedName("D")]
		public GuildInfo GuildInfo
		{
			get { return _GuildInfo; }
			set { _SetProperty(StringTable.Get2(1990698961), ref _GuildInfo, value); }
		}
		[Transient]
		GuildInfo _GuildInfo;
		[SerializedName("E")]
		public long Power
		{
			get { return _Power; }
			set { _SetProperty(StringTable.Get2(1990708984), ref _Power, value); }
		}
		[Transient]
		long _Power;
		[SerializedName("F")]
		public int Faction
		{
			get { return _Faction; }
			set { _SetProperty(StringTable.Get2(1990707987), ref _Faction, value); }
		}
		[Transient]
		int _Faction;
		[Transient]
		public string FactionName { get { return Player.GetFactionName(_Faction); } }
		[Transient]
		public string FactionIcon { get { return Player.GetFactionIcon(_Faction); } }
		[Transient]
		public string FactionSymbol { get { return Player.GetFactionSymbol(_Faction); } }
		[SerializedName("G")]
		public long Honor
		{
			get { return _Honor; }
			set { _SetProperty(StringTable.Get2(1990697040), ref _Honor, value); }
		}
		[Transient]
		long _Honor;
		[SerializedName("H")]
		public string Title
		{
			get { return _Title; }
			set { _SetProperty(StringTable.Get2(1990719329), ref _Title, value); }
		}
		[Transient]
		string _Title;
		[Transient]
		public int VIPLevel { get { return 0; } }

		[Transient]
		public string NameWithShortCode
		{
			get
			{
				var name = Name;
				if(!IsSystemAccount)
				{
					// For system accounts this formatting is skipped and the bare Name is
					// returned.
					name = FormatNameWithShortCode(Continent, GuildInfo, Name);
				}
				return name;
			}
		}

		/// <summary>
		/// On the current player's continent, the guild short code is added only when a guild
		/// exists. On another continent, the continent name is always added, with the short code
		/// when a guild exists. So a lord on the player's own continent with no guild shows just
		/// the name.
		/// </summary>
		public static string FormatNameWithShortCode(Continent c, GuildInfo g, string n)
		{
			var name = n;
			if(Player.Current.Continent == c)
			{
				if(g != null)
				{
					name = string.Format(StringTable.Get2(1990718763), g.GuildShortCode, n);
				}
			}
			else
			{
				if(g != null)
				{ 
					name = string.Format(StringTable.Get2(1990685203), c.Name, g.GuildShortCode, n);
				}
				else
				{
					name = string.Format(StringTable.Get2(1990685242), c.Name, n);
				}
			}
			
			return name;
		}
		
		[Transient]
		public bool IsSystemAccount { get { return UserID == SYSTEM_JOURNAL_ENTITY_ID; } }
		/// <summary>
		/// Set and read directly, without going through _SetProperty like the serialized
		/// properties.
		/// </summary>
		[Transient]
		public bool IsCached
		{
			get { return _IsCached; }
			set { _IsCached = value; }
		}
		bool _IsCached;
		
		/// <summary>
		/// Ignores null or non-LordInfo arguments. Unlike Army.Assign it does not compare IDs
		/// first, so UserID itself is overwritten along with the other fields.
		/// </summary>
		public void Assign(object a)
		{
			var lord = a as LordInfo;
			if(lord != null)
			{
				UserID = lord.UserID;
				Name = lord.Name;
				Portrait = lord.Portrait;
				Faction = lord.Faction;
				Power = lord.Power;
				Honor = lord.Honor;
				GuildInfo = lord.GuildInfo;
				Title = lord.Title;
			}
		}

		public static LordInfo FromUser(Player l)
		{
			var info = new LordInfo();
			info.UserID = l.UserID;
			info.Name = l.Name;
			info.Portrait = l.Portrait;
			info.Faction = l.Faction;
			info.Power = l.Power;
			info.Honor = l.Honor;
			info.GuildInfo = l.GuildInfo;
			info.Title = l.Title;
			return info;
		}

		/// <summary>
		/// Guild fields come from the member's linkedData plus the member's own rank; CoA is not
		/// set, so it stays 0.
		/// </summary>
		public static LordInfo FromGuildMember(GuildMember m)
		{
			var info = new LordInfo();
			info.UserID = m.UserID;
			info.Name = m.Name;
			info.Portrait = m.Portrait; 
			info.Faction = m.Faction;
			info.Power = m.Power;
			info.Honor = m.Honor;
			info.GuildInfo = new GuildInfo() 
			{ 
				GuildID = m.linkedData.Id, 
				GuildName = m.linkedData.Name, 
				GuildShortCode = m.linkedData.ShortCode, 
				GuildRank = m.GuildRank 
			};
			return info;
		}

		/// <summary>
		/// Two nulls compare equal and one null compares unequal. Two instances are equal when
		/// their UserID values match, even if the objects are different.
		/// </summary>
		public static bool IsEqualWithNull(LordInfo a, LordInfo b)
		{
			var eq = false;
			if(a != null && b != null)
			{
				eq = a.UserID == b.UserID;
			}
			else
			{
				eq = (object)a == (object)b;
			}
			return eq;
		}
	}
}

/*
 * Holds one temple's state as read from JSON under short field names, with values derived from the
 * continent registry and the current player. OwnerFactionId and ContestingFaction use -1 for none,
 * as Create sets them. TextColor and the ownership checks compare the stored factions and guild
 * with the player's faction, guild and continent.
 */
using System;
using fastJSON;
using UnityEngine;

public sealed class TempleSlot
{
	[SerializedName("ID")]
	public string	TempleId;
	[SerializedName("A")]
	public int		SectionX;
	[SerializedName("B")]
	public int		SectionY;
	[SerializedName("C")]
	public int		OwnerFactionId;
	[SerializedName("D")]
	public int		ContestingFaction;
	[SerializedName("E")]
	public DateTime LastUpdated;
	[SerializedName("F")]
	public SH.Model.GuildInfo Owner;
	[SerializedName("G")]
	public string	Label;
	[SerializedName("H")]
	public DateTime	ContestStart;

	[Transient]
	public int							Zone
	{
		// Zone is 1-based and grows with SectionX first: with a section width of 10, SectionX 2
		// and SectionY 3 give 24.
		get { return (SectionX * ContinentRegistry.Current.ContinentSectionWidth + SectionY + 1); }
	}

	[Transient]
	public string						OwnerTitle
	{
		get { return (ContinentRegistry.Current.GetLordTitle(SectionX, SectionY)); }
	}

	[Transient]
	public int							TempleLevel
	{
		get { return (ContinentRegistry.Current.GetZoneLevel(SectionX, SectionY)); }
	}

	[Transient]
	public Continent					Continent
	{
		get { return (ContinentRegistry.Current.GetContinent(TempleId)); }
	}

	[Transient]
	public Color						TextColor
	{
		// White by default. Red on another continent, or when a faction other than the player's
		// contests the temple. Green when the player's own faction contests it and the owning
		// guild is the player's guild.
		get
		{
			Color						color				= DialogRoot.White();
			if (Continent.Id == Player.Current.Continent.Id)
			{
				if (ContestingFaction != -1)
				{
					if (ContestingFaction != Player.Current.Faction)
					{
						color		= DialogRoot.Red();
					}
					else
					{
						if (Owner != null && Player.Current.GuildInfo != null && Owner.GuildID == Player.Current.GuildInfo.GuildID)
						{
							color	= DialogRoot.Green();
						}
					}
				}
			}
			else
			{
				color				= DialogRoot.Red();
			}

			return (color);
		}
	}

	/// <summary>
	/// Both faction fields start at -1, so a new slot is not contested and has no owner faction.
	/// </summary>
	public static TempleSlot Create(int zone, int level)
	{
		TempleSlot block = new TempleSlot();
		block.SectionX = zone;
		block.SectionY = level;
		block.OwnerFactionId = -1;
		block.ContestingFaction = -1;
		return (block);
	}

	[Transient]
	public bool IsContested
	{
		// True only while a faction is set and the server time is before ContestStart plus the
		// protected span the registry gives for this section and faction.
		get
		{
			bool isContested = false;
			if (ContestingFaction != -1)
			{
				isContested = ServerClock.GetUtcNow() < ContestStart.AddSeconds((double)ContinentRegistry.Current.GetConquerProtectedTimeSpan(SectionX, SectionY, ContestingFaction));
			}
			return (isContested);
		}
	}

	[Transient]
	public int							OwnerFaction
	{
		// The owner counts only when ContestingFaction equals OwnerFactionId, and otherwise the
		// result is -1. Owner 3 with contest 3 gives 3; owner 3 with contest -1 gives -1.
		get
		{
			int						ownerFaction		= OwnerFactionId;

			if (ContestingFaction != OwnerFactionId)
			{
				ownerFaction		= -1;
			}
			
			return (ownerFaction);
		}
	}

	public bool IsOwnedByFaction(int o_faction)
	{
		return (OwnerFaction == o_faction);
	}

	/// <summary>
	/// False when either guild is missing; otherwise the guild ids are compared.
	/// </summary>
	public bool IsOwnedByGuild(SH.Model.GuildInfo o_guild_info)
	{
		bool ret = false;
		if(o_guild_info != null && Owner != null)
		{
			ret = Owner.GuildID == o_guild_info.GuildID;
		}
		return ret;
	}

	// The holder under the names the map's temple labels read it by.
	[Transient] public int					ceb				{ get { return OwnerFactionId; } }
	[Transient] public int					cec				{ get { return ContestingFaction; } }
	[Transient] public SH.Model.GuildInfo	cee				{ get { return Owner; } }
	[Transient] public string				cef				{ get { return Label; } }
	[Transient] public DateTime				cgv				{ get { return ContestStart; } }
	[Transient] public int					Faction			{ get { return OwnerFactionId; } }
	[Transient] public int					ShieldFaction	{ get { return ContestingFaction; } }
	[Transient] public SH.Model.GuildInfo	GuildInfo		{ get { return Owner; } }
	[Transient] public string				Name			{ get { return Label; } }
	[Transient] public DateTime				LastOwned		{ get { return ContestStart; } }
}

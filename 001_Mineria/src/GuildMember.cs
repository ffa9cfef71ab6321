/*
 * Holds one guild member as read from short serialized keys "A" to "J", with each stored property
 * routed through _SetProperty under its own name so that observers see changes. Faction name and
 * icon, portrait prefab and Lord are computed from the stored values on each read, while
 * selection, slot index and the linked Guild are local values with no serialized key.
 */
using Mineria.Data;
using fastJSON;
using UnityEngine;
using SH.Model;

public sealed class GuildMember :ObservableEntity
{
    [Transient]
    private string _Name;
    /// <summary>
    /// Plain field: unlike the properties below, assigning it makes no _SetProperty call.
    /// </summary>
    [SerializedName("B")]
    public string UserID;
    [SerializedName("A")]
    public string Name
    {
        get { return _Name; }
        set { _SetProperty("Name", ref _Name, value); }

    }
    
    [Transient]
    private int _Portrait;
    [SerializedName("C")]
    public int Portrait
	{
		get { return _Portrait; }
		set { _SetProperty("Portrait", ref _Portrait, value); }
	}

	/// <summary>
	/// Looked up through Player.iek on every read, so it follows Portrait changes without a
	/// notification of its own.
	/// </summary>
	[Transient]
	public string PortraitPrefab
	{
		get{ return Player.iek(_Portrait);}
	}

    [Transient]
    private int _GuildRank;
    [SerializedName("D")]
    public int GuildRank
    {
        get { return _GuildRank; }
        set { _SetProperty("GuildRank", ref _GuildRank, value); }
    }

    [Transient]
    private long _Honor;
    [SerializedName("E")]
    public long Honor
    {
        get { return _Honor; }
        set { _SetProperty("Honor", ref _Honor, value); }
    }

    [Transient]
    private int _Faction;
    [SerializedName("F")]
    public int Faction
    {
        get { return _Faction; }
        set { _SetProperty("Faction", ref _Faction, value); }
    }

    [Transient]
	public string FactionName
	{
		get{ return Player.ieg(_Faction);}
	}

	[Transient]
	public string FactionIcon
	{
		get{ return Player.iei(_Faction);}
	}

    [Transient]
    private long _TimeHelped;
    [SerializedName("H")]
    public long TimeHelped
    {
        get { return _TimeHelped; }
        set { _SetProperty("TimeHelped", ref _TimeHelped, value); }
    }
    
    [Transient]
    private long _Power;
    [SerializedName("I")]
    public long Power
    {
        get { return _Power; }
        set { _SetProperty("Power", ref _Power, value); }
    }

    [Transient]
    private long _StatsValue;
    [SerializedName("J")]
    public long StatsValue
    {
        get { return _StatsValue; }
        set { _SetProperty("StatsValue", ref _StatsValue, value); }
    }

    [Transient]
    private bool _IsSelected;
    /// <summary>
    /// Tagged only Transient, with no serialized key, yet it still notifies observers through
    /// _SetProperty.
    /// </summary>
    [Transient]
    public bool IsSelected
    {
        get { return _IsSelected; }
        set { _SetProperty("IsSelected", ref _IsSelected, value); }
    }

    [Transient]
    public int slotIndex;
    [Transient]
    public Guild linkedData;

    /// <summary>
    /// Built through LordInfo.FromGuildMember on every read rather than stored.
    /// </summary>
    [Transient]
    public LordInfo Lord
    {
        get
        {
            return LordInfo.FromGuildMember(this);
        }
    }
}

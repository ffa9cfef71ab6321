/*
 * Holds one guild's state as an observable, serializable entity and gathers the client-side rules
 * for joining or inviting into a guild. Server data arrives through the short serialized names on
 * each property. Assign merges a newer copy into an existing instance with the same Id inside one
 * BeginUpdate/EndUpdate batch. The member list is kept as an ObservableList and exposed as an
 * array for serialization. The static join and invite methods check permission, server, faction
 * and level against Player.Current in a fixed order, show the first failing error in a message
 * box, and send a GuildJoinRequest only when every check passes.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria;
using Mineria.Data;
using Mineria.Network;

public sealed partial class Guild : ObservableEntity, IAssignable
{
	/// <summary>
	/// Identity of the guild: Assign merges only from an object with the same Id, and Continent is
	/// looked up by it.
	/// </summary>
	[SerializedName("ID")]
	public string Id;
	[Transient]
	private string name;
	[Transient]
	private string shortCode;
    /// <summary>
    /// Set by MarkDirty and cleared whenever MembersArray is assigned, including from Assign.
    /// </summary>
    [Transient]
    public bool isDirty;
	[Transient]
	private long giftScore;
	[Transient]
	private long fund;
	[Transient]
	private int coa;
	[Transient]
	private string language;
	[Transient]
	private string leader;
	[Transient]
	private int joinType;
	[Transient]
	private int powerLvRequired;
	[Transient]
	private string description;
	[Transient]
	private int memberCount;
	[Transient]
	private int applicantCount;
	[Transient]
	private string recruitMessage;
	[Transient]
	private DateTime nextBroadcast;
	[Transient]
	private int faction;
	[Transient]
	private long power;
	[Transient]
	private long templeTime;
	[Transient]
	private GiftData[] gifts;
	[Transient]
	private long honor;
	[Transient]
	private bool isSelected;
    /// <summary>
    /// Left at zero for ordinary guilds; LoadingItem sets it to 1 and EmptyItem sets it to 2.
    /// </summary>
    [Transient]
    public int placeholderKind;
    [Transient]
    public string statusText;
    [Transient]
    private static Guild emptyItem;
    [Transient]
    private static Guild loadingItem;
    /// <summary>
    /// Unlike its neighbours this field has no Transient mark, and its property writes it without
    /// going through _SetProperty.
    /// </summary>
    private long guildStatsValue;
    [Transient]
    public ObservableList<GuildMember> members = new ObservableList<GuildMember>(StringTable.Get2(1990709151), true, true);

	/// <summary>
	/// Fixed table of language entries, read from the string table once when the type is first
	/// used.
	/// </summary>
	private static string[] languages = new string[]
	{
		StringTable.Get2(1990675574),
		StringTable.Get2(1990675475),
		StringTable.Get2(1990675519),
		StringTable.Get2(1990676444),
		StringTable.Get2(1990676473),
		StringTable.Get2(1990676359),
		StringTable.Get2(1990676386),
		StringTable.Get2(1990676302),
		StringTable.Get2(1990676329),
		StringTable.Get2(1990676342),
		StringTable.Get2(1990676242),
		StringTable.Get2(1990676286),
		StringTable.Get2(1990676185),
		StringTable.Get2(1990676197),
		StringTable.Get2(1990676100),
		StringTable.Get2(1990676132),
		StringTable.Get2(1990676033),
		StringTable.Get2(1990676079),
		StringTable.Get2(1990675979),
		StringTable.Get2(1990675990),
		StringTable.Get2(1990676021),
		StringTable.Get2(1990685137),
		StringTable.Get2(1990685169),
		StringTable.Get2(1990685087),
		StringTable.Get2(1990685116),
		StringTable.Get2(1990685017),
		StringTable.Get2(1990685029),
		StringTable.Get2(1990684930),
		StringTable.Get2(1990684975),
		StringTable.Get2(1990684873),
		StringTable.Get2(1990684886),
		StringTable.Get2(1990684917)
	};

    /// <summary>
    /// Gets the guild languages.
    /// </summary>
    /// <value>The languages.</value>
    public static string[] Languages
    {
        // Returns the shared static array itself, so a caller that writes into it changes the list
        // for every other caller.
        get
        {
            return languages;
        }
    }

	[SerializedName("A")]
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			// Like most setters here, this goes through the base _SetProperty helper with a
			// property key rather than writing the field; MembersArray and GuildStatsValue are the
			// two that write directly.
			_SetProperty<string>(StringTable.Get2(1990702797), ref name, value);
		}
	}
	[SerializedName("B")]
	public string ShortCode
	{
		get
		{
			return shortCode;
		}
		set
		{
			_SetProperty<string>(StringTable.Get2(1990684821), ref shortCode, value);
		}
	}
	[SerializedName("C")]
	public GuildMember[] MembersArray
	{
		get
		{
			return members.ToArray();
		}
		set
		{
			// The old members are dropped first, so a null value leaves the guild with an empty
			// list rather than keeping the previous members.
			members.Clear();
			if (value != null)
			{
				// Entries keep their positions: a null entry stays null in the new array and is
				// added as such, and only non-null ones are passed to CloneIfCloneable and linked.
				GuildMember[] array = new GuildMember[value.Length];
				for (int i = 0; i < value.Length; i++)
				{
					if (value[i] != null)
					{
						array[i] = ReferenceUtil.CloneIfCloneable<GuildMember>(value[i]);
						// Each member stored points back to this guild through linkedData.
						array[i].linkedData = this;
					}
				}
				members.AddRange(array);
			}
			// Loading a member set counts as clean and undoes any earlier MarkDirty.
			isDirty = false;
		}
	}
    [SerializedName("D")]
    public long GiftScore
    {
        get
        {
            return giftScore;
        }
        set
        {
            _SetProperty<long>(StringTable.Get2(1990707619), ref giftScore, value);
        }
    }
	[Transient]
	public int GiftLevel
	{
		get
		{
			// The level is resolved from the configured GuildGiftLevels table against the current
			// score.
			return GameConfig.Find(GameConfig.Current.GuildGiftLevels, GiftScore);
		}
	}
	[Transient]
	public long NextLevelGiftScore
	{
		get
		{
			// Calls the same lookup, but with the level one above the current one rather than with
			// a score.
			return GameConfig.Find(GameConfig.Current.GuildGiftLevels, GiftLevel + 1);
		}
	}
	[SerializedName("E")]
	public long Fund
	{
		get
		{
			return fund;
		}
		set
		{
			_SetProperty<long>(StringTable.Get2(1990708839), ref fund, value);
		}
	}
	[SerializedName("F")]
	public int CoA
	{
		get
		{
			return coa;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990684837), ref coa, value);
		}
	}
	[SerializedName("G")]
	public string Language
	{
		get
		{
			return language;
		}
		set
		{
			_SetProperty<string>(StringTable.Get2(1990697552), ref language, value);
		}
	}
	[SerializedName("H")]
	public string Leader
	{
		get
		{
			return leader;
		}
		set
		{
			_SetProperty<string>(StringTable.Get2(1990709218), ref leader, value);
		}
	}
	[SerializedName("I")]
	public int JoinType
	{
		get
		{
			return joinType;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990684863), ref joinType, value);
		}
	}
	[Transient]
	public string JoinTypeString
	{
		get
		{
			// Localized name of the current join type; empty for a value outside 0 to 2.
			return GetJoinTypeName(joinType);
		}
	}
	[SerializedName("J")]
	public int PowerLvRequired
	{
		get
		{
			return powerLvRequired;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990684750), ref powerLvRequired, value);
		}
	}
	[SerializedName("K")]
	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			_SetProperty<string>(StringTable.Get2(1990711945), ref description, value);
		}
	}
	[SerializedName("L")]
	public int MemberCount
	{
		get
		{
			return memberCount;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990684754), ref memberCount, value);
		}
	}
	[SerializedName("M")]
	public int ApplicantCount
	{
		get
		{
			return applicantCount;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990668432), ref applicantCount, value);
		}
	}
	[SerializedName("N")]
	public string RecruitMessage
	{
		get
		{
			return recruitMessage;
		}
		set
		{
			_SetProperty<string>(StringTable.Get2(1990684772), ref recruitMessage, value);
		}
	}
	[SerializedName("O")]
	public DateTime NextBoradcast
	{
		get
		{
			return nextBroadcast;
		}
		set
		{
			_SetProperty<DateTime>(StringTable.Get2(1990684681), ref nextBroadcast, value);
		}
	}
	[SerializedName("P")]
	public int Faction
	{
		get
		{
			return faction;
		}
		set
		{
			_SetProperty<int>(StringTable.Get2(1990707987), ref faction, value);
		}
	}
	[SerializedName("Q")]
	public long GuildStatsValue
	{
		get
		{
			return guildStatsValue;
		}
		set
		{
			// Writes the field directly, with no property key passed as in the other setters.
			guildStatsValue = value;
		}
	}
	[SerializedName("R")]
	public long Power
	{
		get
		{
			return power;
		}
		set
		{
			_SetProperty<long>(StringTable.Get2(1990708984), ref power, value);
		}
	}
	[SerializedName("S")]
	public long TempleTime
	{
		get
		{
			return templeTime;
		}
		set
		{
			_SetProperty<long>(StringTable.Get2(1990717868), ref templeTime, value);
		}
	}
	[SerializedName("T")]
	public GiftData[] Gifts
	{
		get
		{
			return gifts;
		}
		set
		{
			_SetProperty<GiftData[]>(StringTable.Get2(1990707607), ref gifts, value);
		}
	}
	[Transient]
	public GiftData[] NormalizedGifts
	{
		get
		{
			// A new array is built on every read, holding the elements stored in gifts.
			List<GiftData> list = new List<GiftData>();
			if (gifts != null)
			{
				for (int i = 0; i < gifts.Length; i++)
				{
					// A gift with no matching entry in the player's GuildGiftState defaults to
					// state 0.
					int state = 0;
					if (Player.Current.Gifts.GuildGiftState != null)
					{
						for (int j = 0; j < Player.Current.Gifts.GuildGiftState.Length; j++)
						{
							// The first entry whose GiftId matches decides the state, and later
							// duplicates are ignored.
							if (Player.Current.Gifts.GuildGiftState[j].GiftId == gifts[i].Id)
							{
								state = Player.Current.Gifts.GuildGiftState[j].State;
								break;
							}
						}
					}
					// Gifts in state 2 are left out; for states 0, 2 and 1 the result holds two
					// gifts, with states 0 and 1.
					if (state != 2)
					{
						// Reading this property also writes the player's state into the stored
						// gift, so gifts keeps the last state seen.
						gifts[i].State = state;
						list.Add(gifts[i]);
					}
				}
			}
			return list.ToArray();
		}
	}
	[SerializedName("S1")]
	public long Honor
	{
		get
		{
			return honor;
		}
		set
		{
			_SetProperty<long>(StringTable.Get2(1990697040), ref honor, value);
		}
	}
	[Transient]
	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			_SetProperty<bool>(StringTable.Get2(1990672619), ref isSelected, value);
		}
	}
	[Transient]
	public Continent Continent
	{
		get
		{
			// Looked up from the registry on every read, keyed by the guild Id.
			return ContinentRegistry.Current.FindById(Id);
		}
	}
    [Transient]
    public static Guild EmptyItem
    {
        get
        {
            // Created on first read and then shared, so anything written to it is seen by every
            // later caller.
            if (emptyItem == null)
            {
                Guild guild = new Guild();
                guild.placeholderKind = 2;
                emptyItem = guild;
            }
            return emptyItem;
        }
    }

    [Transient]
    public static Guild LoadingItem
    {
        get
        {
            // Same lazy shared instance pattern as EmptyItem, marked with placeholderKind 1.
            if (loadingItem == null)
            {
                Guild guild = new Guild();
                guild.placeholderKind = 1;
                loadingItem = guild;
            }
            return loadingItem;
        }
    }

	#region IAssignable

	/// <summary>
	/// Assign the specified guild.
	/// </summary>
	public void Assign(object a)
	{
		// An object of any other type, or a guild with a different Id, is ignored with no effect.
		Guild other = a as Guild;
        if (other != null && other.Id == Id)
        {
			// Groups the setter calls below between BeginUpdate and EndUpdate.
			BeginUpdate();
            Name = other.Name;
            ShortCode = other.ShortCode;
            GiftScore = other.GiftScore;
            Fund = other.Fund;
            CoA = other.CoA;
            Language = other.Language;
            Leader = other.Leader;
            JoinType = other.JoinType;
            PowerLvRequired = other.PowerLvRequired;
            Description = other.Description;
            MemberCount = other.MemberCount;
            ApplicantCount = other.ApplicantCount;
            RecruitMessage = other.RecruitMessage;
            NextBoradcast = other.NextBoradcast;
            Faction = other.Faction;
            // Id, Power, TempleTime, GuildStatsValue and IsSelected are not taken from other here.
            Honor = other.Honor;
            // A null Gifts on the source keeps the gifts already held.
            if (other.Gifts != null)
            {
                Gifts = other.Gifts;
            }
            // A source with no members leaves the current list alone; otherwise the member setter
            // replaces the list and clears isDirty.
            if (other.members.Count > 0)
            {
                MembersArray = other.MembersArray;
            }
			EndUpdate();
		}
	}

	#endregion IAssignable

	#region Public
    public void SetSubscription(bool subscribe)
    {
    	// The same channel and flag go out twice, once through a GuildUpdateRequest and once
    	// through a ChatHistoryHandler, each with its own request object.
    	GuildUpdateRequest updateRequest = new GuildUpdateRequest();
    	ChatHistoryRequest request = new ChatHistoryRequest();
    	request.Channel = Id;
    	request.IncludeHistory = subscribe;
    	updateRequest.Send(request);
    	ChatHistoryHandler historyHandler = new ChatHistoryHandler();
    	request = new ChatHistoryRequest();
    	request.Channel = Id;
    	request.IncludeHistory = subscribe;
    	historyHandler.Send(request);
    }
	/// <summary>
	/// The members' help requests come over the guild channel, so asking for them subscribes to it.
	/// </summary>
	public void RequestHelpOthersInfo(bool subscribe)
	{
		SetSubscription(subscribe);
	}
	public void NotifyStateChanged()
	{
		// Raises a change for a fixed key without changing any field; the next method does the
		// same with another key.
		_NotifyPropertyChanged(StringTable.Get2(1990706570));
	}
	public void NotifyLayoutChanged()
	{
		_NotifyPropertyChanged(StringTable.Get2(1990706589));
	}
	public void MarkDirty()
	{
		// The flag is set before the notification, so listeners already see the guild as dirty.
		isDirty = true;
		_NotifyPropertyChanged(StringTable.Get2(1990708243));
	}
	public static void JoinFromPlayer(Player player)
	{
		// Converts the player to lord info and runs the same checks as InviteLord.
		InviteLord(SH.Model.LordInfo.FromUser(player));
	}

	public static void InviteLord(SH.Model.LordInfo lord)
	{
		// The context carries the lord into the response handler, which runs on the main thread.
		JoinContext context = new JoinContext();
		context.lord = lord;
		// Checks run in this order: guild permission 2, same server, same faction, lord not yet in
		// a guild. The first failure shows its error and nothing is sent.
		if (Player.Current.HasGuildPermission(2))
		{
			if (context.lord.Continent.ServerId == Player.Current.Continent.ServerId)
			{
				if (context.lord.Faction == Player.Current.Faction)
				{
					if (context.lord.GuildInfo == null)
					{
						InviteRequest request = new InviteRequest();
						GuildJoinRequest payload = new GuildJoinRequest();
						// The target guild is the inviting player's own guild, not one passed in.
						payload.GuildId = Player.Current.GuildInfo.GuildID;
						payload.UserId = context.lord.UserID;
						request.Send(payload).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(context.OnInviteResponse));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_GUILD_ALREADY_JOINED_OTHER);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_FACTION);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_SERVER);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
		}
	}

	public static void RequestJoin(Guild guild)
	{
		// Join type 2 is rejected at once; types 0 and 1 go on to the server, faction and level
		// checks.
		if (guild.JoinType != 2)
		{
			if (guild.Continent.ServerId == Player.Current.Continent.ServerId)
			{
				if (guild.Faction == Player.Current.Faction)
				{
					// The player's level must reach the requirement: with PowerLvRequired 10,
					// level 10 passes and level 9 shows the not-enough error.
					if (Player.Current.Level >= guild.PowerLvRequired)
					{
						MailListRequest request = new MailListRequest();
						GuildJoinRequest payload = new GuildJoinRequest();
						payload.GuildId = guild.Id;
						// A response is handled by the static OnJoinRequested on the main thread.
						request.Send(payload).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(OnJoinRequested));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_GUILD_NOT_ENOUGH_FAME);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_FACTION);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_SERVER);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_GUILD_JOIN_CLOSED);
		}
	}

	public static void JoinOpenGuild(Guild guild, Action callback)
	{
		// The context keeps the caller's callback for the response handler.
		JoinCallbackContext context = new JoinCallbackContext();
		context.callback = callback;
		// Only join type 0 passes here; 1 and 2 both show the join-closed error, whereas
		// RequestJoin lets type 1 through.
		if (guild.JoinType == 0)
		{
			if (guild.Continent.ServerId == Player.Current.Continent.ServerId)
			{
				if (guild.Faction == Player.Current.Faction)
				{
					if (Player.Current.Level >= guild.PowerLvRequired)
					{
						ActivityRequest request = new ActivityRequest();
						GuildJoinRequest payload = new GuildJoinRequest();
						payload.GuildId = guild.Id;
						request.Send(payload).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(context.OnJoinResponse));
					}
					else
					{
						MessageBox.Show(ServerErrorCode.ERROR_GUILD_NOT_ENOUGH_FAME);
					}
				}
				else
				{
					MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_FACTION);
				}
			}
			else
			{
				MessageBox.Show(ServerErrorCode.ERROR_GUILD_DIFFERENT_SERVER);
			}
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_GUILD_JOIN_CLOSED);
		}
	}

	public static string GetRankName(int rank)
	{
		// Ranks 0 to 5 map to localized names; any other value returns an empty string.
		string result = string.Empty;
		switch (rank)
		{
		case 0:
			result = Localization.Get(StringTable.Get2(1990719789));
			break;
		case 1:
			result = Localization.Get(StringTable.Get2(1990719687));
			break;
		case 2:
			result = Localization.Get(StringTable.Get2(1990719733));
			break;
		case 3:
			result = Localization.Get(StringTable.Get2(1990719653));
			break;
		case 4:
			result = Localization.Get(StringTable.Get2(1990684701));
			break;
		case 5:
			result = Localization.Get(StringTable.Get2(1990684711));
			break;
		}
		return result;
	}

	public static string GetRankKey(int rank)
	{
		// Returns the raw key, not localized text, and null for a rank outside 0 to 5, where
		// GetRankName returns an empty string.
		string result = null;
		switch (rank)
		{
		case 5:
			result = StringTable.Get2(1990685647);
			break;
		case 4:
			result = StringTable.Get2(1990685651);
			break;
		case 3:
			result = StringTable.Get2(1990719566);
			break;
		case 2:
			result = StringTable.Get2(1990719646);
			break;
		case 1:
			result = StringTable.Get2(1990719727);
			break;
		case 0:
			result = StringTable.Get2(1990719795);
			break;
		}
		return result;
	}

	public static string GetJoinTypeName(int joinType)
	{
		// Join types 0 to 2 map to localized names; other values return an empty string.
		string result = string.Empty;
		switch (joinType)
		{
		case 0:
			result = Localization.Get(StringTable.Get2(1990685692));
			break;
		case 1:
			result = Localization.Get(StringTable.Get2(1990685593));
			break;
		case 2:
			result = Localization.Get(StringTable.Get2(1990685606));
			break;
		}
		return result;
	}
	#endregion

	#region Private
	private static void OnJoinRequested(GuildResponse response, Message message)
	{
		// A failed response falls through, and nothing is shown here.
		if (BaseResponse.SUCCESS(response))
		{
			if (response.FirstJoin)
			{
				// Only a first join records the time from the player's creation to now with
				// analytics.
				AnalyticsService.GetInstance().TrackDuration(ServerClock.Now() - Player.Current.CreatedAt);
			}
			MessageBox.Show(Localization.Get(StringTable.Get2(1990685507)));
		}
	}

	private sealed partial class JoinContext
	{
		/// <summary>
		/// Lord being invited, kept for the invite response handler.
		/// </summary>
		internal SH.Model.LordInfo lord;
	}

	private sealed partial class JoinCallbackContext
	{
		/// <summary>
		/// Caller's action, kept for the join response handler.
		/// </summary>
		internal Action callback;
	}
	#endregion
}

public sealed class GuildMemberRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    /// <summary>
    /// The base receives a fixed numeric code and a name from the string table, for
    /// GuildJoinRequest payloads answered by GuildResponse.
    /// </summary>
    public GuildMemberRequest() : base(912, StringTable.Get2(1990688466))
	{
	}
}

/// <summary>
/// Milestones the reward collection.
/// </summary>
public sealed class ClaimRewardRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
	/// <summary>
	/// Pairs ClaimRewardPayload with ClaimRewardResponse under its own fixed code and name.
	/// </summary>
	public ClaimRewardRequest() : base(123, StringTable.Get2(1990682350))
	{
	}
}

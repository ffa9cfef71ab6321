/*
 * Holds one player's server data in fields and properties mapped to short serialized keys through
 * SerializedName; members marked Transient are not stored. Observable properties pass their own
 * name to _SetProperty on every write. The current player is a static instance read lazily from
 * persistent storage and written back by Save. The methods are small operations on this data:
 * inventory stacks in icn, buff timings in three parallel DateTime arrays indexed by buff kind, a
 * guild permission mask, the blocked user list, counters, notification bits and a dirty mask.
 * Static helpers build resource and localization names from portrait and faction numbers.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;
using SH.Model;

/// <summary>
/// The signed-in player as the server sends it (account, profile, gems, inventory, buffs, main
/// city, research, guild) and also any other player shown in a list. Current is kept on disk, so
/// the next start signs in with the same identifier (icd).
/// </summary>
public sealed class Player : ObservableEntity, ICellProvider
{
    [SerializedName("ID")]
    public string icd;

    [SerializedName("A")]
    public string UserID;

    [SerializedName("B")]
    public string Name
    {
        get { return _name; }
        set { _SetProperty("Name", ref _name, value); }
    }
    [Transient]
    private string _name;

    [SerializedName("C")]
    public int Portrait;

    [SerializedName("D")]
    public int Faction
    {
        get { return _faction; }
        set { _SetProperty("Faction", ref _faction, value); }
    }
    [Transient]
    private int _faction;

    [SerializedName("E")]
    public string FactionId;

    [SerializedName("F")]
    public int Level
    {
        get { return _level; }
        set { _SetProperty("Level", ref _level, value); }
    }
    [Transient]
    private int _level;

    [SerializedName("G")]
    public long Power;

    [SerializedName("H")]
    public long Honor;

    [SerializedName("I")]
    public string Title;

    [SerializedName("J")]
    public GuildInfo GuildInfo
    {
        get { return _guildInfo; }
        set { _SetProperty("GuildInfo", ref _guildInfo, value); }
    }
    [Transient]
    private GuildInfo _guildInfo;

    [SerializedName("K")]
    public long Gem
    {
        get { return _gem; }
        set { _SetProperty("Gem", ref _gem, value); }
    }
    [Transient]
    private long _gem;

    [SerializedName("L")]
    public int SpyLevel;

    [SerializedName("M")]
    public string ContinentId;

    [SerializedName("N")]
    public PlayerCity MainCity;

    [SerializedName("O")]
    public Technology[] Technologies;

    /// <summary>
    /// Built with the name "Items" and with item watching and change notification on, so any add,
    /// remove or item property change also raises PropertyChanged. Amulets returns this same list.
    /// </summary>
    [SerializedName("P")]
    public ObservableList<InventoryItem> icn = new ObservableList<InventoryItem>("Items", true, true);

    [SerializedName("Q")]
    public long[][] Bonus;

    [SerializedName("R")]
    public long[][] BuffBonus;

    /// <summary>
    /// Per buff kind: when the buff started, when it ends, and when its cooldown ends.
    /// </summary>
    [SerializedName("S")]
    public DateTime[] Buffs;

    [SerializedName("T")]
    public DateTime[] BuffStartTime;

    [SerializedName("U")]
    public DateTime[] BuffCooldown;

    [SerializedName("V")]
    public long GuildPermissions;

    [SerializedName("W")]
    public string icq;

    [SerializedName("X")]
    public string ico;

    [SerializedName("Y")]
    public string email;

    [SerializedName("Z")]
    public string account;

    [SerializedName("AA")]
    public string FriendID;

    [SerializedName("AB")]
    public DateTime RegistrationTime;

    [SerializedName("AC")]
    public DateTime ide;

    [SerializedName("AD")]
    public long idg;

    [SerializedName("AE")]
    public DateTime idh;

    [SerializedName("AF")]
    public string idi;

    [SerializedName("AG")]
    public string relativeId;

    [SerializedName("AH")]
    public int InviteCount;

    [SerializedName("AI")]
    public int ReferredUserCount;

    [SerializedName("AJ")]
    public string[] ReferredUsers;

    [SerializedName("AK")]
    public bool IsReferred;

    [SerializedName("AL")]
    public bool IsReferredDevice;

    [SerializedName("AM")]
    public bool IsDeivceInfoCollected;

    [SerializedName("AN")]
    public bool IsTombstone;

    [SerializedName("AO")]
    public DateTime ChatBan;

    [SerializedName("AP")]
    public int MaxStarredMails;

    [SerializedName("AQ")]
    public long NotificationSetting;

    [SerializedName("AR")]
    public bool IsGiftPassEnabled;

    [SerializedName("AS")]
    public bool IsGuildHelpAvailable;

    [SerializedName("AT")]
    public bool IsEligibleForRelocation;

    [SerializedName("AU")]
    public int GiftCount;

    [SerializedName("AV")]
    public string[] BlockedUserIds;

    [SerializedName("AW")]
    public float MarchSpeed = 1f;

    /// <summary>
    /// Each entry is a pair [id, value], and IncrementCounter and kkm find entries by their first
    /// element.
    /// </summary>
    [SerializedName("AX")]
    public long[][] Counters;

    /// <summary>
    /// Gifts and Counts start as instances, which kkt and NotifyFriendGiftUpdated rely on when they
    /// call Gifts without a check.
    /// </summary>
    [SerializedName("AZ")]
    public PlayerGifts Gifts = new PlayerGifts();

    [SerializedName("BA")]
    public PlayerCounts Counts = new PlayerCounts();

    [SerializedName("BB")]
    public int RowType;

    [SerializedName("BC")]
    public string StatsType;

    [SerializedName("BD")]
    public long UserStatsValue;

    /// <summary>
    /// The guild of GuildInfo, as the sign-in brings it.
    /// </summary>
    [SerializedName("BE")]
    public Guild CurrentGuild
    {
        get { return _currentGuild; }
        set { _SetProperty("CurrentGuild", ref _currentGuild, value); }
    }
    [Transient]
    private Guild _currentGuild;

    [Transient]
    public bool IsSelected
    {
        get { return _isSelected; }
        set { _SetProperty("IsSelected", ref _isSelected, value); }
    }
    [Transient]
    private bool _isSelected;

    [Transient]
    public PlayerReport Report = new PlayerReport();

    [Transient]
    public PlayerMarks Marks = new PlayerMarks();

    /// <summary>
    /// One bit per part. MarkDirty sets the bits and RefreshStats clears them all at once.
    /// </summary>
    [Transient]
    private long _dirty;

    [Transient]
    static Player s_instance = null;

    public static Player Current
    {
        get
        {
            // The first read loads the saved player. A null result is not kept, so later reads try
            // storage again until a player is found or set.
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<Player>(@"V5/Player");
            return s_instance;
        }
        set
        {
            // Setting null only forgets the instance in memory. The stored copy stays, and the
            // next read loads it again.
            s_instance = value;
            if (value != null)
                value.Save();
        }
    }

    /// <summary>
    /// Reading it goes through Current, so it may read from storage.
    /// </summary>
    [Transient]
    public static bool IsCurrentUserSet { get { return Current != null; } }

    [Transient] public string Id { get { return UserID; } }
    [Transient] public string PlayerID { get { return UserID; } }
    [Transient] public DateTime CreatedAt { get { return RegistrationTime; } }
    [Transient] public string PortraitPrefab { get { return GetPortraitPrefab(Portrait); } }
    [Transient] public string FactionName { get { return GetFactionName(Faction); } }
    [Transient] public string FactionChatChannel { get { return FactionId; } }
    /// <summary>
    /// A ChatBan left at its default DateTime lies in the past, so the player is not banned.
    /// </summary>
    [Transient] public bool IsChatBanned { get { return ChatBan > ServerClock.GetUtcNow(); } }
    [Transient] public bool ShopDisabled { get { return GameConfig.Current.ShopDisabled; } }
    [Transient] public ObservableList<InventoryItem> Amulets { get { return icn; } }
    /// <summary>
    /// The mailbox, read once: its mail lists are kept only in memory.
    /// </summary>
    [Transient] public MailboxState Mail { get { return _mail ?? (_mail = MailboxState.GetInstance()); } }
    [Transient] private MailboxState _mail;

    [Transient]
    public Continent Continent
    {
        // Each read asks the registry again, and the two maintenance properties below each read it
        // twice.
        get { return ContinentRegistry.Current.GetContinent(ContinentId); }
    }

    [Transient]
    public Continent ContinentUnderMaintenance
    {
        get { return Continent != null && Continent.IsUnderMaintenance ? Continent : null; }
    }

    [Transient]
    public Continent ContinentNearMaintenance
    {
        get { return Continent != null && Continent.IsNearMaintenance ? Continent : null; }
    }

    [Transient]
    public long TotalTroopCount
    {
        // 0 when no main city has been received.
        get { return MainCity == null ? 0L : MainCity.TotalTroopCount; }
    }

    /// <summary>
    /// The technology being researched, or null.
    /// </summary>
    [Transient]
    public Technology TechnologyInResearch
    {
        get
        {
            if (Technologies != null)
            {
                foreach (Technology technology in Technologies)
                {
                    // The first technology flagged as researching wins; a null array gives null.
                    if (technology.IsResearching)
                        return technology;
                }
            }
            return null;
        }
    }

    public void Save()
    {
        // Only the instance held as Current is written. Other players, built from lists, are never
        // saved, and Save on them does nothing.
        if (this == s_instance)
            StorageHelper.SaveToPersistent<Player>(this, @"V5/Player");
    }

    public void MarkDirty(int part)
    {
        // part selects bit 0 to 63 of the mask; part 6 sets the bit of value 64.
        _dirty |= 1L << part;
    }

    /// <summary>
    /// The city's badge counts are due again: the lord alert recounts them.
    /// </summary>
    public void RequestCityCount()
    {
        IconCatalog.Current.Reload();
    }

    /// <summary>
    /// The dragon ball state is due again with the next refresh of the player's data.
    /// </summary>
    public void RequestDragonBall()
    {
        MarkDirty(6);
    }

    /// <summary>
    /// Tells listeners that what depends on the main city changed.
    /// </summary>
    public void Refresh()
    {
        _NotifyPropertyChanged("TotalTroopCount");
    }

    public void RefreshStats()
    {
        // Every dirty bit is cleared before the notifications, so parts marked by the handlers
        // stay marked.
        _dirty = 0L;
        Refresh();
        _NotifyPropertyChanged("Technologies");
    }

    public GridCell GetCell(int type, int level)
    {
        return GameCatalog.Current == null ? null : GameCatalog.Current.FindCell(type, level);
    }

    /// <summary>
    /// The march time between two points along the route WayPoint computes at MarchSpeed.
    /// </summary>
    public TimeSpan Distance(MapPoint from, MapPoint to, bool leaving)
    {
        DateTime now = ServerClock.Now();
        List<WayPoint> route = WayPoint.CalculateWayPoints(from, to, now, MarchSpeed, MarchSpeed, 0f);
        // Measured from the server clock at the time of the call: the arrival time of the last
        // waypoint minus now, or zero when the route has no points.
        return route.Count == 0 ? TimeSpan.Zero : route[route.Count - 1].Time - now;
    }

    #region Items

    public InventoryItem GetItemAccount(int typeId)
    {
        // A linear scan that returns the first stack of the type, or null when the player has
        // none.
        foreach (InventoryItem item in icn)
        {
            if (item.TypeId == typeId)
                return item;
        }
        return null;
    }

    public int GetItemCount(int typeId)
    {
        InventoryItem item = GetItemAccount(typeId);
        // A missing stack counts as 0.
        return item == null ? 0 : item.Amount;
    }

    public int kkj(int typeId)
    {
        return GetItemCount(typeId);
    }

    public int GetInformBagCounter(int typeId)
    {
        return GetItemCount(typeId);
    }

    public bool HasItem(int typeId, int amount)
    {
        return GetItemCount(typeId) >= amount;
    }

    /// <summary>
    /// Takes amount of the item from the bag or, where it holds too few, buys them at the item's
    /// gem price; false (nothing taken) when the gems fall short.
    /// </summary>
    public bool ieg(int typeId, int amount)
    {
        if (R_Use_Item(typeId, amount))
            return true;
        // When the bag falls short nothing is taken from it and the full amount is priced. With 3
        // in the bag and 5 needed at 20 gems each, the cost is 100 gems and the 3 stay in place.
        long price = ItemDatabase.Current.ejw(typeId).Price * amount;
        if (Gem < price)
            return false;
        // The deduction goes through the Gem property setter; nothing is saved here.
        Gem -= price;
        return true;
    }

    /// <summary>
    /// Takes amount from the stack if it holds that many; false leaves it unchanged.
    /// </summary>
    public bool R_Use_Item(int typeId, int amount)
    {
        InventoryItem item = GetItemAccount(typeId);
        if (item == null || item.Amount < amount)
            return false;
        item.Amount -= amount;
        // A stack that reaches 0 is taken out of icn, which raises the list's Remove events.
        // Taking 5 from 5 empties and removes the stack; taking 5 from 4 changes nothing.
        if (item.Amount == 0)
            icn.Remove(item);
        return true;
    }

    /// <summary>
    /// UseItem, ConsumeItem and ConsumeRelocationItem all run R_Use_Item and ignore whether it took
    /// anything.
    /// </summary>
    public void UseItem(int typeId, int amount)
    {
        R_Use_Item(typeId, amount);
    }

    public void ConsumeItem(int typeId, int amount)
    {
        R_Use_Item(typeId, amount);
    }

    public void ConsumeRelocationItem(int typeId, int amount)
    {
        R_Use_Item(typeId, amount);
    }

    #endregion

    #region Buffs

    private static bool Between(DateTime[] from, DateTime[] to, long kind, DateTime time)
    {
        // Half-open test from[kind] <= time < to[kind]. A null array, or a kind outside either
        // array, gives false.
        return from != null && to != null && 0 <= kind && kind < from.Length && kind < to.Length && from[kind] <= time && time < to[kind];
    }

    private static TimeSpan Until(DateTime[] end, long kind, DateTime time)
    {
        // Time left until end[kind]. It is zero once that moment has passed, for a null array, or
        // for a kind outside the array.
        return end != null && 0 <= kind && kind < end.Length && end[kind] > time ? end[kind] - time : TimeSpan.Zero;
    }

    public bool HasValidBuff(long kind, DateTime time)
    {
        return Between(Buffs, BuffStartTime, kind, time);
    }

    public bool IsBuffInProgress(long kind, DateTime time)
    {
        return HasValidBuff(kind, time);
    }

    /// <summary>
    /// An item's buff (attribute 8) can't be used again until its cooldown has run out.
    /// </summary>
    public bool IsItemOnCooldown(GameItem item, DateTime time)
    {
        // Only the cooldown end is checked, so an item counts as on cooldown from the moment its
        // buff starts until the cooldown ends.
        return Until(BuffCooldown, item.GetAttributeValue(8), time) > TimeSpan.Zero;
    }

    /// <summary>
    /// Starts the item's buff now: it runs for the item's duration (attribute 5, seconds), then
    /// cools down for as long again.
    /// </summary>
    public bool OnUse_Buff(GameItem item, DateTime time)
    {
        long kind = item.GetAttributeValue(8);
        // A negative kind has no slot, so it is refused.
        if (kind < 0 || IsItemOnCooldown(item, time))
            return false;
        // All three arrays grow to hold index kind and keep their existing entries; Array.Resize
        // also creates an array that is null. Kind 3 with arrays of length 2 makes all three
        // length 4.
        int size = (int)Math.Max(kind + 1, Buffs == null ? 0 : Buffs.Length);
        Array.Resize(ref Buffs, size);
        Array.Resize(ref BuffStartTime, size);
        Array.Resize(ref BuffCooldown, size);
        // With time t and a duration of 600 seconds, the buff runs from t to t + 600 and the
        // cooldown to t + 1200.
        TimeSpan duration = TimeSpan.FromSeconds(item.GetAttributeValue(5));
        Buffs[kind] = time;
        BuffStartTime[kind] = time + duration;
        BuffCooldown[kind] = time + duration + duration;
        // Only Buffs is announced, and nothing is saved.
        _NotifyPropertyChanged("Buffs");
        return true;
    }

    /// <summary>
    /// Opens a bag: adds each of its ingredients to the inventory.
    /// </summary>
    public bool OnUse_Bag(GameItem item, DateTime time)
    {
        // The bag item itself is not removed here.
        if (item.Ingredients == null)
            return false;
        foreach (Ingredient ingredient in item.Ingredients)
        {
            InventoryItem stack = GetItemAccount(ingredient.IngredientId);
            if (stack == null)
            {
                // A new stack is added to icn at amount 0, and its Add event fires before the
                // count below is added.
                stack = new InventoryItem();
                stack.TypeId = ingredient.IngredientId;
                icn.Add(stack);
            }
            stack.Amount += (int)ingredient.Count;
        }
        return true;
    }

    public bool IsAshGroupProspecting(int kind, DateTime time)
    {
        // Prospecting is the span from Buffs to BuffStartTime. Protection, below, is the next
        // span, from BuffStartTime to BuffCooldown.
        return Between(Buffs, BuffStartTime, kind, time);
    }

    public bool IsAshGroupInProtection(int kind, DateTime time)
    {
        return Between(BuffStartTime, BuffCooldown, kind, time);
    }

    public TimeSpan GetAshGroupRemainingTimeRunProspect(int kind, DateTime time)
    {
        return Until(BuffStartTime, kind, time);
    }

    public TimeSpan GetAshGroupRemainingTimeGuard(int kind, DateTime time)
    {
        return Until(BuffCooldown, kind, time);
    }

    public TimeSpan GetProspectRunTimeSpan(int kind)
    {
        // Each returns the configured length of one span; in the 600-second example both give 600
        // seconds. A kind beyond the arrays gives zero.
        return BuffStartTime == null || kind >= BuffStartTime.Length ? TimeSpan.Zero : BuffStartTime[kind] - Buffs[kind];
    }

    public TimeSpan GetGuardRunTimeSpan(int kind)
    {
        return BuffCooldown == null || kind >= BuffCooldown.Length ? TimeSpan.Zero : BuffCooldown[kind] - BuffStartTime[kind];
    }

    #endregion

    #region Guild

    public bool IsInGuild(Guild guild)
    {
        // Membership means the GuildID of GuildInfo matches guild.Id; a null on either side gives
        // false.
        return guild != null && GuildInfo != null && GuildInfo.GuildID == guild.Id;
    }

    public bool HasGuildPermission(int permission)
    {
        // Any shared bit grants the permission. With GuildPermissions 5 (bits 0 and 2), permission
        // 4 is granted and permission 2 is not. Without GuildInfo, every permission is denied.
        return GuildInfo != null && (GuildPermissions & permission) != 0;
    }

    public bool HasGuildPermission(Guild guild, int permission)
    {
        return IsInGuild(guild) && HasGuildPermission(permission);
    }

    public bool CheckValidity(Guild guild, int permission)
    {
        return HasGuildPermission(guild, permission);
    }

    public bool ief(Guild guild, int permission)
    {
        return HasGuildPermission(guild, permission);
    }

    public bool GetPermission(Guild guild, GuildDetails.PerMissions permission)
    {
        return HasGuildPermission(guild, (int)permission);
    }

    /// <summary>
    /// The guild's gifts were replaced: the gift score shown with them changes too.
    /// </summary>
    public void kkt()
    {
        // CurrentGuild may be null, and Gifts are notified either way.
        if (CurrentGuild != null)
            CurrentGuild.NotifyStateChanged();
        Gifts.NotifyChanged();
    }

    #endregion

    #region Chat and social

    public bool IsUserIdBlocked(string userId)
    {
        // A linear search using ordinal string equality through Array.IndexOf.
        return BlockedUserIds != null && Array.IndexOf(BlockedUserIds, userId) >= 0;
    }

    public bool kkx(string userId)
    {
        return !IsUserIdBlocked(userId);
    }

    /// <summary>
    /// Blocks the user's chat.
    /// </summary>
    public void ieg(string name, string userId)
    {
        if (!IsUserIdBlocked(userId))
        {
            // The array is rebuilt rather than changed in place. Save stores it only when this is
            // the current player.
            List<string> ids = new List<string>(BlockedUserIds ?? new string[0]);
            ids.Add(userId);
            BlockedUserIds = ids.ToArray();
            Save();
        }
    }

    /// <summary>
    /// Unblocks the user's chat.
    /// </summary>
    public void ief(string name, string userId)
    {
        if (IsUserIdBlocked(userId))
        {
            List<string> ids = new List<string>(BlockedUserIds);
            // ieg adds an ID only once, so removing the first match clears it.
            ids.Remove(userId);
            BlockedUserIds = ids.ToArray();
            Save();
        }
    }

    /// <summary>
    /// True when the lord is this player.
    /// </summary>
    public bool ief(LordInfo lord)
    {
        return lord != null && lord.UserID == UserID;
    }

    public bool IsNotificationEnabled(int type)
    {
        // A set bit turns the type off, so a zero mask leaves every type on. Type 3 is off when
        // the bit of value 8 is set.
        return (NotificationSetting & (1L << type)) == 0;
    }

    public void SetNotification(int type, bool enabled)
    {
        // Enabling clears the bit and disabling sets it.
        NotificationSetting = enabled ? NotificationSetting & ~(1L << type) : NotificationSetting | (1L << type);
        _NotifyPropertyChanged("NotificationSetting");
    }

    public void NotifyFriendGiftUpdated()
    {
        Gifts.NotifyChanged();
    }

    public void NotifyInviteCountUpdated()
    {
        _NotifyPropertyChanged("InviteCount");
    }

    public void NotifyInviteCanceled()
    {
        InviteCount = 0;
        _NotifyPropertyChanged("InviteCount");
    }

    #endregion

    #region Counters

    /// <summary>
    /// Adds amount to the counter of the id.
    /// </summary>
    public void IncrementCounter(int id, int amount)
    {
        // The array is rebuilt from a list, but the pairs themselves are shared, so an existing
        // counter is increased in place. With Counters null, IncrementCounter(4, 2) leaves [[4,
        // 2]], and a second call makes it [[4, 4]].
        List<long[]> counters = new List<long[]>(Counters ?? new long[0][]);
        long[] counter = counters.Find(c => c[0] == id);
        if (counter == null)
            counters.Add(counter = new long[] { id, 0L });
        counter[1] += amount;
        Counters = counters.ToArray();
    }

    /// <summary>
    /// Resets the counter of the id.
    /// </summary>
    public void kkm(int id)
    {
        // Zeroes every pair for the id in place and never adds one; nothing is saved or announced.
        if (Counters != null)
        {
            foreach (long[] counter in Counters)
            {
                if (counter[0] == id)
                    counter[1] = 0L;
            }
        }
    }

    /// <summary>
    /// The troop training guide, which the game's code doesn't have, is due.
    /// </summary>
    public void MarkFirstTrainingTroopShowGuide()
    {
    }

    #endregion

    #region Formatting

    public string FormatNumber(long value)
    {
        return kks(value);
    }

    public string kkr(long value)
    {
        return kks(value);
    }

    /// <summary>
    /// The troop count as a share of the main city's troop capacity, e.g. "40%".
    /// </summary>
    public string GetPercentTroopCount(long count)
    {
        long capacity = MainCity == null ? 0L : MainCity.TotalTroopCapacity;
        // Integer division truncates: 333 troops against a capacity of 1000 give "33%". No city,
        // or a capacity of 0, gives "0%".
        return string.Format("{0}%", capacity <= 0L ? 0L : count * 100L / capacity);
    }

    /// <summary>
    /// Large numbers shortened with K and M: 1500 gives 1.5K.
    /// </summary>
    public static string kks(long value)
    {
        // Checks run from largest to smallest: 2500000 gives 2.5M and 12345 gives 12.3K. Values
        // below 10000 keep every digit with group separators, so 9999 shows as 9,999. All of them
        // use the current culture's number format.
        if (Math.Abs(value) >= 1000000L)
            return (value / 1000000.0).ToString("0.#") + "M";
        if (Math.Abs(value) >= 10000L)
            return (value / 1000.0).ToString("0.#") + "K";
        return value.ToString("#,0");
    }

    public static string GetPortraitPrefab(int portrait)
    {
        return string.Format("Portrait_{0}", portrait);
    }

    public static string iek(int portrait)
    {
        return GetPortraitPrefab(portrait);
    }

    public static string GetFactionName(int faction)
    {
        // The name is looked up under the key Faction_ followed by the number.
        return Localization.Get(string.Format("Faction_{0}", faction));
    }

    public static string ieg(int faction)
    {
        return GetFactionName(faction);
    }

    public static string GetFactionIcon(int faction)
    {
        return string.Format("FactionIcon_{0}", faction);
    }

    public static string ieh(int faction)
    {
        return GetFactionIcon(faction);
    }

    public static string GetFactionSymbol(int faction)
    {
        return string.Format("FactionSymbol_{0}", faction);
    }

    public static string iei(int faction)
    {
        return GetFactionSymbol(faction);
    }

    /// <summary>
    /// The relationship sprite: own faction or another.
    /// </summary>
    public static string ief(int faction)
    {
        // Reading Current may load the saved player. With no player at all, every faction gets the
        // other sprite.
        return IsCurrentUserSet && Current.Faction == faction ? "Relationship_Own" : "Relationship_Other";
    }

    public static string GetGuildPrefab(int faction)
    {
        return string.Format("GuildBadge_{0}", faction);
    }

    public static string GetGuildDefaultIconPathFromID(int faction)
    {
        return GetGuildPrefab(faction);
    }

    #endregion
}

// Stand-in for the game server's guilds: the guild lists and searches (930, 904), a guild's data
// (905), founding a guild (901 and 902 check the name and code, 903 founds it), joining (911 asks,
// 916 requests, 918 joins an open guild), leaving (919), the applicants and invited lords (906,
// 909), the members' ranks (913 promotes or admits an applicant, 910 demotes or withdraws an
// invitation, 921 sets a rank, 907 removes, 914 kicks), inviting a lord (908), the settings (917
// join type, 924 lowest level, 927 description), gift passes and gifts (134, 129), the guild
// subscription (703) and the lord search (133). Guilds are kept as the game's JSON of a guild
// (Guild: ID id, A name, B code, C members, ...); the world's guilds come from world.json. A member's
// player carries the guild as the game reads it: J its GuildInfo, V the rank's permission bits and
// BE the guild itself. Changes reach the member concerned by the game-state push (702) and the
// guild's subscribers by the guild push (703). The world's players act at once: those without a
// guild ask to join each new guild of their faction, and they answer a gift pass with one of their
// own.
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using Newtonsoft.Json.Linq;
using Event = Mineria.Globalization.DBC.FBEventType;

namespace GameServer
{
    public sealed partial class State
    {
        public List<GuildRecord> Guilds = new List<GuildRecord>();
        /// <summary>Whether the world's guilds were copied in.</summary>
        public bool WorldGuilds;
    }

    /// <summary>A guild (the game's Guild JSON) with the lords who asked to join and those invited.</summary>
    public sealed class GuildRecord
    {
        public JObject Guild;
        public List<string> Applicants = new List<string>();
        public List<string> Invited = new List<string>();

        public string Id { get { return (string)Guild["ID"]; } }
        public JArray Members { get { return Model.List(Guild, "C"); } }
    }

    public sealed partial class World
    {
        /// <summary>The guilds of the world's players (Guild).</summary>
        public JArray Guilds;
    }

    public sealed partial class Server
    {
        /// <summary>The connections subscribed to each guild's pushes (703).</summary>
        private readonly Dictionary<string, List<Connection>> guildSubscribers = new Dictionary<string, List<Connection>>();

        private List<GuildRecord> Guilds
        {
            get
            {
                if (!State.WorldGuilds)
                {
                    State.WorldGuilds = true;
                    foreach (JToken g in World.Guilds ?? new JArray())
                        State.Guilds.Add(new GuildRecord { Guild = (JObject)g.DeepClone() });
                    foreach (GuildRecord g in State.Guilds)
                        Sync(g);
                }
                return State.Guilds;
            }
        }

        /// <summary>
        /// The guilds whose name holds the filter: of the faction asked for, else the sender's
        /// (930), or of every faction (904).
        /// </summary>
        [Code(930)]
        [Code(904)]
        private JObject GuildList(Call call, GuildJoinRequest request)
        {
            int faction = request.Faction != 0 ? request.Faction : (int)call.Player["D"];
            string filter = request.NameFilter ?? "";
            return new JObject(new JProperty("A", new JArray(Guilds
                .Where(g => (call.Code == 904 || (int)g.Guild["P"] == faction) && ((string)g.Guild["A"]).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(Public))));
        }

        [Code(905)]
        private JObject GuildData(Call call, GuildJoinRequest request)
        {
            return new JObject(new JProperty("D", Public(Find(request.GuildId))));
        }

        [Code(901)]
        private JObject CheckName(Call call, GuildJoinRequest request)
        {
            if (Guilds.Any(g => string.Equals((string)g.Guild["A"], request.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerError(ServerErrorCode.ERROR_GUILD_NAME_ALREADY_EXISTS);
            return new JObject();
        }

        [Code(902)]
        private JObject CheckShortCode(Call call, GuildJoinRequest request)
        {
            if (Guilds.Any(g => string.Equals((string)g.Guild["B"], request.ShortCode, StringComparison.OrdinalIgnoreCase)))
                throw new ServerError(ServerErrorCode.ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS);
            return new JObject();
        }

        /// <summary>A new guild of the sender's faction on its continent, with the sender as its leader, for the founding price's gold (GameConfig GA).</summary>
        [Code(903)]
        private JObject Found(Call call, GuildJoinRequest request)
        {
            NotInGuild(call.Player);
            if (string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.ShortCode))
                throw new ServerError(ServerErrorCode.ERROR_GUILD_NAME_INVALID_CHARACTER);
            CheckName(call, request);
            CheckShortCode(call, request);
            if (Stored(call.Player.City(), 18, null) < ConfigTable.guild_foundation_price)
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            Take(call.Player.City(), 0, 0, ConfigTable.guild_foundation_price);
            JObject guild = new JObject(new JProperty("ID", State.NewId(call.Player.Continent() + "G")),
                new JProperty("A", request.Name), new JProperty("B", request.ShortCode), new JProperty("F", request.InGameType),
                new JProperty("G", request.Language), new JProperty("I", 0), new JProperty("J", 0), new JProperty("K", ""),
                new JProperty("P", call.Player["D"]), new JProperty("C", new JArray()));
            GuildRecord record = new GuildRecord { Guild = guild };
            Guilds.Add(record);
            Join(record, call.Account, 5);
            // The world's lords of the faction without a guild ask to join the new one.
            foreach (Account lord in State.Accounts.Where(a => a.DeviceId == null && !(a.Player["J"] is JObject) && (int)a.Player["D"] == (int)guild["P"]))
                record.Applicants.Add(lord.Player.Id());
            return new JObject(new JProperty("D", Public(record)));
        }

        /// <summary>GuildMemberDialog's join: an open guild takes the lord at once, another records the request.</summary>
        [Code(911)]
        private JObject Apply(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Joinable(call, request.gms);
            if ((int)record.Guild["I"] == 0)
                Join(record, call.Account, 1);
            else
                AddApplicant(record, call.Account);
            return new JObject();
        }

        [Code(916)]
        private JObject RequestJoin(Call call, GuildJoinRequest request)
        {
            AddApplicant(Joinable(call, request.GuildId), call.Account);
            return new JObject();
        }

        [Code(918)]
        private JObject JoinOpen(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Joinable(call, request.GuildId);
            if ((int)record.Guild["I"] != 0)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_JOIN_CLOSED);
            Join(record, call.Account, 1);
            return new JObject(new JProperty("D", Public(record)));
        }

        /// <summary>The sender leaves; a leader who leaves hands the guild on, the last member disbands it.</summary>
        [Code(919)]
        private JObject Leave(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Find(request.GuildId);
            if (MemberOf(record, call.Player) == null)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
            Remove(record, call.Account, false);
            return new JObject();
        }

        /// <summary>The lords who asked to join (906) or were invited (909), as GuildResponse B.</summary>
        [Code(906)]
        [Code(909)]
        private JObject Lords(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Find(request.GuildId);
            List<string> ids = call.Code == 906 ? record.Applicants : record.Invited;
            return new JObject(new JProperty("B", new JArray(ids.Select(id => Lord(State.FindPlayer(id).Player)))));
        }

        /// <summary>Promotes a member one rank, or admits an applicant.</summary>
        [Code(913)]
        private JObject Promote(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, request.GuildId, 8);
            Account target = State.FindPlayer(request.PlayerId);
            JObject member = MemberOf(record, target.Player);
            if (member != null)
                SetRank(record, target, Math.Min((int)member["D"] + 1, 4));
            else if (record.Applicants.Contains(request.PlayerId))
                Join(record, target, 1);
            else
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "not an applicant");
            return new JObject();
        }

        /// <summary>Demotes a member one rank, or withdraws an invitation.</summary>
        [Code(910)]
        private JObject Demote(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, request.GuildId, 2);
            Account target = State.FindPlayer(request.TargetPlayerID);
            JObject member = MemberOf(record, target.Player);
            if (member != null)
                SetRank(record, target, Math.Max((int)member["D"] - 1, 0));
            else if (record.Invited.Remove(request.TargetPlayerID))
            {
                PushTo(target, 702, new JObject(new JProperty("F", (int)Event.FBET_TEAM_CANCEL)));
                PushGuild(record, Applicants(record, 1));
            }
            else
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "not invited");
            return new JObject();
        }

        [Code(921)]
        private JObject Rank(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, request.gms, 8);
            Account target = State.FindPlayer(request.gmr);
            if (MemberOf(record, target.Player) == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "not a member");
            // A leader who names another leader steps down a rank.
            if (request.gmt == 5)
                SetRank(record, call.Account, 4);
            SetRank(record, target, request.gmt);
            return new JObject();
        }

        /// <summary>Removes a member or turns an applicant down (907); kicks a member (914).</summary>
        [Code(907)]
        [Code(914)]
        private JObject Expel(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, call.Code == 907 ? request.GuildId : request.gms, call.Code == 907 ? 8 : 4);
            string id = call.Code == 907 ? request.PlayerId : request.gmr;
            Account target = State.FindPlayer(id);
            if (MemberOf(record, target.Player) != null)
                Remove(record, target, true);
            else if (record.Applicants.Remove(id))
                PushGuild(record, Applicants(record, 2));
            else
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "not a member");
            return new JObject();
        }

        /// <summary>Invites a lord of the same faction without a guild; the lord is told by the push.</summary>
        [Code(908)]
        private JObject Invite(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, request.GuildId, 2);
            Account lord = State.FindPlayer(request.UserId);
            if (lord.Player["J"] is JObject)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_ALREADY_JOINED_OTHER);
            if (record.Invited.Contains(request.UserId))
                throw new ServerError(ServerErrorCode.ERROR_GUILD_ALREADY_INVITED);
            record.Invited.Add(request.UserId);
            int invites = Guilds.Count(g => g.Invited.Contains(request.UserId));
            lord.Player["AH"] = invites;
            PushTo(lord, 702, new JObject(new JProperty("F", (int)Event.FBET_TEAM_INVITATION), new JProperty("I", invites), new JProperty("G", Info(record, 0))));
            return new JObject();
        }

        [Code(917)]
        private JObject SetJoinType(Call call, GuildJoinRequest request)
        {
            Permitted(call, request.GuildId, 16).Guild["I"] = request.JoinType;
            return new JObject();
        }

        [Code(924)]
        private JObject SetPowerLevel(Call call, GuildJoinRequest request)
        {
            Permitted(call, request.GuildId, 16).Guild["J"] = request.PowerLevel;
            return new JObject();
        }

        [Code(927)]
        private JObject SetDescription(Call call, GuildJoinRequest request)
        {
            GuildRecord record = Permitted(call, request.GuildId, 32);
            record.Guild["K"] = request.Message;
            Sync(record);
            return new JObject();
        }

        /// <summary>
        /// The subscription of the sender's connection to the guild's pushes (A the guild, B on or
        /// off); the answer carries the guild's applicant count as the push does.
        /// </summary>
        [Code(703)]
        private JObject Subscribe(Call call, ChatHistoryRequest request)
        {
            List<Connection> list;
            if (!guildSubscribers.TryGetValue(request.Channel ?? "", out list))
                guildSubscribers[request.Channel ?? ""] = list = new List<Connection>();
            list.Remove(call.Connection);
            if (!request.IncludeHistory)
                return new JObject();
            list.Add(call.Connection);
            return Applicants(Find(request.Channel), 2);
        }

        /// <summary>
        /// A gift pass to a member (D): the member gets a gift from the sender and the guild's gift
        /// list a gift too. A member of the world's players sends one back.
        /// </summary>
        [Code(134)]
        private JObject GiftPass(Call call, ClaimRewardPayload request)
        {
            GuildRecord record = Find(GuildOf(call.Player));
            Account member = State.FindPlayer(request.eqm);
            if (MemberOf(record, member.Player) == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "not a member");
            Give(member, call.Account);
            if (member.DeviceId == null)
                Give(call.Account, member);
            Model.List(record.Guild, "T").Add(Gift(call.Account));
            record.Guild["D"] = (long?)record.Guild["D"] + 1 ?? 1;
            Sync(record);
            PushGuild(record, new JObject(new JProperty("A", 0), new JProperty("F", record.Guild["T"])));
            return new JObject();
        }

        /// <summary>Claims one of the sender's gifts (H): it pays the world's gift gems, as a claimed reward does (123).</summary>
        [Code(129)]
        private JObject ClaimGift(Call call, ClaimRewardPayload request)
        {
            JArray gifts = FriendGifts(call.Player);
            JToken gift = gifts.FirstOrDefault(g => (string)g["A"] == request.Id);
            if (gift == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no such gift");
            gift.Remove();
            PayGems(call, (long)World.Rewards["Gift"]);
            return new JObject();
        }

        /// <summary>The lords of the sender's faction whose name holds the text (A), as ClaimRewardResponse A.</summary>
        [Code(133)]
        private JObject SearchLords(Call call, ClaimRewardPayload request)
        {
            return new JObject(new JProperty("A", new JArray(State.Accounts
                .Where(a => a.Player != call.Player && (int)a.Player["D"] == request.Tier && ((string)a.Player["B"] ?? "").IndexOf(request.Nickname ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(a => Lord(a.Player)))));
        }

        private GuildRecord Find(string id)
        {
            GuildRecord record = Guilds.Find(g => g.Id == id);
            if (record == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no guild " + id);
            return record;
        }

        private static JObject MemberOf(GuildRecord record, JObject player)
        {
            return (JObject)record.Members.FirstOrDefault(m => (string)m["B"] == player.Id());
        }

        private static void NotInGuild(JObject player)
        {
            if (player["J"] is JObject)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_ALREADY_JOINED);
        }

        /// <summary>The guild, when the sender may join it: no guild yet, same faction, open or by request.</summary>
        private GuildRecord Joinable(Call call, string id)
        {
            GuildRecord record = Find(id);
            NotInGuild(call.Player);
            if ((int)record.Guild["P"] != (int)call.Player["D"])
                throw new ServerError(ServerErrorCode.ERROR_GUILD_DIFFERENT_FACTION);
            if ((int)record.Guild["I"] == 2)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_JOIN_CLOSED);
            return record;
        }

        /// <summary>The guild, when the sender is its member with the permission bit.</summary>
        private GuildRecord Permitted(Call call, string id, long permission)
        {
            GuildRecord record = Find(id);
            JObject member = MemberOf(record, call.Player);
            if (member == null || (Permissions((int)member["D"]) & permission) == 0)
                throw new ServerError(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
            return record;
        }

        /// <summary>Player V: the leader (rank 5) may do everything, rank 4 manage members and settings.</summary>
        private static long Permissions(int rank)
        {
            return rank == 5 ? 511L : rank == 4 ? 62L : 0L;
        }

        private void AddApplicant(GuildRecord record, Account account)
        {
            if (record.Applicants.Contains(account.Player.Id()))
                throw new ServerError(ServerErrorCode.ERROR_GUILD_ALREADY_APPLIED);
            record.Applicants.Add(account.Player.Id());
            PushGuild(record, Applicants(record, 2));
        }

        /// <summary>The lord becomes a member of the rank; it is told by the game-state push (accepted).</summary>
        private void Join(GuildRecord record, Account account, int rank)
        {
            string id = account.Player.Id();
            foreach (GuildRecord g in Guilds)
            {
                g.Applicants.Remove(id);
                g.Invited.Remove(id);
            }
            account.Player["AH"] = 0;
            record.Members.Add(new JObject(new JProperty("B", id), new JProperty("D", rank)));
            Sync(record);
            PushTo(account, 702, new JObject(new JProperty("F", (int)Event.FBET_TEAM_ACCEPT), new JProperty("G", account.Player["J"]), new JProperty("H", Public(record)), new JProperty("I", 0)));
            PushGuild(record, Applicants(record, 2 | 4));
        }

        /// <summary>
        /// The member leaves the guild (told by the push when removed by another). A leaving leader
        /// hands the guild to the highest rank left; the last member's guild is disbanded.
        /// </summary>
        private void Remove(GuildRecord record, Account account, bool removed)
        {
            JObject member = MemberOf(record, account.Player);
            member.Remove();
            JObject info = (JObject)account.Player["J"];
            account.Player.Remove("J");
            account.Player.Remove("V");
            account.Player.Remove("BE");
            if (removed)
                PushTo(account, 702, new JObject(new JProperty("F", (int)Event.FBET_TEAM_LEVEL_DOWN), new JProperty("G", info), new JProperty("J", Leader(record))));
            if (record.Members.Count == 0)
            {
                Guilds.Remove(record);
                return;
            }
            if ((int)member["D"] == 5)
                record.Members.OrderByDescending(m => (int)m["D"]).First()["D"] = 5;
            Sync(record);
            PushGuild(record, Applicants(record, 4));
        }

        private void SetRank(GuildRecord record, Account account, int rank)
        {
            MemberOf(record, account.Player)["D"] = rank;
            Sync(record);
            PushTo(account, 702, new JObject(new JProperty("F", (int)Event.FBET_TEAM_LEVEL_UP), new JProperty("G", account.Player["J"]), new JProperty("J", Leader(record))));
            PushGuild(record, Applicants(record, 4));
        }

        /// <summary>
        /// Brings the guild's derived values (member rows, count L, leader H, power R) and each
        /// member's player (J, V, BE) up to date.
        /// </summary>
        private void Sync(GuildRecord record)
        {
            long power = 0;
            foreach (JObject member in record.Members)
            {
                JObject player = State.FindPlayer((string)member["B"]).Player;
                int rank = (int)member["D"];
                member["A"] = player["B"];
                member["C"] = player["C"] ?? 0;
                member["E"] = player["H"] ?? 0;
                member["F"] = player["D"];
                member["I"] = player["G"] ?? 0;
                power += (long?)player["G"] ?? 0;
                player["J"] = Info(record, rank);
                player["V"] = Permissions(rank);
            }
            record.Guild["L"] = record.Members.Count;
            record.Guild["H"] = Leader(record);
            record.Guild["R"] = power;
            foreach (JObject member in record.Members)
                State.FindPlayer((string)member["B"]).Player["BE"] = Public(record);
        }

        private static string Leader(GuildRecord record)
        {
            return (string)record.Members.FirstOrDefault(m => (int)m["D"] == 5)?["A"];
        }

        /// <summary>The guild as the game gets it: its JSON with the applicant count (M).</summary>
        private static JObject Public(GuildRecord record)
        {
            JObject guild = (JObject)record.Guild.DeepClone();
            guild["M"] = record.Applicants.Count;
            return guild;
        }

        /// <summary>GuildInfo: A id, B name, C code, D rank, E banner.</summary>
        private static JObject Info(GuildRecord record, int rank)
        {
            return new JObject(new JProperty("A", record.Id), new JProperty("B", record.Guild["A"]), new JProperty("C", record.Guild["B"]),
                new JProperty("D", rank), new JProperty("E", record.Guild["F"]));
        }

        /// <summary>What others see of a lord (Player): id, name, portrait, faction, level, power, honour, title, guild, continent.</summary>
        private static JObject Lord(JObject player)
        {
            JObject lord = new JObject();
            foreach (string key in new[] { "ID", "A", "B", "C", "D", "F", "G", "H", "I", "J", "M" })
                if (player[key] != null)
                    lord[key] = player[key];
            return lord;
        }

        /// <summary>The guild push body (tf): A what changed, B the applicant count.</summary>
        private static JObject Applicants(GuildRecord record, int changed)
        {
            return new JObject(new JProperty("A", changed), new JProperty("B", record.Applicants.Count));
        }

        private void PushGuild(GuildRecord record, JObject body)
        {
            List<Connection> list;
            if (guildSubscribers.TryGetValue(record.Id, out list))
                foreach (Connection c in list.Where(c => c.IsOpen && c.Account != null && MemberOf(record, c.Account.Player) != null))
                    c.Push(703, body);
        }

        /// <summary>Player AZ A: the player's friend gifts (GiftData).</summary>
        private static JArray FriendGifts(JObject player)
        {
            return Model.List(Gifts(player), "A");
        }

        /// <summary>GiftData: A id, B sender, C the reward's key, F when.</summary>
        private JObject Gift(Account from)
        {
            return new JObject(new JProperty("A", State.NewId("G")), new JProperty("B", from.Player.Id()), new JProperty("C", "GiftPass"), new JProperty("F", DateTime.UtcNow));
        }

        /// <summary>The receiver gets a gift from the sender, told by the game-state push (R, J the sender's name).</summary>
        private void Give(Account to, Account from)
        {
            JArray gifts = FriendGifts(to.Player);
            gifts.Add(Gift(from));
            PushTo(to, 702, new JObject(new JProperty("R", gifts), new JProperty("J", from.Player["B"])));
        }
    }
}

// Stand-in for the game server's sign-in: connection (7), client config (8), login (9), account
// creation (10), guest load (138). A new device gets an account on the tutorial continent; when it
// creates again, its player leaves the tutorial for the home continent and signs in from then on.
// Settings: MINERIA_SERVER_VERSION (the client version the server wants; another one is turned
// away), MINERIA_SERVER_MAINTENANCE ("now" or "soon": the continents' maintenance, and its
// window in the maintenance table).
using System;
using System.Linq;
using Mineria.Network;
using SH.Model;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        [Code(7)]
        private kg Connect(Call call, di request)
        {
            kg reply = new kg();
            // The update and blog addresses are on this server's host.
            Uri host = new Uri(Url.Replace("ws://", "http://"));
            reply.cpq = new ju { cnn = new Uri(host, World.UpdateUrl).ToString(), Blog = World.Get<BlogInfo>(World.Rewards["Blog"]) };
            reply.cpq.Blog.Url = new Uri(host, reply.cpq.Blog.Url).ToString();
            reply.cqb = new agu { goa = World.Version };
            reply.cqj = World.TutorialContinent;
            reply.cqk = World.DefaultFaction;
            // A client of another version than the wanted one gets no version back: the game then
            // asks the player to update.
            string wanted = Setting("MINERIA_SERVER_VERSION", request.bng);
            if (wanted == request.bng)
                reply.cpr = wanted;
            ContinentRegistry registry = Registry();
            if (request.bnk != registry.ifz)
                reply.cpt = registry;
            return reply;
        }

        /// <summary>
        /// The continents, each served at this server's address. The version follows the address,
        /// so a client that kept another server's list gets this one.
        /// </summary>
        public ContinentRegistry Registry()
        {
            ContinentRegistry registry = World.Get<ContinentRegistry>(World.Continents);
            DateTime? start = MaintenanceStart();
            registry.ifz = World.Version + "@" + Url + "@" + (start ?? DateTime.MinValue).Ticks;
            registry.Default = registry.GetContinent(World.TutorialContinent);
            foreach (Continent continent in registry.iga)
            {
                continent.ffw = Url;
                continent.ffv = new string[0];
                if (start != null)
                {
                    continent.MaintenanceNotice = start.Value.AddHours(-1);
                    continent.MaintenanceStart = start.Value;
                    continent.MaintenanceEnd = start.Value.AddHours(1);
                }
            }
            return registry;
        }

        private string maintenance;
        private DateTime maintenanceStart;

        /// <summary>
        /// When the maintenance that MINERIA_SERVER_MAINTENANCE asks for starts ("now": a minute ago,
        /// "soon": in 30 minutes, from the moment the setting was first seen), or null for none.
        /// </summary>
        private DateTime? MaintenanceStart()
        {
            string asked = Setting("MINERIA_SERVER_MAINTENANCE", "");
            if (asked != maintenance)
            {
                maintenance = asked;
                maintenanceStart = DateTime.UtcNow.AddMinutes(asked == "now" ? -1 : 30);
            }
            return asked == "now" || asked == "soon" ? maintenanceStart : (DateTime?)null;
        }

        /// <summary>
        /// Each table goes out only when the client's copy is of another version. The maintenance
        /// windows (G) follow the maintenance setting.
        /// </summary>
        [Code(8)]
        private kg Configure(Call call, di request)
        {
            kg t = World.Get<kg>(World.Config);
            DateTime? start = MaintenanceStart();
            if (start != null)
            {
                t.cpu.Windows = Registry().iga.Select(c => new MaintenanceWindow { ContinentId = c.ffu, StartTime = start.Value.ToLocalTime() }).ToArray();
                t.cpu.dng += "@" + start.Value.Ticks;
            }
            if (request.bns == t.cpu.dng) t.cpu = null;
            if (request.bnl == t.cps.dvg) t.cps = null;
            if (request.bnm == t.cpv.hqi) t.cpv = null;
            if (request.bnn == t.cpw.dtr) t.cpw = null;
            if (request.bno == t.cpx.foi) t.cpx = null;
            if (request.bnp == t.cpy.eyk) t.cpy = null;
            if (request.bnq == t.cpz.ejs) t.cpz = null;
            if (request.bnr == t.cqa.bmu) t.cqa = null;
            if (request.bnu == t.cqc.egx) t.cqc = null;
            if (request.bnv == t.cqd.ewv) t.cqd = null;
            if (request.bnw == t.cqe.dtn) t.cqe = null;
            if (request.bnx == t.cqg.bpm) t.cqg = null;
            if (request.bny == t.cqh.ConfigName) t.cqh = null;
            if (request.bnz == t.cqi.bpi) t.cqi = null;
            if (request.boa == t.cql.das) t.cql = null;
            if (request.bob == t.cqm.dqt) t.cqm = null;
            return t;
        }

        /// <summary>
        /// A device's first request makes its account, on the continent the client names (the
        /// tutorial one it was given). A device that has an account gets it back; one still in the
        /// tutorial then moves to the home continent.
        /// </summary>
        [Code(10)]
        private JObject Create(Call call, PlayerRequest request)
        {
            if (string.IsNullOrEmpty(request.Signature2))
                throw new ServerError(ServerErrorCode.ERROR_USER_CANNOT_CREATE);
            Account account = State.Accounts.Find(a => a.DeviceId == request.Signature2);
            if (account == null)
            {
                account = new Account { DeviceId = request.Signature2, DeviceKey = Guid.NewGuid().ToString("N") };
                account.Player = NewPlayer(request.Platform ?? World.TutorialContinent, request.Tier, call.Time);
                State.Accounts.Add(account);
            }
            else if (Registry().GetContinent(account.Player.Continent()).IsTutorial)
                MoveCity(account.Player, World.HomeContinent);
            return SignedIn(call, account, request);
        }

        /// <summary>AccountResponse: A the player, B the session key, C the device key, D the armies (PlayerCity N).</summary>
        private JObject SignedIn(Call call, Account account, PlayerRequest request)
        {
            if (request.Payload != null)
                account.Player["AM"] = true;
            call.Connection.Account = account;
            CountPower(account);
            return new JObject(new JProperty("A", account.Player), new JProperty("B", ToToken(NewSession())), new JProperty("C", account.DeviceKey), new JProperty("D", Model.List(account.Player.City(), "N")));
        }

        /// <summary>The stored player of the id, for the device that made it.</summary>
        [Code(9)]
        private JObject Login(Call call, PlayerRequest request)
        {
            Account account = State.FindPlayer(request.Identifier);
            if (account == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_ACCOUNT_NOT_EXISTS);
            if (account.DeviceId != request.Signature2 && account.DeviceKey != call.Key)
                throw new ServerError(ServerErrorCode.ERROR_USER_CANNOT_LOGIN);
            return SignedIn(call, account, request);
        }

        /// <summary>
        /// A guest: the account of the device key when there is one, else a new player on the
        /// tutorial continent that is not kept.
        /// </summary>
        [Code(138)]
        private JObject Guest(Call call, PlayerRequest request)
        {
            JObject player = call.Account != null ? call.Account.Player : NewPlayer(World.TutorialContinent, World.DefaultFaction, call.Time);
            return new JObject(new JProperty("A", player), new JProperty("B", ToToken(NewSession())));
        }

        private static EncryptionService NewSession()
        {
            return new EncryptionService { Key = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) };
        }

        /// <summary>A new player from the world's template: its own ids, the faction asked for and a free place.</summary>
        private JObject NewPlayer(string continent, int faction, DateTime now)
        {
            JObject player = (JObject)World.NewPlayer.DeepClone();
            // MoveCity puts the continent's id before it.
            string id = State.NewId("P");
            player["ID"] = player["A"] = player["B"] = id;
            player["AA"] = player["AF"] = InviteCode(id);
            player["D"] = faction;
            player["AB"] = now;
            JObject city = player.City();
            city["ID"] = State.NewId("C");
            long building = 1;
            foreach (JObject b in city.Buildings())
            {
                b["A"] = building++;
                b["H"] = now;
            }
            MoveCity(player, continent);
            return player;
        }

        /// <summary>
        /// Puts the player (M, its id under the continent's, E faction channel; its guild's member
        /// row takes the new id) and its city (B/C place, D cell id) on a free cell of the continent.
        /// </summary>
        private void MoveCity(JObject player, string continent)
        {
            player["M"] = continent;
            GuildRecord guild = Guilds.Find(g => MemberOf(g, player) != null);
            JObject member = guild == null ? null : MemberOf(guild, player);
            // The game reads a player's continent from the start of its id (LordInfo.Continent).
            player["ID"] = player["A"] = continent + "-" + player.Id().Split('-').Last();
            if (guild != null)
            {
                member["B"] = player.Id();
                Sync(guild);
            }
            player["E"] = continent + "-" + (int)player["D"];
            JObject city = player.City();
            for (int i = 0; ; i++)
            {
                int x = 20 + (i % 10) * 6, y = 20 + (i / 10) * 6;
                string cell = SH.Model.MapCell.CreateMapCellID(continent, x, y);
                if (!State.Accounts.Any(a => a.Player != player && (string)a.Player.City()["D"] == cell))
                {
                    city["B"] = x;
                    city["C"] = y;
                    city["D"] = cell;
                    return;
                }
            }
        }
    }
}

// Stand-in for the game server's battle reports and records: a fight (Fight, or any code that
// resolves one and calls AddReport) gives each player in it a report (ItemDisplayInfo, in a 702
// push's FortressInfo) and keeps the battle's record (StoredRecord: the seed, the commands that
// deploy both sides' troops and the engine version) under the report's record name, which request
// 503 fetches. A player's reports come again when it subscribes to its faction channel at the
// start (704), once a connection. 527 marks an army's report read, 530 sums up the armies around
// the player, and an army a fight sends home arrives on the server's clock with its troops and loot.
// Setting MINERIA_SERVER_ATTACK ("<attacker id> <defender id>"): on the server's next tick the
// attacker's troops at home attack the defender's city, once for each value.
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class State
    {
        /// <summary>Each player's reports (ItemDisplayInfo), oldest first, by player id.</summary>
        public JObject Reports = new JObject();
        /// <summary>The battle records (StoredRecord), by record name (the report's A).</summary>
        public JObject Records = new JObject();
        /// <summary>The MINERIA_SERVER_ATTACK last carried out.</summary>
        public string Attacked;
    }

    public sealed partial class Server
    {
        /// <summary>Seconds an army takes home from a fight.</summary>
        private const int ReturnSeconds = 60;

        /// <summary>The reports each connection has had.</summary>
        private readonly HashSet<Tuple<Connection, string>> reportsSent = new HashSet<Tuple<Connection, string>>();

        /// <summary>SpyResponse: A the stored record of the name asked (BattleRequest A).</summary>
        [Code(503)]
        private JObject Record(Call call, JObject request)
        {
            JToken record = State.Records[(string)request["A"] ?? ""];
            if (record == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no record " + request["A"]);
            return new JObject(new JProperty("A", record));
        }

        /// <summary>The sender's army (TrainTroopsRequest H: its id) has its report read.</summary>
        [Code(527)]
        private JObject ReadArmy(Call call, JObject request)
        {
            JObject army = Model.List(call.Player.City(), "N").Cast<JObject>().FirstOrDefault(a => (string)a["ID"] == (string)request["H"]);
            if (army == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no army " + request["H"]);
            army["N"] = true;
            return new JObject();
        }

        /// <summary>
        /// The army summary (aci): A the sender's armies stationed at a mine, B those stationed
        /// elsewhere, C the other players' armies attacking the sender's city, D those stationed there.
        /// </summary>
        [Code(530)]
        private JObject Summary(Call call)
        {
            string home = (string)call.Player.City()["D"];
            List<JObject> own = Model.List(call.Player.City(), "N").Cast<JObject>().ToList();
            List<JObject> others = State.Accounts.Where(a => a != call.Account && a.Player != null && a.Player.City() != null)
                .SelectMany(a => Model.List(a.Player.City(), "N").Cast<JObject>()).ToList();
            Func<JObject, bool> atMine = a => a["E"] is JObject && new[] { 6, 7, 17 }.Contains((int?)a["E"]["A"] ?? -1);
            Func<JObject, bool> atHome = a => a["E"] is JObject && (string)a["E"]["ID"] == home;
            return new JObject(new JProperty("A", new JArray(own.Where(a => (int?)a["B"] == 0 && atMine(a)))),
                new JProperty("B", new JArray(own.Where(a => (int?)a["B"] == 0 && !atMine(a)))),
                new JProperty("C", new JArray(others.Where(a => (int?)a["B"] == 1 && atHome(a)))),
                new JProperty("D", new JArray(others.Where(a => (int?)a["B"] == 0 && atHome(a)))));
        }

        /// <summary>Another player's attack (setting MINERIA_SERVER_ATTACK), once for each value.</summary>
        [Tick]
        private void WorldAttack(DateTime now)
        {
            string value = Setting("MINERIA_SERVER_ATTACK", "");
            if (value == (State.Attacked ?? ""))
                return;
            State.Attacked = value;
            string[] ids = value.Split(' ');
            Account attacker = State.FindPlayer(ids[0]), defender = ids.Length == 2 ? State.FindPlayer(ids[1]) : null;
            if (attacker != null && defender != null && attacker != defender)
                Fight(attacker, defender, now);
            State.Save(StatePath);
        }

        /// <summary>An army a fight sent home (state 4) arrives when its time is up: its troops and loot join the city.</summary>
        [Tick]
        private void Homecoming(DateTime now)
        {
            foreach (Account account in State.Accounts.Where(a => a.Player != null && a.Player.City() != null))
            {
                JObject city = account.Player.City();
                foreach (JObject army in Model.List(city, "N").Cast<JObject>().Where(a => (int?)a["B"] == SH.Model.Army.ARMY_STATE_RETURN && Date(a["G"]) <= now).ToList())
                {
                    foreach (JObject troop in Model.List(army, "C"))
                        Add(city.Troops(), (int)troop["A"], (long)troop["B"]);
                    Take(city, -((long?)army["K"] ?? 0), -((long?)army["L"] ?? 0), -((long?)army["M"] ?? 0));
                    army.Remove();
                    State.Save(StatePath);
                }
            }
        }

        /// <summary>
        /// The attacker's troops at home attack the defender's city. The side of more power (the
        /// troops' GridCell I) wins: the other loses all its troops, the winner each kind's share
        /// of the loser's power in its own. A winning attacker takes what its survivors carry (J a
        /// unit) of crystal, mithril and gold; its survivors go home as an army with the loot. Both
        /// get the report; the report (ItemDisplayInfo) comes back.
        /// </summary>
        public JObject Fight(Account attacker, Account defender, DateTime now)
        {
            JObject home = attacker.Player.City(), city = defender.Player.City();
            JArray sent = home.Troops(), held = city.Troops();
            home["H"] = new JArray();
            JArray[] sides = { (JArray)sent.DeepClone(), (JArray)held.DeepClone() };
            long strength = Power(sent), resistance = Power(held);
            bool won = strength > resistance;
            JArray sentLost = Losses(sent, won ? resistance : strength, strength), heldLost = Losses(held, won ? resistance : strength, resistance);
            foreach (JObject troop in sentLost)
                Remove(sent, (int)troop["A"], (long)troop["B"]);
            foreach (JObject troop in heldLost)
                Remove(held, (int)troop["A"], (long)troop["B"]);
            long room = won ? sent.Sum(t => (long)t["B"] * TroopTable.FindCell((int)t["A"], 0).ResourceLoad) : 0;
            long[] loot = new long[3];
            int[] stores = { 3, 4, 18 };
            for (int i = 0; i < 3; i++)
                room -= loot[i] = Math.Min(room, Stored(city, stores[i], null));
            JObject stock = new JObject(new JProperty("B", Stored(city, 3, null)), new JProperty("C", Stored(city, 4, null)), new JProperty("D", Stored(city, 18, null)));
            Take(city, loot[0], loot[1], loot[2]);
            JObject from = CityCell(attacker.Player, now), at = CityCell(defender.Player, now);
            if (sent.Count > 0)
                Model.List(home, "N").Add(new JObject(new JProperty("ID", attacker.Player.Continent() + "-" + State.NewId("A")), new JProperty("A", SH.Model.Army.GetRandomName()),
                    new JProperty("B", SH.Model.Army.ARMY_STATE_RETURN), new JProperty("C", sent), new JProperty("D", at), new JProperty("E", from),
                    new JProperty("F", now), new JProperty("G", now.AddSeconds(ReturnSeconds)), new JProperty("H", now), new JProperty("I", from["E"]),
                    new JProperty("K", loot[0]), new JProperty("L", loot[1]), new JProperty("M", loot[2]), new JProperty("N", false)));
            string name = "R" + Guid.NewGuid().ToString("N");
            JObject report = new JObject(new JProperty("A", name), new JProperty("B", from["E"]), new JProperty("C", at["E"]), new JProperty("D", at), new JProperty("E", at),
                new JProperty("F", from["E"]), new JProperty("G", at["ID"]), new JProperty("H", from["ID"]),
                new JProperty("I", sent.DeepClone()), new JProperty("J", held.DeepClone()), new JProperty("K", sentLost), new JProperty("L", heldLost),
                new JProperty("M", new JArray()), new JProperty("N", new JArray()), new JProperty("R", loot[0]), new JProperty("S", loot[1]), new JProperty("U", loot[2]),
                new JProperty("W", -loot[2]), new JProperty("AA", won), new JProperty("AC", at));
            // The replay has the defender's troops (team 2) in place from the start and deploys
            // the attacker's (team 1) one kind after another once the battle starts (3 s in).
            List<BattleEngine.Command> commands = new List<BattleEngine.Command>();
            for (int team = 2; team >= 1; team--)
                foreach (JToken troop in sides[team - 1])
                    commands.Add(new BattleEngine.Command { Time = team == 2 ? 0 : 3000 + 500 * (commands.Count - sides[1].Count), Text = MineriaExtensions.ToJson(BattleCommandParser.CreateTroopCommand((int)troop["A"], 0, (int)troop["B"], team, team == 1 ? -4 : 4, 2 * (commands.Count % 4) - 3)) });
            JObject record = new JObject(new JProperty("ID", name), new JProperty("A", now),
                new JProperty("B", new JObject(new JProperty("D", name), new JProperty("E", new Random().Next()), new JProperty("F", fastJSON.JSON.ToJson(commands.ToArray())), new JProperty("G", ArmyUnit.BATTLE_ENGINE_VERSION))),
                new JProperty("D", 20), new JProperty("F", stock), new JProperty("M", 50), new JProperty("O", 10), new JProperty("Q", 1));
            AddReport(report, record, attacker, defender);
            return report;
        }

        /// <summary>
        /// Keeps a fight's report (ItemDisplayInfo) for each player given and its record
        /// (StoredRecord) under the report's record name; a connected player gets the report (702 P)
        /// with its city's troops (O) at once.
        /// </summary>
        public void AddReport(JObject report, JObject record, params Account[] players)
        {
            State.Records[(string)report["A"]] = record;
            foreach (Account account in players.Distinct())
            {
                Model.List(State.Reports, account.Player.Id()).Add(report.DeepClone());
                PushReport(account, report);
            }
        }

        /// <summary>The player's reports it has not had on its connection (at the start, with 704).</summary>
        private void PushReports(Call call)
        {
            foreach (JObject report in Model.List(State.Reports, call.Player.Id()))
                PushReport(call.Account, report);
        }

        private void PushReport(Account account, JObject report)
        {
            Connection connection;
            lock (connections)
                connection = connections.LastOrDefault(c => c.Account == account && c.IsOpen);
            if (connection == null || !reportsSent.Add(Tuple.Create(connection, (string)report["A"])))
                return;
            JObject city = account.Player.City();
            connection.Push(702, new JObject(new JProperty("P", new JObject(new JProperty("A", 1), new JProperty("B", report))),
                new JProperty("O", new JObject(new JProperty("H", city.Troops()), new JProperty("O", Model.List(city, "O"))))));
        }

        /// <summary>The troops' power by the world's troop table.</summary>
        private long Power(JArray troops)
        {
            return troops.Sum(t => (long)t["B"] * TroopTable.FindCell((int)t["A"], 0).Power);
        }

        /// <summary>Each kind's loss: its share power / strength (all of it when strength is none).</summary>
        private static JArray Losses(JArray troops, long power, long strength)
        {
            return new JArray(troops.Select(t => new JObject(new JProperty("A", t["A"]), new JProperty("B", strength == 0 ? (long)t["B"] : (long)t["B"] * power / strength)))
                .Where(t => (long)t["B"] > 0));
        }
    }
}

// Stand-in for the game server's battle reports and records: a fight (the armies' Fight, in
// Armies.cs, where every march that fights or scouts ends) gives each player in it a report
// (ItemDisplayInfo, in a 702 push's FortressInfo) through AddReport, which keeps the battle's record
// (StoredRecord: the seed, the commands that deploy both sides' troops and the engine version, the
// place as it was) under its name, which request 503 fetches. A player's reports come again when it
// subscribes to its faction channel at the start (704), once a connection. 530 sums up the armies
// around the player.
// Setting MINERIA_SERVER_ATTACK ("<attacker id> <defender id>"): on the server's next tick the
// attacker's troops at home attack the defender's city at once, as an army that then marches home,
// once for each value.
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
        /// <summary>The battle and scout records (StoredRecord), by name (the report's A or AB).</summary>
        public JObject Records = new JObject();
        /// <summary>The MINERIA_SERVER_ATTACK last carried out.</summary>
        public string Attacked;
    }

    public sealed partial class Server
    {
        /// <summary>The reports each connection has had.</summary>
        private readonly HashSet<Tuple<Connection, string>> reportsSent = new HashSet<Tuple<Connection, string>>();

        /// <summary>
        /// SpyResponse: A the stored record of the name asked (BattleRequest A), or of a live spy on
        /// the city of the cell (B), whose report the player gets as a scout's.
        /// </summary>
        [Code(503)]
        private JObject Record(Call call, JObject request)
        {
            if (request["B"] is JObject spied)
                request["A"] = Spy(call, CellAt(MapCellContinent(spied), (int)spied["B"], (int)spied["C"], call.Time));
            JToken record = State.Records[(string)request["A"] ?? ""];
            if (record == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no record " + request["A"]);
            return new JObject(new JProperty("A", record));
        }

        /// <summary>A live spy on another lord's city: a scout's look at it (Fight) from the player's city; its record's name.</summary>
        private string Spy(Call call, JObject city)
        {
            if (city == null || (int)city["A"] != SH.Model.MapCell.MAP_CELL_TYPE_CITY || (string)city["E"]["B"] == call.Player.Id())
                throw new ServerError(ServerErrorCode.ERROR_INVALID_TROOP_OPERATION_TARGET);
            Fight(call.Account, new JObject(new JProperty("C", new JArray()), new JProperty("D", CityCell(call.Player, call.Time)), new JProperty("E", city), new JProperty("I", LordInfo(call.Player))), true, call.Time);
            return (string)Model.List(State.Reports, call.Player.Id()).Last()["AB"];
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
            List<JObject> others = AllArmies(call.Account).ToList();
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
            // The army is at the city at once: it fights there and marches home.
            if (attacker != null && defender != null && attacker != defender)
                Arrive(attacker, Sortie(attacker, CityCell(defender.Player, now), now), now);
            State.Save(StatePath);
        }

        /// <summary>
        /// Keeps a fight's or a scout's report (ItemDisplayInfo) for each player given and its
        /// record (StoredRecord) under its name (the report's RecordName or SpyNetString); a
        /// connected player gets the report (702 P) with its city (O: its troops and stores) at once.
        /// </summary>
        public void AddReport(JObject report, JObject record, params Account[] players)
        {
            State.Records[(string)record["ID"]] = record;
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
            Connection connection = ConnectionOf(account);
            if (connection == null || !reportsSent.Add(Tuple.Create(connection, (string)(report["A"] ?? report["AB"]))))
                return;
            connection.Push(702, new JObject(new JProperty("P", new JObject(new JProperty("A", 1), new JProperty("B", report))), new JProperty("O", account.Player.City())));
        }
    }
}

// Stand-in for the game server's armies. The march requests start an army from the sender's city
// (520 attack, 521 temple attack, 522 gather, 523 reinforce) or send on one of its armies (524
// move, 525 scout, 526 reinforce, 514 temple attack); the armies live in the city (PlayerCity N)
// and the server moves them on its own clock: at its target an attack fights the troops there and
// comes back with its loot, a scout looks at the place and comes back, a march to a resource camps
// there and fills its load, any other march stays; an army back home gives the city its troops and
// loot and is dismissed. Each change of an army is pushed (700, MarchResult A: the army) to its
// owner and to the player it marches on. A battle or a scout writes a report and its record through
// AddReport (Reports.cs), which keeps and pushes them. Also here: the bonuses (6), a resource tile's
// or temple's view (408), a live spy's end (428), the city's moves (402 to a random place, 414 and
// 422 to a cell, 420 an army to a cell) and an army's report read (527).
// Setting MINERIA_SERVER_INVADE ("<player id>", one of the world's): that player sends its troops,
// once, at the city of each player of its continent who has been online for 3 seconds.
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using SH.Model;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        [Code(520)]
        private JObject Attack(Call call, TrainTroopsRequest request) { return FromCity(call, request, Army.ARMY_STATE_ATTACK, false); }

        [Code(521)]
        private JObject TempleAttack(Call call, TrainTroopsRequest request) { return FromCity(call, request, Army.ARMY_STATE_ATTACK, true); }

        [Code(522)]
        private JObject Gather(Call call, TrainTroopsRequest request) { return FromCity(call, request, Army.ARMY_STATE_MARCH, false); }

        [Code(523)]
        private JObject Reinforce(Call call, TrainTroopsRequest request) { return FromCity(call, request, Army.ARMY_STATE_MARCH, true); }

        [Code(524)]
        [Code(526)]
        private JObject Move(Call call, TrainTroopsRequest request) { return FromArmy(call, request, Army.ARMY_STATE_MARCH); }

        [Code(525)]
        private JObject Scout(Call call, TrainTroopsRequest request) { return FromArmy(call, request, Army.ARMY_STATE_SPY); }

        [Code(514)]
        private JObject ArmyTempleAttack(Call call, TrainTroopsRequest request) { return FromArmy(call, request, Army.ARMY_STATE_ATTACK); }

        /// <summary>The army's report is read (Army N).</summary>
        [Code(527)]
        private JObject Read(Call call, TrainTroopsRequest request)
        {
            JObject army = OwnArmy(call, request.Label);
            army["N"] = true;
            return new JObject(new JProperty("A", army));
        }

        /// <summary>
        /// Troops leave the city for the cell (I continent, C x, D y), as the march dialog checks
        /// them: some troops, as many as the city has, no more than the army camp takes (its
        /// storage) nor more marches than it allows (its production), and the gold of the march
        /// (GameConfig GH, a reinforcement's GG, by the city hall's level).
        /// </summary>
        private JObject FromCity(Call call, TrainTroopsRequest request, int state, bool reinforce)
        {
            JObject city = Settled(call, call.Time);
            Troop[] troops = (request.Troops ?? new Troop[0]).Where(t => t.Amount > 0).ToArray();
            JObject camp = city.Buildings().Cast<JObject>().FirstOrDefault(b => Kind(b) == 9);
            if (troops.Length == 0 || troops.Any(t => Count(city.Troops(), t.Type) < t.Amount))
                throw new ServerError(ServerErrorCode.ERROR_TROOP_NOT_ENOUGH_AMOUNT);
            if (camp == null || troops.Sum(t => t.Amount) > Info(camp).Storage)
                throw new ServerError(ServerErrorCode.ERROR_ARMY_SIZE_MAX_OUT);
            if (Model.List(city, "N").Count >= Info(camp).Production)
                throw new ServerError(ServerErrorCode.ERROR_ARMY_MARCH_MAX_OUT);
            long gold = GameConfig.Find(reinforce ? ConfigTable.dfv : ConfigTable.dfu, (int)Level(Hall(city)));
            if (Stored(city, 18, null) < gold)
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            JObject target = Target(request.Hash, request.Slot, request.Amount, call.Time);
            if (state == Army.ARMY_STATE_ATTACK && !reinforce && target["E"] != null && (string)target["E"]["B"] == call.Player.Id())
                throw new ServerError(ServerErrorCode.ERROR_ATTACK_TARGET_INVALID);
            Take(city, 0, 0, gold);
            foreach (Troop troop in troops)
                Remove(city.Troops(), troop.Type, troop.Amount);
            JObject army = new JObject(new JProperty("ID", State.NewId(call.Player.Continent() + "-A")), new JProperty("A", request.Name),
                new JProperty("C", JArray.FromObject(troops.Select(t => new JObject(new JProperty("A", t.Type), new JProperty("B", t.Amount))))),
                new JProperty("I", LordInfo(call.Player)));
            March(call.Player, army, CityCell(call.Player, call.Time), target, state, call.Time);
            Model.List(city, "N").Add(army);
            Tell(army);
            return new JObject(new JProperty("A", army));
        }

        /// <summary>One of the player's armies (H its id) that has stopped goes on to the cell.</summary>
        private JObject FromArmy(Call call, TrainTroopsRequest request, int state)
        {
            JObject army = OwnArmy(call, request.Label);
            if ((int)army["B"] != Army.ARMY_STATE_STATION)
                throw new ServerError(ServerErrorCode.ERROR_INVALID_TROOP_OPERATION_SOURCE);
            March(call.Player, army, (JObject)army["E"], Target(request.Hash, request.Slot, request.Amount, call.Time), state, call.Time);
            Tell(army);
            return new JObject(new JProperty("A", army));
        }

        private JObject OwnArmy(Call call, string id)
        {
            JObject army = Model.List(call.Player.City(), "N").Cast<JObject>().FirstOrDefault(a => (string)a["ID"] == id);
            if (army == null)
                throw new ServerError(ServerErrorCode.ERROR_INVALID_TROOP_OPERATION_SOURCE);
            return army;
        }

        /// <summary>The armies of every player's city (PlayerCity N), but those of the account left out.</summary>
        private IEnumerable<JObject> AllArmies(Account except = null)
        {
            return State.Accounts.Where(a => a != except && a.Player != null && a.Player.City() != null).SelectMany(a => Model.List(a.Player.City(), "N").Cast<JObject>());
        }

        /// <summary>Those armies stationed on the cell of the id.</summary>
        private IEnumerable<JObject> StationedOn(string cell, Account except = null)
        {
            return AllArmies(except).Where(a => (int)a["B"] == Army.ARMY_STATE_STATION && (string)a["E"]["ID"] == cell);
        }

        /// <summary>The cell at x, y of the continent, or the plain land there.</summary>
        private JObject Target(string continent, int x, int y, DateTime now)
        {
            if (continent == null || Registry().GetContinent(continent) == null)
                throw new ServerError(ServerErrorCode.ERROR_INVALID_TROOP_OPERATION_TARGET);
            return CellAt(continent, x, y, now) ?? new JObject(new JProperty("ID", MapCell.CreateMapCellID(continent, x, y)), new JProperty("A", MapCell.MAP_CELL_TYPE_LAND),
                new JProperty("B", x), new JProperty("C", y), new JProperty("D", 1));
        }

        /// <summary>
        /// Sets the army off (Army B state, D from, E to, F start, G arrival, H changed, J the cell
        /// it is kept under) at the player's march speed in cells a second.
        /// </summary>
        private void March(JObject player, JObject army, JObject from, JObject to, int state, DateTime now)
        {
            double dx = Centre(to, "B") - Centre(from, "B"), dy = Centre(to, "C") - Centre(from, "C");
            army["B"] = state;
            army["D"] = from;
            army["E"] = to;
            army["F"] = now;
            army["G"] = now.AddSeconds(Math.Sqrt(dx * dx + dy * dy) / ((double?)player["MarchSpeed"] ?? 1.0));
            army["H"] = now;
            army["J"] = new JObject(new JProperty("X", to["B"]), new JProperty("Y", to["C"]));
        }

        private double Centre(JObject cell, string axis)
        {
            return (int)cell[axis] + ((int?)World.Config["I"]["B"][(int)cell["A"]][0]["B"] ?? 1) / 2.0;
        }

        /// <summary>The armies that have reached their target go on with what they came for.</summary>
        [Tick]
        private void MoveArmies(DateTime now)
        {
            Invade(now);
            bool changed = false;
            foreach (Account account in State.Accounts.Where(a => a.Player != null && a.Player.City() != null).ToList())
            {
                foreach (JObject army in Model.List(account.Player.City(), "N").Cast<JObject>().ToList())
                {
                    if ((int)army["B"] == Army.ARMY_STATE_STATION || Date(army["G"]) > now)
                        continue;
                    changed = true;
                    Arrive(account, army, now);
                }
            }
            if (changed)
                State.Save(StatePath);
        }

        /// <summary>
        /// The army at its target: home it gives back its troops, a march stays, an attack fights
        /// and a scout looks, then either comes back or, with no troops left, is gone.
        /// </summary>
        private void Arrive(Account account, JObject army, DateTime now)
        {
            int state = (int)army["B"];
            if (state == Army.ARMY_STATE_RETURN)
                Home(account, army, now);
            else if (state == Army.ARMY_STATE_MARCH)
                Station(account, army, now);
            else
            {
                Fight(account, army, state == Army.ARMY_STATE_SPY, now);
                if (Model.List(army, "C").Count == 0)
                    Dismiss(account, army);
                else
                    March(account.Player, army, (JObject)army["E"], CityCell(account.Player, now), Army.ARMY_STATE_RETURN, now);
            }
            Tell(army);
        }

        /// <summary>All the player's troops at home leave as an army attacking the cell; the army.</summary>
        private JObject Sortie(Account account, JObject target, DateTime now)
        {
            JObject city = account.Player.City();
            JArray troops = (JArray)city.Troops().DeepClone();
            city.Troops().Clear();
            JObject army = new JObject(new JProperty("ID", State.NewId(account.Player.Continent() + "-A")), new JProperty("A", Army.GetRandomName()), new JProperty("C", troops), new JProperty("I", LordInfo(account.Player)));
            March(account.Player, army, CityCell(account.Player, now), target, Army.ARMY_STATE_ATTACK, now);
            Model.List(city, "N").Add(army);
            return army;
        }

        /// <summary>
        /// The army stays at its target. On a resource nobody else holds it camps: the cell becomes
        /// the player's and the army takes of its stock what it can carry (K crystal, L mithril, M
        /// gold, by the cell's type).
        /// </summary>
        private void Station(Account account, JObject army, DateTime now)
        {
            army["B"] = Army.ARMY_STATE_STATION;
            army["H"] = now;
            JObject cell = (JObject)army["E"];
            JObject held = CellAt(MapCellContinent(cell), (int)cell["B"], (int)cell["C"], now);
            int type = (int)cell["A"];
            if (held == null || held["M"] == null || type == MapCell.MAP_CELL_TYPE_CITY || (held["E"] != null && (string)held["E"]["B"] != account.Player.Id()))
                return;
            string key = type == MapCell.MAP_CELL_TYPE_MITHRIL ? "L" : type == MapCell.MAP_CELL_TYPE_GOLD ? "M" : "K";
            long load = (key == "M" ? Troop.CalculateGoldLoad(Troops(army), TroopTable) : Troop.CalculateResourceLoad(Troops(army), TroopTable)) - ((long?)army[key] ?? 0);
            long taken = Math.Max(0, Math.Min(load, (long)held["M"]["A"]));
            held["M"]["A"] = (long)held["M"]["A"] - taken;
            held["M"]["C"] = now;
            held["E"] = LordInfo(account.Player);
            army[key] = ((long?)army[key] ?? 0) + taken;
            army["E"] = held.DeepClone();
            PushCell(MapCellContinent(held), held, MapCell.MAP_CELL_CHANGE_UPDATE);
        }

        /// <summary>Back home the army's troops join the city's and its load the city's stores; it is dismissed, and the city goes to the game (702 O).</summary>
        private void Home(Account account, JObject army, DateTime now)
        {
            JObject city = account.Player.City();
            foreach (JObject troop in Model.List(army, "C").Cast<JObject>())
                Add(city.Troops(), (int)troop["A"], (long)troop["B"]);
            Take(city, -((long?)army["K"] ?? 0), -((long?)army["L"] ?? 0), -((long?)army["M"] ?? 0));
            Dismiss(account, army);
            PushTo(account, 702, new JObject(new JProperty("O", city)));
        }

        private static void Dismiss(Account account, JObject army)
        {
            army["B"] = Army.ARMY_STATE_DISMISSED;
            Model.List(account.Player.City(), "N").Remove(army);
        }

        /// <summary>Pushes the army's change to its owner and to the lord of the cell it marches on.</summary>
        private void Tell(JObject army)
        {
            JObject body = new JObject(new JProperty("A", army));
            foreach (string id in new[] { (string)army["I"]["B"], army["E"]["E"] == null ? null : (string)army["E"]["E"]["B"] }.Distinct())
            {
                Account account = id == null ? null : State.FindPlayer(id);
                if (account != null)
                    PushTo(account, 700, body);
            }
        }

        private Troop[] Troops(JObject army)
        {
            return World.Get<Troop[]>(Model.List(army, "C"));
        }

        private static long Count(JArray troops, int type)
        {
            return troops.Cast<JObject>().Where(t => (int)t["A"] == type).Sum(t => (long)t["B"]);
        }

        /// <summary>
        /// An army at its target: the defenders are the troops of the city there and the armies
        /// stationed on the cell; the side of more power (GameCatalog I) wins, the loser loses all
        /// its troops and the winner each kind's share of the loser's power in its own. A winner
        /// takes away what it can carry of the city's stores or the monument's loot. A scout only
        /// looks: its record's city carries on its storage buildings what an attack could take of
        /// them. The place keeps the time of the attack or look (MapCell I, J: the map's cooldowns),
        /// which its continent hears of (701). The report goes to both sides (a scout's to its own)
        /// with the record, which keeps the place as it was and the replay's commands, through
        /// AddReport.
        /// </summary>
        private void Fight(Account attacker, JObject army, bool scout, DateTime now)
        {
            JObject target = (JObject)army["E"];
            Account defender = target["E"] == null ? null : State.FindPlayer((string)target["E"]["B"]);
            JObject city = defender != null && (int)target["A"] == MapCell.MAP_CELL_TYPE_CITY ? defender.Player.City() : null;
            List<JArray> sides = StationedOn((string)target["ID"], attacker).Select(a => Model.List(a, "C")).ToList();
            if (city != null)
                sides.Insert(0, city.Troops());
            // The game keeps a record it has had in its temporary folder by this name, which no other
            // server's record may share.
            string name = "R" + Guid.NewGuid().ToString("N");
            JArray attackers = Model.List(army, "C"), defenders = new JArray(sides.SelectMany(s => s).Select(t => t.DeepClone()));
            // The replay has the defender's troops (team 2) in place from the start and deploys
            // the attacker's (team 1) one kind after another once the battle starts (3 s in).
            List<BattleEngine.Command> commands = new List<BattleEngine.Command>();
            for (int team = 2; team >= 1; team--)
                foreach (JToken troop in team == 1 ? attackers : defenders)
                    commands.Add(new BattleEngine.Command { Time = team == 2 ? 0 : 3000 + 500 * (commands.Count - defenders.Count), Text = MineriaExtensions.ToJson(BattleCommandParser.CreateTroopCommand((int)troop["A"], 0, (int)troop["B"], team, team == 1 ? -4 : 4, 2 * (commands.Count % 4) - 3)) });
            JObject stock = city == null ? new JObject() : new JObject(new JProperty("B", Stored(city, 3, null)), new JProperty("C", Stored(city, 4, null)), new JProperty("D", Stored(city, 18, null)));
            JObject record = new JObject(new JProperty("ID", name), new JProperty("A", now),
                new JProperty("B", new JObject(new JProperty("D", name), new JProperty("E", new Random().Next()), new JProperty("F", fastJSON.JSON.ToJson(commands.ToArray())), new JProperty("G", ArmyUnit.BATTLE_ENGINE_VERSION))),
                new JProperty("C", new JObject(new JProperty("A", target.DeepClone()), new JProperty("B", city == null ? new JObject() : city.DeepClone()), new JProperty("C", defender == null ? null : defender.Player.DeepClone()))),
                new JProperty("D", 20), new JProperty("F", stock), new JProperty("M", 50), new JProperty("O", 10), new JProperty("Q", 1));
            JObject report = new JObject(new JProperty("B", army["I"]), new JProperty("C", defender == null ? null : LordInfo(defender.Player)), new JProperty("D", target),
                new JProperty("E", target), new JProperty("F", army["I"]), new JProperty("G", target["ID"]), new JProperty("H", army["D"]["ID"]), new JProperty("AC", target));
            if (scout)
            {
                report["AB"] = name;
                // Each storage building's loot (K) is its stored amount, as Loot counts the stores.
                foreach (int store in city == null ? new int[0] : Stores)
                {
                    List<JObject> stores = new List<JObject>();
                    Stored((JObject)record["C"]["B"], store, stores);
                    foreach (JObject building in stores)
                        building["K"] = new JObject(new JProperty(LootKey(store), building["J"]));
                }
            }
            else
            {
                report["A"] = name;
                long attack = Power(attackers), defence = Power(defenders);
                bool won = attack > defence;
                report["K"] = Losses(attackers, won ? defence : attack, attack);
                report["L"] = new JArray(sides.SelectMany(s => Losses(s, won ? defence : attack, defence)));
                report["I"] = attackers.DeepClone();
                report["J"] = new JArray(sides.SelectMany(s => s).Select(t => t.DeepClone()));
                report["M"] = new JArray();
                report["N"] = new JArray();
                report["AA"] = won;
                if (won)
                    Loot(army, city, city != null ? target : CellAt(MapCellContinent(target), (int)target["B"], (int)target["C"], now) ?? target, report);
            }
            // A city keeps the time for its cell (CityCell), another place on its own cell.
            JObject place = city ?? CellAt(MapCellContinent(target), (int)target["B"], (int)target["C"], now);
            if (place != null)
            {
                place[city != null ? (scout ? "LastSpy" : "LastAttack") : (scout ? "J" : "I")] = now;
                PushCell(MapCellContinent(target), city != null ? CityCell(defender.Player, now) : place, MapCell.MAP_CELL_CHANGE_UPDATE);
            }
            AddReport(report, record, new[] { attacker, scout ? null : defender }.Where(a => a != null).ToArray());
        }

        /// <summary>The troops' power, by GameCatalog.</summary>
        private long Power(JArray troops)
        {
            return troops.Cast<JObject>().Sum(t => TroopTable.FindCell((int)t["A"], 0).Power * (long)t["B"]);
        }

        /// <summary>Each troop loses its share (taken of power) of its units, rounded down (all of them when power is none); the losses.</summary>
        private static JArray Losses(JArray troops, long taken, long power)
        {
            JArray lost = new JArray();
            foreach (JObject troop in troops.Cast<JObject>().ToList())
            {
                long amount = (long)troop["B"], gone = power <= 0 ? amount : Math.Min(amount, amount * taken / power);
                if (gone > 0)
                    lost.Add(new JObject(new JProperty("A", troop["A"]), new JProperty("B", gone)));
                Remove(troops, (int)troop["A"], gone);
            }
            return lost;
        }

        /// <summary>
        /// The winner's load (K, L, M) out of the city's stores or the stored monument's loot (K A, B,
        /// C), whose change its continent hears of (701); the report's R, S, U and W.
        /// </summary>
        private void Loot(JObject army, JObject city, JObject target, JObject report)
        {
            long room = Troop.CalculateResourceLoad(Troops(army), TroopTable), goldRoom = Troop.CalculateGoldLoad(Troops(army), TroopTable);
            JObject held = target["K"] as JObject;
            long crystal = Math.Min(room, city != null ? Stored(city, 3, null) : (long?)(held ?? new JObject())["A"] ?? 0);
            long mithril = Math.Min(room - crystal, city != null ? Stored(city, 4, null) : (long?)(held ?? new JObject())["B"] ?? 0);
            long gold = Math.Min(goldRoom, city != null ? Stored(city, 18, null) : (long?)(held ?? new JObject())["C"] ?? 0);
            if (city != null)
                Take(city, crystal, mithril, gold);
            else if (held != null)
            {
                held["A"] = ((long?)held["A"] ?? 0) - crystal;
                held["B"] = ((long?)held["B"] ?? 0) - mithril;
                held["C"] = ((long?)held["C"] ?? 0) - gold;
                PushCell(MapCellContinent(target), target, MapCell.MAP_CELL_CHANGE_UPDATE);
            }
            army["K"] = crystal;
            army["L"] = mithril;
            army["M"] = gold;
            report["R"] = crystal;
            report["S"] = mithril;
            report["U"] = gold;
            report["W"] = -gold;
        }

        /// <summary>The players the invader has marched on, by the setting's value.</summary>
        private readonly HashSet<string> invaded = new HashSet<string>();
        /// <summary>When each signed-in player was first seen online.</summary>
        private readonly Dictionary<Account, DateTime> online = new Dictionary<Account, DateTime>();

        /// <summary>
        /// The invader (MINERIA_SERVER_INVADE) marches once with its troops on each city of its
        /// continent's players that have been online for 3 seconds (in their main scene by then).
        /// </summary>
        private void Invade(DateTime now)
        {
            List<Account> signedIn;
            lock (connections)
                signedIn = connections.Where(c => c.IsOpen && c.Account != null).Select(c => c.Account).Distinct().ToList();
            foreach (Account gone in online.Keys.Except(signedIn).ToList())
                online.Remove(gone);
            foreach (Account account in signedIn)
                if (!online.ContainsKey(account))
                    online[account] = now;
            string setting = Setting("MINERIA_SERVER_INVADE", "");
            Account invader = State.FindPlayer(setting);
            if (invader == null || invader.DeviceId != null)
                return;
            JObject city = invader.Player.City();
            foreach (Account target in signedIn.Where(a => a.Player.Continent() == invader.Player.Continent() && (now - online[a]).TotalSeconds >= 3))
            {
                if (city.Troops().Count == 0 || !invaded.Add(setting + " " + target.Player.Id()))
                    continue;
                Tell(Sortie(invader, CityCell(target.Player, now), now));
            }
        }

        /// <summary>BonusResponse: A the player's bonuses (Player Q).</summary>
        [Code(6)]
        private JObject Bonuses(Call call, JObject request)
        {
            return new JObject(new JProperty("A", call.Player["Q"] ?? new JArray()));
        }

        /// <summary>
        /// ChannelResponseType of a cell's view (A continent, B/C place): A the cell, B what stands
        /// there as a city (C the troops of the player's armies camped there, or of the armies
        /// holding the temple for the player's guild).
        /// </summary>
        [Code(408)]
        private JObject View(Call call, ChannelRequestType request)
        {
            JObject cell = CellAt(request.ContinentId, request.X, request.Y, call.Time);
            string guild = GuildOf(call.Player);
            if (cell == null || cell["E"] == null || !((string)cell["E"]["B"] == call.Player.Id() || guild != null && (int)cell["A"] == MapCell.MAP_CELL_TYPE_TEMPLE && (string)cell["E"]["D"]?["A"] == guild))
                throw new ServerError(ServerErrorCode.ERROR_NO_PERMISSION);
            JArray troops = new JArray();
            foreach (JObject army in StationedOn((string)cell["ID"]))
                foreach (JObject troop in Model.List(army, "C").Cast<JObject>())
                    Add(troops, (int)troop["A"], (long)troop["B"]);
            JObject city = new JObject(new JProperty("ID", cell["ID"]), new JProperty("B", cell["B"]), new JProperty("C", cell["C"]), new JProperty("D", cell["ID"]),
                new JProperty("G", new JArray()), new JProperty("H", troops), new JProperty("J", 40));
            return new JObject(new JProperty("A", cell), new JProperty("B", city));
        }

        /// <summary>A live spy ends: nothing is held for it.</summary>
        [Code(428)]
        private JObject EndSpy(Call call, ChannelRequestType request)
        {
            return new JObject();
        }

        /// <summary>The city moves to a free place of its continent for the teleport item (D).</summary>
        [Code(402)]
        private JObject RandomTeleport(Call call, ChannelRequestType request)
        {
            if (Model.List(call.Player.City(), "N").Count > 0)
                throw new ServerError(ServerErrorCode.ERROR_TELEPORT_ARMY_IN_RETREAT);
            Random random = new Random((int)State.NextId);
            string continent = call.Player.Continent();
            int x, y;
            do
            {
                x = random.Next(8, 56);
                y = random.Next(8, 56);
            }
            while (Cells(continent, call.Time).Any(c => Math.Abs((int)c["B"] - x) < 4 && Math.Abs((int)c["C"] - y) < 4));
            return MoveTo(call, request.Amount, continent, x, y);
        }

        /// <summary>
        /// The city moves to the plot (E the continent's name, B/C place) for the item (D): 414 the
        /// relocation, for a city hall no higher than GameConfig EO, outside a guild, with no army
        /// out; 422 (and 420, the army's) the teleport.
        /// </summary>
        [Code(414)]
        [Code(420)]
        [Code(422)]
        private JObject Teleport(Call call, ChannelRequestType request)
        {
            Continent continent = Registry().iga.FirstOrDefault(c => c.NameKey == request.MapCellId || c.ffu == request.MapCellId);
            if (call.Code == 414 && (Level(Hall(call.Player.City())) > ConfigTable.ExemptRelocationCityHallLevel || GuildOf(call.Player) != null || Model.List(call.Player.City(), "N").Count > 0))
                throw new ServerError(ServerErrorCode.ERROR_NO_PERMISSION);
            if (continent == null || CellAt(continent.ffu, request.X, request.Y, call.Time) != null)
                throw new ServerError(ServerErrorCode.ERROR_TELEPORT_INVALID_LOCATION);
            return MoveTo(call, request.Amount, continent.ffu, request.X, request.Y);
        }

        /// <summary>ChannelResponseType: A the city's new cell, B the city, C the player; the continent hears of the move (701).</summary>
        private JObject MoveTo(Call call, int item, string continent, int x, int y)
        {
            UseItem(call.Player, item);
            JObject cell = Relocate(call.Player, continent, x, y, call.Time);
            return new JObject(new JProperty("A", cell), new JProperty("B", new JObject(new JProperty("ID", call.Player.City()["ID"]))), new JProperty("C", call.Player));
        }
    }
}

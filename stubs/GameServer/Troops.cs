// Stand-in for the game server's troops and research: the city sub-commands of request 100 that
// train troops in a barracks (208-210, 217), heal the wounded in a hospital (220, 221), deploy,
// dismiss and heal at once (231, 232, 234) and research the technologies (211-214, 218, 227)
// change the stored city as the client changes its own copy, with the costs and times of the
// world's GameCatalog, RequirementRegistry and GameConfig. The queues and the research that have
// run out are finished on the server's clock (each second and before each sub-command).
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
        private GameCatalog troopTable;
        private RequirementRegistry researchTable;

        private GameCatalog TroopTable { get { return troopTable ?? (troopTable = World.Get<GameCatalog>(World.Config["J"])); } }
        private RequirementRegistry ResearchTable { get { return researchTable ?? (researchTable = World.Get<RequirementRegistry>(World.Config["P"])); } }

        /// <summary>208: a barracks trains more of a troop, for its cost; a new kind takes a slot.</summary>
        [Batch(208)]
        private object Train(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject building = Find(city, data.BuildingId);
            GridCell troop = TroopTable.FindCell(data.Troop.Type, 0);
            if (Kind(building) != troop.Cost.RequiredKind || Level(building) < troop.Cost.RequiredLevel)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
            Enqueue(city, building, data.Troop, troop.Cost, time);
            return null;
        }

        /// <summary>220: the hospital takes wounded troops into its queue, for the cost of healing them.</summary>
        [Batch(220)]
        private object Heal(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject building = Find(city, data.BuildingId);
            Enqueue(city, building, data.Troop, Ratioed(TroopTable.FindCell(data.Troop.Type, 0).Cost, true), time);
            Remove(Model.List(city, "O"), data.Troop.Type, data.Troop.Amount);
            return null;
        }

        /// <summary>209: troops leave the barracks' queue; the share of their cost the config gives back returns.</summary>
        [Batch(209)]
        private object CancelTraining(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            Dequeue(city, Find(city, data.BuildingId), data.Troop, TroopTable.FindCell(data.Troop.Type, 0).Cost, time);
            return null;
        }

        /// <summary>221: troops leave the hospital's queue, wounded again; the share of their cost given back returns.</summary>
        [Batch(221)]
        private object CancelHealing(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            Dequeue(city, Find(city, data.BuildingId), data.Troop, Ratioed(TroopTable.FindCell(data.Troop.Type, 0).Cost, true), time);
            Add(Model.List(city, "O"), data.Troop.Type, data.Troop.Amount);
            return null;
        }

        /// <summary>210: the whole queue ends now, for the gems its time left costs.</summary>
        [Batch(210)]
        private object ClearQueue(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject building = Find(city, data.BuildingId);
            double seconds = Queue(building).Cast<JObject>().Sum(t => UnitSeconds(building, (int)t["A"]) * (long)t["B"]) - (time - Date(building["H"])).TotalSeconds;
            Pay(call.Player, ItemTable.GetSpeedUpGemCost((long)Math.Max(0, seconds)));
            foreach (JObject troop in Queue(building).Cast<JObject>().ToList())
                Add(city.Troops(), (int)troop["A"], (long)troop["B"]);
            Queue(building).Clear();
            return null;
        }

        /// <summary>217: a speed item (attribute 17: seconds) takes its time off the queue.</summary>
        [Batch(217)]
        private object SpeedUpTraining(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject building = Find(city, data.BuildingId);
            if (Queue(building).Count == 0)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            UseItem(call.Player, data.ItemId);
            building["H"] = Date(building["H"]).AddSeconds(-SpeedSeconds(data.ItemId));
            SettleTroops(city, time);
            return null;
        }

        /// <summary>234: troops join the city at once, for their resources and the gems of their time; from a hospital they leave the wounded.</summary>
        [Batch(234)]
        private object Deploy(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject building = Find(city, data.BuildingId);
            ResourceCost total = new ResourceCost();
            foreach (Troop troop in data.Troops ?? new Troop[0])
            {
                ResourceCost cost = Ratioed(TroopTable.FindCell(troop.Type, 0).Cost, Kind(building) == 17);
                total.Crystal += cost.Crystal * troop.Amount;
                total.Mithril += cost.Mithril * troop.Amount;
                total.Gold += cost.Gold * troop.Amount;
                total.Time += cost.Time * troop.Amount;
            }
            if (Missing(city, total))
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            Pay(call.Player, ItemTable.GemsForTime(total.Time));
            Take(city, total.Crystal, total.Mithril, total.Gold);
            foreach (Troop troop in data.Troops ?? new Troop[0])
            {
                if (Kind(building) == 17)
                    Remove(Model.List(city, "O"), troop.Type, troop.Amount);
                Add(city.Troops(), troop.Type, troop.Amount);
            }
            return null;
        }

        /// <summary>231: troops leave the city for good.</summary>
        [Batch(231)]
        private object Dismiss(Call call, BatchCommandRequest data, DateTime time)
        {
            Remove(TroopsSettled(call, time).Troops(), data.Troop.Type, data.Troop.Amount);
            return null;
        }

        /// <summary>232: wounded troops leave the wounded list.</summary>
        [Batch(232)]
        private object DismissWounded(Call call, BatchCommandRequest data, DateTime time)
        {
            Remove(Model.List(TroopsSettled(call, time), "O"), data.Troop.Type, data.Troop.Amount);
            return null;
        }

        /// <summary>211: the next level of a research starts, for its resources, while no other runs.</summary>
        [Batch(211)]
        private object Research(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject tech = Researchable(call.Player, data.TechnologyIndex, out RequirementSpec next);
            if (Researches(call.Player).Any(t => (int?)t["C"] == 1))
                throw new ServerError(ServerErrorCode.ERROR_TECH_QUEUE_FULL);
            if (Missing(city, next.Cost))
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            Take(city, next.Cost.Crystal, next.Cost.Mithril, next.Cost.Gold);
            tech["C"] = 1;
            tech["D"] = time.AddSeconds(next.Cost.Time);
            return null;
        }

        /// <summary>214: the next level of a research at once, for its gems; what resources the city has go too.</summary>
        [Batch(214)]
        private object BuyResearch(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = TroopsSettled(call, time);
            JObject tech = Researchable(call.Player, data.TechnologyIndex, out RequirementSpec next);
            Pay(call.Player, (long)Math.Ceiling(GemCost(city, next.Cost)));
            TakeAvailable(city, next.Cost);
            tech["C"] = 1;
            tech["D"] = time.AddSeconds(-1);
            SettleResearch(call.Player, time);
            return null;
        }

        /// <summary>212: the running research stops; its resources are not given back.</summary>
        [Batch(212)]
        private object CancelResearch(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject tech = Running(call, data.TechnologyIndex, time);
            tech["C"] = 0;
            tech["E"] = tech["B"];
            return null;
        }

        /// <summary>213: the running research ends now, for the gems its time left costs.</summary>
        [Batch(213)]
        private object FinishResearch(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject tech = Running(call, data.TechnologyIndex, time);
            Pay(call.Player, ItemTable.GetSpeedUpGemCost((long)Math.Ceiling((Date(tech["D"]) - time).TotalSeconds)));
            tech["D"] = time.AddSeconds(-1);
            SettleResearch(call.Player, time);
            return null;
        }

        /// <summary>218: a speed item (attribute 17: seconds) takes its time off the running research.</summary>
        [Batch(218)]
        private object SpeedUpResearch(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject tech = Running(call, data.TechnologyIndex, time);
            UseItem(call.Player, data.ItemId);
            tech["D"] = Date(tech["D"]).AddSeconds(-SpeedSeconds(data.ItemId));
            SettleResearch(call.Player, time);
            return null;
        }

        /// <summary>227: the guild is asked to help the research; no more asking until it ends.</summary>
        [Batch(227)]
        private object AskGuildHelpResearch(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject tech = Running(call, data.TechnologyIndex, time);
            if (!((bool?)call.Player["AS"] ?? false) || ((int?)tech["E"] ?? 0) > (int)tech["B"])
                throw new ServerError(ServerErrorCode.ERROR_NO_PERMISSION);
            tech["E"] = (int)tech["B"] + 1;
            return null;
        }

        /// <summary>Each second: the units and researches whose time has come are done.</summary>
        [Tick]
        private void SettleTroopsAndResearch(DateTime now)
        {
            bool changed = false;
            foreach (Account account in State.Accounts)
                if (account.Player != null && account.Player.City() != null)
                    changed |= SettleTroops(account.Player.City(), now) | SettleResearch(account.Player, now) | CountPower(account);
            if (changed)
                State.Save(StatePath);
        }

        /// <summary>
        /// A device's player's power (Player G) as the game counts an army's (Army.CalculatePower):
        /// of its troops at home and in its armies; whether it changed. The world's players keep theirs.
        /// </summary>
        private bool CountPower(Account account)
        {
            JObject city = account.Player.City();
            long power = Power(city.Troops()) + Model.List(city, "N").Sum(a => Power(Model.List((JObject)a, "C")));
            if (account.DeviceId == null || (long?)account.Player["G"] == power)
                return false;
            account.Player["G"] = power;
            return true;
        }

        private JObject TroopsSettled(Call call, DateTime time)
        {
            JObject city = Settled(call, time);
            SettleTroops(city, time);
            SettleResearch(call.Player, time);
            return city;
        }

        /// <summary>
        /// Troops join a queue as the client checks them: a standing building, room for the units,
        /// the resources, and a slot for a kind not queued yet. An idle queue starts its clock.
        /// </summary>
        private void Enqueue(JObject city, JObject building, Troop troop, ResourceCost unit, DateTime time)
        {
            RecordRange info = Info(building);
            long queued = Queue(building).Cast<JObject>().Sum(t => (long)t["B"]);
            if ((long)building["C"] != 1)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            if (queued + troop.Amount > info.Capacity)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SPACE);
            if (Stored(city, 3, null) < unit.Crystal * troop.Amount || Stored(city, 4, null) < unit.Mithril * troop.Amount || Stored(city, 18, null) < unit.Gold * troop.Amount)
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            if (!Queue(building).Cast<JObject>().Any(t => (int)t["A"] == troop.Type) && Queue(building).Count >= info.Amount)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NO_TRAINING_SLOT);
            Take(city, unit.Crystal * troop.Amount, unit.Mithril * troop.Amount, unit.Gold * troop.Amount);
            Add(Queue(building), troop.Type, troop.Amount);
            if (queued == 0)
                building["H"] = time;
        }

        /// <summary>Takes troops out of a queue (a head that goes restarts the clock) and gives back the config's share of their cost.</summary>
        private void Dequeue(JObject city, JObject building, Troop troop, ResourceCost unit, DateTime time)
        {
            JObject queued = Queue(building).Cast<JObject>().FirstOrDefault(t => (int)t["A"] == troop.Type);
            if (queued == null)
                return;
            long amount = Math.Min((long)queued["B"], troop.Amount);
            queued["B"] = (long)queued["B"] - amount;
            if ((long)queued["B"] == 0)
            {
                if (Queue(building).IndexOf(queued) == 0)
                    building["H"] = time;
                queued.Remove();
            }
            float back = ConfigTable.HealingCancelGetBack;
            Take(city, -(long)(amount * unit.Crystal * back), -(long)(amount * unit.Mithril * back), -(long)(amount * unit.Gold * back));
        }

        /// <summary>
        /// Whole units leave the head of each queue as their time passes and join the city's
        /// troops; the clock moves on by the time they took.
        /// </summary>
        private bool SettleTroops(JObject city, DateTime now)
        {
            bool changed = false;
            foreach (JObject building in city.Buildings().Cast<JObject>())
            {
                JArray queue = building["I"] as JArray;
                while (queue != null && queue.Count > 0)
                {
                    JObject head = (JObject)queue[0];
                    double unit = UnitSeconds(building, (int)head["A"]);
                    long amount = Math.Min((long)head["B"], (long)Math.Floor((now - Date(building["H"])).TotalSeconds / unit));
                    if (amount <= 0)
                        break;
                    changed = true;
                    head["B"] = (long)head["B"] - amount;
                    building["H"] = Date(building["H"]).AddSeconds(unit * amount);
                    Add(city.Troops(), (int)head["A"], amount);
                    if ((long)head["B"] == 0)
                        head.Remove();
                }
            }
            return changed;
        }

        /// <summary>A research whose time has run out rises a level.</summary>
        private bool SettleResearch(JObject player, DateTime now)
        {
            bool changed = false;
            foreach (JObject tech in (player["O"] as JArray ?? new JArray()).Cast<JObject>())
            {
                if ((int?)tech["C"] == 1 && Date(tech["D"]) < now)
                {
                    tech["C"] = 0;
                    tech["B"] = (int)tech["B"] + 1;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>A research that may start its next level, which it hands out: idle, with one, and what it needs built and researched.</summary>
        private JObject Researchable(JObject player, int id, out RequirementSpec next)
        {
            JObject tech = Research(player, id);
            if ((int?)tech["C"] == 1)
                throw new ServerError(ServerErrorCode.ERROR_TECH_NOT_READY);
            next = ResearchTable.exa(id, (int)tech["B"] + 1);
            if (next == null)
                throw new ServerError(ServerErrorCode.ERROR_TECH_LEVEL_MAX_OUT);
            if (!MeetsRequirement(player, next.Cost.RequiredKind, next.Cost.RequiredLevel) || (next.Requirements ?? new TechRequirement[0]).Any(r => (int)Research(player, r.gdk)["B"] < r.gdl))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
            return tech;
        }

        /// <summary>The research with its timer still running.</summary>
        private JObject Running(Call call, int id, DateTime time)
        {
            TroopsSettled(call, time);
            JObject tech = Research(call.Player, id);
            if ((int?)tech["C"] != 1)
                throw new ServerError(ServerErrorCode.ERROR_TECH_NOT_READY);
            return tech;
        }

        private static JArray Researches(JObject player) { return Model.List(player, "O"); }

        private static JObject Research(JObject player, int id)
        {
            JObject tech = Researches(player).Cast<JObject>().FirstOrDefault(t => (int)t["A"] == id);
            if (tech == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no research " + id);
            return tech;
        }

        /// <summary>Building I: the troops in its queue.</summary>
        private static JArray Queue(JObject building) { return Model.List(building, "I"); }

        /// <summary>A unit's seconds in the building: the hospital's at the config's time ratio.</summary>
        private double UnitSeconds(JObject building, int type)
        {
            return TroopTable.FindCell(type, 0).Cost.Time * (Kind(building) == 17 ? ConfigTable.IslandTimeCostRatio : 1.0);
        }

        /// <summary>A troop's cost, for the hospital at the config's ratios.</summary>
        private ResourceCost Ratioed(ResourceCost cost, bool hospital)
        {
            return hospital ? cost.ApplyRatios(ConfigTable.IslandResourceCostRatio, ConfigTable.IslandTimeCostRatio) : cost;
        }

        private long SpeedSeconds(int item)
        {
            GameItem info = ItemTable.GetItem(item);
            ItemAttribute seconds = info == null ? null : info.GetAttribute(17);
            if (seconds == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN);
            return seconds.Amount;
        }

        /// <summary>Adds to the entry of the troop's type, or a new entry.</summary>
        private static void Add(JArray troops, int type, long amount)
        {
            JObject entry = troops.Cast<JObject>().FirstOrDefault(t => (int)t["A"] == type);
            if (entry == null)
                troops.Add(new JObject(new JProperty("A", type), new JProperty("B", amount)));
            else
                entry["B"] = (long)entry["B"] + amount;
        }

        /// <summary>Takes from the entry of the troop's type, never below none; an empty entry goes.</summary>
        private static void Remove(JArray troops, int type, long amount)
        {
            JObject entry = troops.Cast<JObject>().FirstOrDefault(t => (int)t["A"] == type);
            if (entry == null)
                return;
            entry["B"] = (long)entry["B"] - Math.Min((long)entry["B"], amount);
            if ((long)entry["B"] == 0)
                entry.Remove();
        }
    }
}

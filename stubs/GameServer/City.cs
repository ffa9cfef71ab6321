// Stand-in for the game server's city: the city sub-commands of request 100 (construct, upgrade,
// speed-ups, guild help, repair, demolish, harvest, loot, buying resources and constructions)
// change the stored city as the client changes its own copy, with the costs and times of the
// world's BuildingDatabase, so that a later start shows the same city. A timer that has run out is
// finished on the server's clock (each second and before each sub-command).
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
        private BuildingDatabase buildingTable;
        private ItemDatabase itemTable;
        private GameConfig configTable;

        private BuildingDatabase BuildingTable { get { return buildingTable ?? (buildingTable = World.Get<BuildingDatabase>(World.Config["H"])); } }
        private ItemDatabase ItemTable { get { return itemTable ?? (itemTable = World.Get<ItemDatabase>(World.Config["M"])); } }
        private GameConfig ConfigTable { get { return configTable ?? (configTable = World.Get<GameConfig>(World.Config["S"])); } }

        /// <summary>201: a new building of the kind, placed at X/Y, starts its first level.</summary>
        [Batch(201)]
        private object Construct(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            RecordRange record = BuildingTable.GetRecord(data.BuildingKind, 1);
            if (record == null)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_EXISTS);
            JObject building = new JObject(new JProperty("A", data.BuildingId), new JProperty("B", data.BuildingKind), new JProperty("C", -1), new JProperty("D", 0), new JProperty("E", data.X), new JProperty("F", data.Y));
            StartLevel(call.Player, city, building, record, time);
            city.Buildings().Add(building);
            return null;
        }

        /// <summary>205: a standing building starts its next level.</summary>
        [Batch(205)]
        private object Upgrade(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Find(city, data.BuildingId);
            if ((long)building["C"] == 0 || Level(building) >= BuildingTable.GetTier(Kind(building)))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_CANNOT_UPGRADE);
            StartLevel(call.Player, city, building, Next(building), time);
            return null;
        }

        /// <summary>215: the next level at once, for its gems; what resources the city has go too.</summary>
        [Batch(215)]
        private object BuyUpgrade(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Find(city, data.BuildingId);
            RecordRange next = Next(building);
            if ((long)building["C"] == 0 || Level(building) >= BuildingTable.GetTier(Kind(building)) || !MeetsRequirement(call.Player, next.Cost.RequiredKind, next.Cost.RequiredLevel))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_CANNOT_UPGRADE);
            long gems = (long)Math.Ceiling(Math.Max(0, GemCost(city, next.Cost)));
            Pay(call.Player, gems);
            TakeAvailable(city, next.Cost);
            Finish(building, 0, time);
            Settle(city, time);
            return null;
        }

        /// <summary>202: the running upgrade or repair ends now, for the gems its time left costs.</summary>
        [Batch(202)]
        private object SpeedUp(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Running(city, data.BuildingId, time);
            Pay(call.Player, ItemTable.GetSpeedUpGemCost((long)(Date(building["G"]) - time).TotalSeconds));
            Finish(building, (long)building["C"], time);
            Settle(city, time);
            return null;
        }

        /// <summary>216: a speed item (attribute 17: seconds) takes its time off the running timer.</summary>
        [Batch(216)]
        private object SpeedItem(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Running(city, data.BuildingId, time);
            long seconds = SpeedSeconds(data.ItemId);
            UseItem(call.Player, data.ItemId);
            building["G"] = Date(building["G"]).AddSeconds(-seconds);
            Settle(city, time);
            return null;
        }

        /// <summary>226: the guild is asked to help the upgrade; no more asking until it ends.</summary>
        [Batch(226)]
        private object AskGuildHelp(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Running(city, data.BuildingId, time);
            if (!((bool?)call.Player["AS"] ?? false) || ((long?)building["M"] ?? 0) > Level(building) || (long)building["C"] != 0)
                throw new ServerError(ServerErrorCode.ERROR_NO_PERMISSION);
            building["M"] = Level(building) + 1;
            return null;
        }

        /// <summary>222: a damaged building is repaired over time by a builder, for the repair's resources.</summary>
        [Batch(222)]
        private object Repair(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Damaged(city, data.BuildingId);
            ResourceCost cost = RepairCost(call.Player, building);
            if (Missing(city, cost))
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            if (!FreeBuilder(city))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
            Take(city, cost.Crystal, cost.Mithril, cost.Gold);
            building["C"] = 2;
            building["J"] = (long)Health(building);
            building["H"] = time;
            building["G"] = time.AddSeconds(cost.Time);
            return null;
        }

        /// <summary>223: the repair ends, at full health.</summary>
        [Batch(223)]
        private object EndRepair(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject building = Find(Settled(call, time), data.BuildingId);
            if ((long)building["C"] != 2)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            building["C"] = 1;
            building["L"] = Info(building).Stats.Health;
            return null;
        }

        /// <summary>224: a damaged building is repaired at once, for gems; what resources the city has go too.</summary>
        [Batch(224)]
        private object BuyRepair(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Damaged(city, data.BuildingId);
            ResourceCost cost = RepairCost(call.Player, building);
            Pay(call.Player, (long)Math.Ceiling(GemCost(city, cost)));
            TakeAvailable(city, cost);
            Finish(building, 2, time);
            Settle(city, time);
            return null;
        }

        /// <summary>225: every damaged defence is repaired at once, for the gems of the whole repair.</summary>
        [Batch(225)]
        private object BuyRepairAll(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            List<JObject> damaged = city.Buildings().Cast<JObject>().Where(b => (long)b["C"] == 1 && Info(b).IsDefense && Health(b) < Info(b).Stats.Health).ToList();
            ResourceCost total = new ResourceCost();
            foreach (JObject building in damaged)
            {
                ResourceCost cost = RepairCost(call.Player, building);
                total.Crystal += cost.Crystal;
                total.Mithril += cost.Mithril;
                total.Gold += cost.Gold;
                total.Time += cost.Time;
            }
            Pay(call.Player, (long)Math.Ceiling(GemCost(city, total)));
            TakeAvailable(city, total);
            foreach (JObject building in damaged)
                Finish(building, 2, time);
            Settle(city, time);
            return null;
        }

        /// <summary>206: a building is taken down, by a builder, over half the time its levels took to build.</summary>
        [Batch(206)]
        private object Demolish(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Removable(city, data.BuildingId);
            if (!FreeBuilder(city))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
            RecordRange info = Info(building);
            long seconds = info.Cost.Time;
            if (info.Kind != 3)
            {
                seconds = 0;
                for (long level = 1; level <= Level(building); level++)
                    seconds += BuildingTable.GetRecord(Kind(building), level).Cost.Time / 2;
            }
            building["C"] = 0;
            building["G"] = time.AddSeconds(seconds);
            building["O"] = ((int?)building["O"] ?? 0) | 1;
            return null;
        }

        /// <summary>230: a building is removed at once, for one of the item named.</summary>
        [Batch(230)]
        private object DemolishNow(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Removable(city, data.BuildingId);
            UseItem(call.Player, data.ItemId);
            building["O"] = ((int?)building["O"] ?? 0) | 1;
            Finish(building, 0, time);
            Settle(city, time);
            return null;
        }

        /// <summary>
        /// 207: the running construction stops, for the item 87 (or, where the player has none, its
        /// gem price): the building stands at its level, a new one goes.
        /// </summary>
        [Batch(207)]
        private object BuyConstruction(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Find(city, data.BuildingId);
            if ((long)building["C"] != 0)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            if (Count(Model.List(call.Player, "P"), 87) > 0)
                UseItem(call.Player, 87);
            else
                Pay(call.Player, ItemTable.ejw(87).Price);
            building["C"] = 1;
            building["O"] = ((int?)building["O"] ?? 0) & -2;
            building["M"] = Level(building);
            if (Level(building) == 0)
                building.Remove();
            return null;
        }

        /// <summary>203: what a resource building made since its last harvest goes to storage, as far as it has room.</summary>
        [Batch(203)]
        private object Harvest(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject building = Find(city, data.BuildingId);
            RecordRange info = Info(building);
            int store = Kind(building) == 1 || Kind(building) == 58 ? 3 : Kind(building) == 2 || Kind(building) == 59 ? 4 : 18;
            float made = info.Category == 1 ? (float)Math.Min(info.Capacity, (time - Date(building["H"])).TotalSeconds * info.Amount / 3600.0) : 0f;
            long amount = (long)made;
            long room = Room(city, store);
            if (room >= amount)
            {
                Store(city, store, Stored(city, store, null) + amount);
                building["H"] = time;
            }
            else if (room > 0)
            {
                building["H"] = Date(building["H"]).AddHours((double)room / info.Amount);
                Store(city, store, Stored(city, store, null) + room);
            }
            return null;
        }

        /// <summary>233: the loot waiting in the city hall moves into storage where there is room.</summary>
        [Batch(233)]
        private object CollectLoot(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            JObject loot = Hall(city) == null ? null : Hall(city)["K"] as JObject;
            if (loot != null)
            {
                foreach (int store in Stores)
                {
                    long waiting = (long?)loot[LootKey(store)] ?? 0;
                    if (waiting > 0 && Room(city, store) > 0)
                    {
                        loot[LootKey(store)] = 0;
                        Store(city, store, Stored(city, store, null) + waiting);
                    }
                }
            }
            return null;
        }

        /// <summary>219: resources for gems, priced on the config's restore curves.</summary>
        [Batch(219)]
        private object BuyResources(Call call, BatchCommandRequest data, DateTime time)
        {
            JObject city = Settled(call, time);
            ResourceLoot wanted = data.Resources ?? new ResourceLoot();
            GameConfig config = ConfigTable;
            Pay(call.Player, (long)Math.Ceiling(MathUtils.EvaluateCurve(config.CrystalRestoreCost, wanted.Crystal) + MathUtils.EvaluateCurve(config.MithrilRestoreCost, wanted.Mithril) + MathUtils.EvaluateCurve(config.GoldRestoreCost, wanted.Gold)));
            Take(city, -wanted.Crystal, -wanted.Mithril, -wanted.Gold);
            return null;
        }

        /// <summary>Each second: every city's timers that have run out are finished.</summary>
        [Tick]
        private void SettleCities(DateTime now)
        {
            bool changed = false;
            foreach (Account account in State.Accounts)
                if (account.Player != null && account.Player.City() != null)
                    changed |= Settle(account.Player.City(), now);
            if (changed)
                State.Save(StatePath);
        }

        /// <summary>
        /// A level starts (201, 205): its gems and resources are paid, its timer runs, a taking down
        /// under way is called off.
        /// </summary>
        private void StartLevel(JObject player, JObject city, JObject building, RecordRange record, DateTime time)
        {
            if (!MeetsRequirement(player, record.Cost.RequiredKind, record.Cost.RequiredLevel))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_DEPENDENCY_MISSING);
            if (Missing(city, record.Cost))
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_RESOURCE);
            if (!FreeBuilder(city))
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_QUEUE_FULL);
            Pay(player, record.Cost.Gem);
            Take(city, record.Cost.Crystal, record.Cost.Mithril, record.Cost.Gold);
            building["C"] = 0;
            building["G"] = time.AddSeconds(record.Cost.Time);
            building["O"] = ((int?)building["O"] ?? 0) & ~1;
            if (Level(building) == 0)
                building["H"] = time;
        }

        /// <summary>The sender's city with its timers finished up to the time.</summary>
        private JObject Settled(Call call, DateTime time)
        {
            JObject city = call.Player == null ? null : call.Player.City();
            if (city == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_ACCOUNT_NOT_EXISTS);
            Settle(city, time);
            return city;
        }

        /// <summary>
        /// Finishes what has run out: a level rises (the building at its new level's full health),
        /// a building being taken down goes, a repair ends at full health, no longer damaged.
        /// </summary>
        private bool Settle(JObject city, DateTime now)
        {
            bool changed = false;
            foreach (JObject building in city.Buildings().Cast<JObject>().ToList())
            {
                long state = (long?)building["C"] ?? 1;
                if ((state == 0 || state == 2) && Date(building["G"]) < now)
                {
                    changed = true;
                    building["C"] = 1;
                    if (state == 2)
                    {
                        building["L"] = Info(building).Stats.Health;
                        building["O"] = ((int?)building["O"] ?? 0) & ~2;
                    }
                    else if ((((int?)building["O"] ?? 0) & 1) != 0)
                        building.Remove();
                    else
                    {
                        building["D"] = Level(building) + 1;
                        building["L"] = Info(building).Stats.Health;
                    }
                }
            }
            return changed;
        }

        /// <summary>Sets a running timer (state 0 or 2) to have just run out.</summary>
        private static void Finish(JObject building, long state, DateTime time)
        {
            building["C"] = state;
            building["G"] = time.AddSeconds(-1);
        }

        private static JObject Find(JObject city, long id)
        {
            JObject building = city.Buildings().Cast<JObject>().FirstOrDefault(b => (long?)b["A"] == id);
            if (building == null)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_EXISTS);
            return building;
        }

        /// <summary>A building whose upgrade or repair timer still runs.</summary>
        private static JObject Running(JObject city, long id, DateTime time)
        {
            JObject building = Find(city, id);
            long state = (long)building["C"];
            if ((state != 0 && state != 2) || Date(building["G"]) <= time)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            return building;
        }

        /// <summary>A standing building below its full health.</summary>
        private JObject Damaged(JObject city, long id)
        {
            JObject building = Find(city, id);
            if ((long)building["C"] != 1 || Health(building) >= Info(building).Stats.Health)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_NOT_READY);
            return building;
        }

        /// <summary>A standing building other than the city hall (0), kinds 9 and 56.</summary>
        private static JObject Removable(JObject city, long id)
        {
            JObject building = Find(city, id);
            long kind = Kind(building);
            if ((long)building["C"] != 1 || kind == 0 || kind == 9 || kind == 56)
                throw new ServerError(ServerErrorCode.ERROR_BUILDING_CANNOT_DESTROY);
            return building;
        }

        private static long Kind(JObject building) { return (long)building["B"]; }
        private static long Level(JObject building) { return (long?)building["D"] ?? 0; }
        private static float Health(JObject building) { return (float?)building["L"] ?? 0f; }
        private RecordRange Info(JObject building) { return BuildingTable.GetRecord(Kind(building), Level(building)); }
        private RecordRange Next(JObject building) { return BuildingTable.GetRecord(Kind(building), Math.Min(Level(building) + 1, BuildingTable.GetTier(Kind(building)))); }
        private static JObject Hall(JObject city) { return city.Buildings().Cast<JObject>().LastOrDefault(b => Kind(b) == 0); }

        private static DateTime Date(JToken token)
        {
            DateTime date = token == null || token.Type == JTokenType.Null ? DateTime.MinValue : token.ToObject<DateTime>();
            return date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
        }

        /// <summary>The repair of the missing health: the level's cost in that share, bonus 29 off the resources.</summary>
        private ResourceCost RepairCost(JObject player, JObject building)
        {
            RecordRange info = Info(building);
            ResourceCost cost = ReferenceUtil.CloneIfCloneable<ResourceCost>(info.Cost);
            float missing = 1.0f - Health(building) / info.Stats.Health;
            float off = 1 - BonusCalculator.GetBonus(29, World.Get<long[][]>(player["Q"]));
            GameConfig config = ConfigTable;
            cost.Crystal = (long)Math.Ceiling(cost.Crystal * missing * config.RepairResourceRatio * off);
            cost.Mithril = (long)Math.Ceiling(cost.Mithril * missing * config.RepairResourceRatio * off);
            cost.Gold = (long)Math.Ceiling(cost.Gold * missing * config.RepairResourceRatio * off);
            cost.Time = (long)Math.Ceiling(cost.Time * missing * config.RepairTimeRatio);
            return cost;
        }

        /// <summary>Gems for the resources the city lacks and for the whole time.</summary>
        private double GemCost(JObject city, ResourceCost cost)
        {
            GameConfig config = ConfigTable;
            return Gems(config.CrystalRestoreCost, cost.Crystal - Stored(city, 3, null)) + Gems(config.MithrilRestoreCost, cost.Mithril - Stored(city, 4, null)) + Gems(config.GoldRestoreCost, cost.Gold - Stored(city, 18, null)) + ItemTable.GemsForTime(cost.Time);
        }

        private static double Gems(long[][] curve, long amount)
        {
            return amount <= 0 ? 0.0 : MathUtils.EvaluateCurve(curve, amount);
        }

        private static void Pay(JObject player, long gems)
        {
            long have = (long?)player["K"] ?? 0;
            if (have < gems)
                throw new ServerError(ServerErrorCode.ERROR_NOT_ENOUGH_GEM);
            player["K"] = have - gems;
        }

        /// <summary>Takes one of the item from the player's inventory (P: A type, B amount).</summary>
        private static void UseItem(JObject player, int type)
        {
            JObject stack = Model.List(player, "P").Cast<JObject>().FirstOrDefault(i => (int?)i["A"] == type);
            if (stack == null || (int)stack["B"] < 1)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no item " + type);
            AddItems(player, type, -1);
        }

        private static bool MeetsRequirement(JObject player, long kind, long level)
        {
            if (level <= 0)
                return true;
            if (kind == -1)
                return ((int?)player["F"] ?? 0) >= level;
            return player.City().Buildings().Any(b => Kind((JObject)b) == kind && Level((JObject)b) >= level);
        }

        /// <summary>A builder is free while fewer buildings work (state 0 or 2) than there are builders (kind 56; at least one).</summary>
        private static bool FreeBuilder(JObject city)
        {
            List<JObject> buildings = city.Buildings().Cast<JObject>().ToList();
            int busy = buildings.Count(b => (long)b["C"] == 0 || (long)b["C"] == 2);
            int builders = Math.Max(1, buildings.Count(b => Kind(b) == 56 && (long)b["C"] != -1));
            return busy < builders;
        }

        private bool Missing(JObject city, ResourceCost cost)
        {
            return Stored(city, 3, null) < cost.Crystal || Stored(city, 4, null) < cost.Mithril || Stored(city, 18, null) < cost.Gold;
        }

        private void Take(JObject city, long crystal, long mithril, long gold)
        {
            Store(city, 3, Stored(city, 3, null) - crystal);
            Store(city, 4, Stored(city, 4, null) - mithril);
            Store(city, 18, Stored(city, 18, null) - gold);
        }

        /// <summary>Takes the cost's resources as far as the city has them.</summary>
        private void TakeAvailable(JObject city, ResourceCost cost)
        {
            Take(city, Math.Min(cost.Crystal, Stored(city, 3, null)), Math.Min(cost.Mithril, Stored(city, 4, null)), Math.Min(cost.Gold, Stored(city, 18, null)));
        }

        /// <summary>The storage buildings' kinds: crystal, mithril, gold.</summary>
        private static readonly int[] Stores = { 3, 4, 18 };

        private static string LootKey(int store) { return store == 3 ? "A" : store == 4 ? "B" : "C"; }

        /// <summary>
        /// A resource's amount: what the built storage buildings of its kind (3 crystal, 4 mithril,
        /// 18 gold) hold, and the city hall's loot of it; those buildings are listed into the list.
        /// </summary>
        private static long Stored(JObject city, int store, List<JObject> into)
        {
            long amount = 0;
            foreach (JObject building in city.Buildings().Cast<JObject>().Where(b => Kind(b) == store && Level(b) > 0))
            {
                amount += (long?)building["J"] ?? 0;
                if (into != null)
                    into.Add(building);
            }
            JObject loot = Hall(city) == null ? null : Hall(city)["K"] as JObject;
            return amount + (loot == null ? 0 : (long?)loot[LootKey(store)] ?? 0);
        }

        /// <summary>The room left in the storage buildings of the kind.</summary>
        private long Room(JObject city, int store)
        {
            return city.Buildings().Cast<JObject>().Where(b => Kind(b) == store && Level(b) > 0).Sum(b => Math.Max(0, Info(b).Capacity - ((long?)b["J"] ?? 0)));
        }

        /// <summary>
        /// Sets a resource's amount as the client does: a fall is taken from the hall's loot first,
        /// then spread over the storage buildings in even steps, each kept within its storage; what
        /// they can't hold waits in the hall's loot.
        /// </summary>
        private void Store(JObject city, int store, long value)
        {
            List<JObject> buildings = new List<JObject>();
            long amount = Stored(city, store, buildings);
            JObject hall = Hall(city);
            JObject loot = null;
            if (hall != null)
            {
                loot = hall["K"] as JObject ?? (JObject)(hall["K"] = new JObject());
                long waiting = (long?)loot[LootKey(store)] ?? 0;
                if (value < amount && waiting > 0)
                {
                    long taken = Math.Min(waiting, amount - value);
                    loot[LootKey(store)] = waiting - taken;
                    amount -= taken;
                }
            }
            while (value != amount && buildings.Count > 0)
            {
                long step = (value - amount) / buildings.Count;
                if (step == 0)
                    step = value > amount ? 1 : -1;
                int i = 0;
                while (i < buildings.Count && value != amount)
                {
                    JObject building = buildings[i];
                    long held = (long?)building["J"] ?? 0, room = Info(building).Storage;
                    long now = step > 0 ? Math.Min(held + step, room) : Math.Max(held + step, 0);
                    building["J"] = now;
                    amount += now - held;
                    if (step > 0 ? now < room : now > 0)
                        i++;
                    else
                        buildings.RemoveAt(i);
                }
            }
            if (loot != null && value > amount)
                loot[LootKey(store)] = ((long?)loot[LootKey(store)] ?? 0) + value - amount;
        }
    }
}

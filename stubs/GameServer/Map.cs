// Stand-in for the game server's world map: the map's sectors (416) built from the state (every
// player's city, the world's other cells, the armies stationed on the map), the lord of a city
// (rq 426), a temple's garrison (412), a cell picked for a map item (ChannelRequest 424), and
// the 701 pushes: a continent's faction grid with the first sector a connection asks for, and a
// changed cell to the players on its continent. The world's other cells start from world.json
// "Cells" and live in the state; the faction of each section comes from world.json "Sections".
// Setting MINERIA_SERVER_MOVE ("<player id> <x>,<y>"): on the server's next tick that player
// moves its city there (another player's action), and the players on its continent hear of it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The map's cells besides the cities, by continent (MapCell, without ID).</summary>
        public JObject Cells;
        /// <summary>The faction holding each section, by continent: a row of digits for each section row ('.' none).</summary>
        public JObject Sections;
    }

    public sealed partial class State
    {
        /// <summary>The map's cells besides the cities, by continent, as they are now (MapCell).</summary>
        public JObject MapCells;
    }

    public sealed partial class Server
    {
        /// <summary>Cells of a sector side: the client fetches 32 by 32 cells at a time.</summary>
        private const int SectorSize = 32;

        /// <summary>The connections that have had a continent's faction grid, by continent.</summary>
        private readonly HashSet<Tuple<Connection, string>> gridSent = new HashSet<Tuple<Connection, string>>();

        /// <summary>
        /// MapSectorResponse: A the sector (A/B its place in sectors, C its cells, D its armies). A
        /// connection's first sector of a continent comes after the continent's faction grid.
        /// </summary>
        [Code(416)]
        private JObject Sector(Call call, ChannelRequestType request)
        {
            if (Registry().GetContinent(request.ContinentId) == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no continent " + request.ContinentId);
            if (gridSent.Add(Tuple.Create(call.Connection, request.ContinentId)))
                call.Push(701, new JObject(new JProperty("C", Grid(request.ContinentId, call.Time))));
            int x0 = request.X * SectorSize, y0 = request.Y * SectorSize;
            Func<JToken, bool> inside = c => x0 <= (int)c["B"] && (int)c["B"] < x0 + SectorSize && y0 <= (int)c["C"] && (int)c["C"] < y0 + SectorSize;
            JArray cells = new JArray(Cells(request.ContinentId, call.Time).Where(inside));
            JArray armies = new JArray(AllArmies()
                .Where(army => (int?)army["B"] == 0 && army["E"] is JObject && MapCellContinent((JObject)army["E"]) == request.ContinentId && inside(army["E"])));
            return new JObject(new JProperty("A", new JObject(new JProperty("A", request.X), new JProperty("B", request.Y), new JProperty("C", cells), new JProperty("D", armies))));
        }

        /// <summary>ChannelResponseType: A the city's cell (the lord's, asked with no cell), C its lord as a player's public profile.</summary>
        [Code(426)]
        private JObject Lord(Call call, ChannelRequestType request)
        {
            Account asked = request.gyj == null && request.gyn != null ? State.FindPlayer(request.gyn.UserID) : null;
            JObject cell = asked != null ? CityCell(asked.Player, call.Time) : CellAt(request.gyj, request.gyk, request.gyl, call.Time);
            Account owner = cell == null || cell["E"] == null ? null : State.FindPlayer((string)cell["E"]["B"]);
            if (owner == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_ACCOUNT_NOT_EXISTS);
            return new JObject(new JProperty("A", cell), new JProperty("C", Lord(owner.Player)));
        }

        /// <summary>ChannelResponseType: A the temple's cell, E the troops stationed there.</summary>
        [Code(412)]
        private JObject Temple(Call call, ChannelRequestType request)
        {
            JObject cell = CellAt(request.gyj, request.gyk, request.gyl, call.Time);
            if (cell == null || (int)cell["A"] != SH.Model.MapCell.MAP_CELL_TYPE_TEMPLE)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no temple there");
            long troops = StationedOn((string)cell["ID"]).SelectMany(army => Model.List(army, "C")).Sum(troop => (long?)troop["B"] ?? 0);
            return new JObject(new JProperty("A", cell), new JProperty("E", troops));
        }

        /// <summary>ChannelResponseType: A the cell at X, Y of the continent of index J, C the sender (its items).</summary>
        [Code(424)]
        private JObject Choose(Call call, ChannelRequestType request)
        {
            Continent continent = Registry().iga.FirstOrDefault(c => c.Index == request.ContinentIndex);
            JObject cell = continent == null ? null : CellAt(continent.ffu, request.X, request.Y, call.Time);
            if (cell == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no cell there");
            return new JObject(new JProperty("A", cell), new JProperty("C", call.Player));
        }

        /// <summary>Another player's move (setting MINERIA_SERVER_MOVE), once its city is not yet there.</summary>
        [Tick]
        private void WorldMove(DateTime now)
        {
            string[] move = Setting("MINERIA_SERVER_MOVE", "").Split(' ', ',');
            int x, y;
            Account account = move.Length == 3 ? State.FindPlayer(move[0]) : null;
            if (account == null || !int.TryParse(move[1], out x) || !int.TryParse(move[2], out y))
                return;
            JObject city = account.Player.City();
            string continent = account.Player.Continent();
            if ((int)city["B"] == x && (int)city["C"] == y || CellAt(continent, x, y, now) != null)
                return;
            Relocate(account.Player, continent, x, y, now);
            State.Save(StatePath);
        }

        /// <summary>The player's city moves to x, y of the continent, and the players hear of it (701); its new cell.</summary>
        private JObject Relocate(JObject player, string continent, int x, int y, DateTime now)
        {
            JObject city = player.City();
            JObject gone = CityCell(player, now);
            city["B"] = x;
            city["C"] = y;
            city["D"] = SH.Model.MapCell.CreateMapCellID(continent, x, y);
            PushCell(MapCellContinent(gone), gone, SH.Model.MapCell.MAP_CELL_CHANGE_REMOVE);
            JObject cell = CityCell(player, now);
            PushCell(continent, cell, SH.Model.MapCell.MAP_CELL_CHANGE_NEW);
            return cell;
        }

        /// <summary>
        /// Tells every signed-in player on the continent of a changed cell (MapCellResponse: A the
        /// cell, B the change: MapCell.MAP_CELL_CHANGE_NEW, _UPDATE or _REMOVE).
        /// </summary>
        public void PushCell(string continent, JObject cell, int change)
        {
            foreach (Account account in State.Accounts.Where(a => a.DeviceKey != null && a.Player != null && a.Player.Continent() == continent))
                PushTo(account, 701, new JObject(new JProperty("A", cell), new JProperty("B", change)));
        }

        /// <summary>Every cell of the continent: the cities of its players, then its other cells.</summary>
        public IEnumerable<JObject> Cells(string continent, DateTime now)
        {
            foreach (Account account in State.Accounts)
                if (account.Player != null && account.Player.Continent() == continent && account.Player.City() != null)
                    yield return CityCell(account.Player, now);
            if (State.MapCells == null)
                State.MapCells = (JObject)(World.Cells ?? new JObject()).DeepClone();
            foreach (JObject cell in Model.List(State.MapCells, continent))
            {
                cell["ID"] = SH.Model.MapCell.CreateMapCellID(continent, (int)cell["B"], (int)cell["C"]);
                cell["G"] = cell["G"] ?? now;
                yield return cell;
            }
        }

        /// <summary>The cell whose corner is at x, y of the continent, or null.</summary>
        public JObject CellAt(string continent, int x, int y, DateTime now)
        {
            return Cells(continent, now).FirstOrDefault(c => (int)c["B"] == x && (int)c["C"] == y);
        }

        /// <summary>
        /// A player's city as a map cell: the city's place and id, the city hall's level (kind 0),
        /// the lord (LordInfo: A name, B id, F faction; its profile comes with request 426), and the
        /// times of its last attack (I) and look (J), which the city keeps (Fight).
        /// </summary>
        private static JObject CityCell(JObject player, DateTime now)
        {
            JObject city = player.City();
            JToken hall = city.Buildings().FirstOrDefault(b => (int?)b["B"] == 0);
            JObject lord = new JObject(new JProperty("A", player["B"]), new JProperty("B", player.Id()), new JProperty("D", player["J"]), new JProperty("F", player["D"] ?? 0));
            return new JObject(new JProperty("ID", city["D"]), new JProperty("A", SH.Model.MapCell.MAP_CELL_TYPE_CITY), new JProperty("B", city["B"]), new JProperty("C", city["C"]),
                new JProperty("D", hall == null ? 1 : (int)hall["D"]), new JProperty("E", lord), new JProperty("F", city["ID"]), new JProperty("G", now),
                new JProperty("I", city["LastAttack"] ?? DateTime.MinValue), new JProperty("J", city["LastSpy"] ?? DateTime.MinValue));
        }

        /// <summary>The continent a cell id starts with (the registry's longest id that prefixes it).</summary>
        private string MapCellContinent(JObject cell)
        {
            string id = (string)cell["ID"] ?? "";
            return Registry().iga.Select(c => c.ffu).Where(c => id.StartsWith(c, StringComparison.Ordinal)).OrderBy(c => c.Length).LastOrDefault();
        }

        /// <summary>
        /// ContinentGrid: A the continent, B the temple slot of each section [x][y] (TempleSlot: ID
        /// the continent, A/B the section, C the faction holding it and D the one that took it, -1
        /// for none; E when it changed).
        /// </summary>
        private JObject Grid(string continent, DateTime now)
        {
            ContinentRegistry registry = Registry();
            JArray rows = World.Sections == null ? null : World.Sections[continent] as JArray;
            JArray columns = new JArray();
            for (int x = 0; x < registry.ContinentSectionWidth; x++)
            {
                JArray column = new JArray();
                for (int y = 0; y < registry.ContinentSectionHeight; y++)
                {
                    string row = rows != null && y < rows.Count ? (string)rows[y] : "";
                    int faction = x < row.Length && char.IsDigit(row[x]) ? row[x] - '0' : -1;
                    column.Add(new JObject(new JProperty("ID", continent), new JProperty("A", x), new JProperty("B", y), new JProperty("C", faction), new JProperty("D", faction), new JProperty("E", now)));
                }
                columns.Add(column);
            }
            return new JObject(new JProperty("A", continent), new JProperty("B", columns));
        }
    }
}

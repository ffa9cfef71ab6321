// Stand-in for the game server's storage: what the requests have made (accounts by device, each
// player with their city), kept in one JSON file (setting MINERIA_SERVER_STATE) so that a later
// start finds the same players. A player is kept as the game's JSON of it (Player, with the
// game's short keys), not as the game's class: reading that class runs the client's own logic.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class State
    {
        public List<Account> Accounts = new List<Account>();
        public long NextId = 1;

        /// <summary>A new id, unique in this state: the prefix and a running number.</summary>
        public string NewId(string prefix)
        {
            return prefix + (NextId++);
        }

        public Account FindPlayer(string playerId)
        {
            return Accounts.Find(a => a.Player != null && a.Player.Id() == playerId);
        }

        public static State Load(string path)
        {
            State state = File.Exists(path) ? fastJSON.JSON.FromJson<State>(File.ReadAllText(path)) : null;
            return state ?? new State();
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string temp = path + ".tmp";
            File.WriteAllText(temp, fastJSON.JSON.ToJson(this));
            File.Move(temp, path, true);
        }
    }

    /// <summary>
    /// One account: the device that made it, the key its requests carry, the e-mail bound to it,
    /// and its player.
    /// </summary>
    public sealed partial class Account
    {
        public string DeviceId;
        public string DeviceKey;
        public string Email;
        public string Password;
        /// <summary>The player as the game's JSON (Player: ID/A id, B name, M continent, N city, ...).</summary>
        public JObject Player;
    }
}

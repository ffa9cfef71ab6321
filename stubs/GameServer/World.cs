// Stand-in for the game server's world: continent K1 (and the tutorial continent new players start
// on), the config tables that reply 8 sends, the city a new player gets, and the other players.
// All of it comes from one plain data file, world.json (setting MINERIA_SERVER_WORLD), written
// as the game reads it: the keys are the game's short JSON names.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The version of the world data: every table the client caches carries it.</summary>
        public string Version;
        /// <summary>Where a client whose version is turned away gets the current one (ju.cnn), on this server's host.</summary>
        public string UpdateUrl;
        /// <summary>The continent a new device starts on, and the one its player moves to after it.</summary>
        public string TutorialContinent;
        public string HomeContinent;
        public int DefaultFaction;
        /// <summary>The continents (ContinentRegistry, key F of reply 7); addresses are filled in.</summary>
        public JObject Continents;
        /// <summary>The config tables of reply 8 (kg keys G..V).</summary>
        public JObject Config;
        /// <summary>A new player (Player): the city, resources and troops every account starts with.</summary>
        public JObject NewPlayer;
        /// <summary>The other players of the world (Player), each with a city on HomeContinent.</summary>
        public JArray Players;

        public static World Load(string path)
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(path)))
            {
                JObject data = JObject.Load(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
                return data.ToObject<World>();
            }
        }

        /// <summary>A fresh typed copy of a part of the data.</summary>
        public static T Get<T>(JToken token)
        {
            return token == null ? default(T) : (T)Server.FromToken(token, typeof(T));
        }
    }
}

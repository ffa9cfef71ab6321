// Stand-in for the game server's model: the game's JSON of a player and its city, read and
// written by the game's short keys ([SerializedName] of Player, PlayerCity, Building, ...).
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Model
    {
        /// <summary>Player A: its id (also under ID, the sign-in id).</summary>
        public static string Id(this JObject player) { return (string)player["A"]; }
        /// <summary>Player M: the continent id.</summary>
        public static string Continent(this JObject player) { return (string)player["M"]; }
        /// <summary>Player N: the main city (PlayerCity).</summary>
        public static JObject City(this JObject player) { return (JObject)player["N"]; }
        /// <summary>PlayerCity G: the buildings (Building: A id, B kind, C state, D level, E/F place, J stored).</summary>
        public static JArray Buildings(this JObject city) { return List(city, "G"); }
        /// <summary>PlayerCity H: the troops at home (Troop).</summary>
        public static JArray Troops(this JObject city) { return List(city, "H"); }

        /// <summary>The array under the key, made empty when missing.</summary>
        public static JArray List(JObject o, string key)
        {
            if (!(o[key] is JArray))
                o[key] = new JArray();
            return (JArray)o[key];
        }
    }
}

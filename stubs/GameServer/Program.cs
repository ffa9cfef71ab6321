// Stand-in for the game's server, run on its own: listens on MINERIA_SERVER's address until its
// standard input closes.
using System;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (Server server = new Server(Server.DefaultUrl))
            {
                Console.WriteLine("game server stand-in on " + server.Url + ", state in " + server.StatePath);
                while (Console.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}

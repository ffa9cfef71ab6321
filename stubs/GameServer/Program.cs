// Stand-in for the game's server, run on its own: listens on MINERIA_SERVER's address until
// standard input closes or a line is typed.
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
                Console.ReadLine();
            }
            return 0;
        }
    }
}

using System;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The start: plays the Unity player's part for the game. It starts the game-server stand-in
    /// in this process (unless MINERIA_SERVER names one elsewhere), registers the game's scenes,
    /// loads the first one (the splash) and then reads commands from standard input, one a line,
    /// printing the screen after each.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameServer.Server server = Environment.GetEnvironmentVariable("MINERIA_SERVER") == null ? new GameServer.Server(GameServer.Server.DefaultUrl) : null;
            try
            {
                Start();
                Commands commands = new Commands();
                Console.WriteLine(commands.Screen());
                string line;
                while (!commands.Quit && !UnityHost.QuitRequested && (line = Console.ReadLine()) != null)
                {
                    Console.WriteLine("> " + line);
                    Console.WriteLine(commands.Run(line));
                }
            }
            finally
            {
                if (server != null)
                    server.Dispose();
            }
            return 0;
        }

        /// <summary>Registers the scenes and loads the first, as the player does on launch.</summary>
        public static void Start()
        {
            Scenes.Register();
            Application.LoadLevel(Scenes.Splash);
            UnityHost.Frame();
        }
    }
}

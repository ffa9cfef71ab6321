using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The start as a test runs it: the game-server stand-in in this process on a free port with
    /// its own state file, and the player (examples/UnityPlayer) as its own process with its own
    /// data folder, fed typed commands. Each Play is one run of the player, from the splash.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public readonly Server Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mineria-" + Guid.NewGuid().ToString("N"));

        public Game()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("MINERIA_SERVER_STATE", Path.Combine(Folder, "server.json"));
            Server = new Server("ws://127.0.0.1:" + port + "/");
        }

        /// <summary>Starts the player, types the commands and quit, and returns what it printed.</summary>
        public string Play(params string[] commands)
        {
            Session player = Start();
            foreach (string command in commands)
                player.Run(command);
            player.Dispose();
            return player.Output;
        }

        /// <summary>A game whose device has a player on K1 (the city path): two starts made it.</summary>
        public static Game Primed()
        {
            Game game = new Game();
            game.Play("wait 4");
            game.Play("wait 4");
            game.Server.Answered.Clear();
            return game;
        }

        /// <summary>Primes a new device (its first start, on the tutorial continent), then plays the city.</summary>
        public string PlayCity(params string[] commands)
        {
            Play("wait 4");
            string screen = Play(new[] { "wait 4" }.Concat(commands).ToArray());
            Assert.DoesNotContain("Exception", screen);
            return screen;
        }

        /// <summary>What the player printed after each of the commands, in order.</summary>
        public static string[] Screens(string output)
        {
            return output.Split(new[] { "\n> " }, StringSplitOptions.None).Skip(1).ToArray();
        }

        /// <summary>The device's player as the server keeps it, or the world's player of that id.</summary>
        public JObject Player(string id = null)
        {
            return Server.State.Accounts.Single(a => id == null ? a.DeviceId != null : a.Player.Id() == id).Player;
        }

        /// <summary>How many troops of the type the list holds.</summary>
        public static long Amount(JArray troops, int type)
        {
            return troops.Cast<JObject>().Where(t => (int)t["A"] == type).Sum(t => (long)t["B"]);
        }

        /// <summary>Runs the body with a server setting, and clears it after.</summary>
        public static void With(string setting, string value, Action body)
        {
            Environment.SetEnvironmentVariable(setting, value);
            try
            {
                body();
            }
            finally
            {
                Environment.SetEnvironmentVariable(setting, null);
            }
        }

        /// <summary>Starts the player, to be given commands one at a time.</summary>
        public Session Start()
        {
            return new Session(this);
        }

        /// <summary>One run of the player: each command waits for the screen it prints.</summary>
        public sealed class Session : IDisposable
        {
            private readonly Process player;
            private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();
            private readonly System.Threading.Tasks.Task<string> errors;
            private int sent;

            internal Session(Game game)
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(UnityPlayer.Program).Assembly.Location + "\"");
                start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
                start.Environment["MINERIA_SERVER"] = game.Server.Url;
                start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(game.Folder, "player");
                player = Process.Start(start);
                errors = player.StandardError.ReadToEndAsync();
            }

            /// <summary>All that the player printed so far.</summary>
            public string Output { get { return output.ToString(); } }

            /// <summary>Types the command and returns what the player printed after it.</summary>
            public string Run(string command)
            {
                // A comment line is echoed and does nothing: its echo marks the end of the screen.
                string mark = "# end " + (++sent);
                player.StandardInput.WriteLine(command);
                player.StandardInput.WriteLine(mark);
                System.Text.StringBuilder screen = new System.Text.StringBuilder();
                string line;
                while ((line = player.StandardOutput.ReadLine()) != null && line != "> " + mark)
                    screen.AppendLine(line);
                output.Append(screen);
                return screen.ToString();
            }

            public void Dispose()
            {
                player.StandardInput.WriteLine("quit");
                output.Append(player.StandardOutput.ReadToEnd());
                player.WaitForExit();
                output.Append(errors.Result);
                player.Dispose();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

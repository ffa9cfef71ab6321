using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;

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
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(UnityPlayer.Program).Assembly.Location + "\"");
            start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
            start.Environment["MINERIA_SERVER"] = Server.Url;
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Folder, "player");
            using (Process player = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> errors = player.StandardError.ReadToEndAsync();
                foreach (string command in commands)
                    player.StandardInput.WriteLine(command);
                player.StandardInput.WriteLine("quit");
                string output = player.StandardOutput.ReadToEnd();
                player.WaitForExit();
                return output + errors.Result;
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

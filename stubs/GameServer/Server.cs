// Stand-in for the game's server, which is not part of this repository: a WebSocket server on
// MINERIA_SERVER's address that speaks the game's frame format (README, "Network"). Each request
// code is answered by a method marked [Code(n)] (a city batch sub-command of request 100 by one
// marked [Batch(n)]), from the state that the requests have made (State) and the world data file
// (World). A code that no method takes gets an error reply naming it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mineria.Network;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>Marks the method that answers a request code.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CodeAttribute : Attribute
    {
        public readonly int Code;
        public CodeAttribute(int code) { Code = code; }
    }

    /// <summary>Marks the method that carries out a city batch sub-command (request 100).</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class BatchAttribute : Attribute
    {
        public readonly int Code;
        public BatchAttribute(int code) { Code = code; }
    }

    /// <summary>
    /// One request as a handler sees it: who sent it, on which connection, and a way to push to
    /// them. Account is the signed-in account of the frame's device key, or null.
    /// </summary>
    public sealed class Call
    {
        public int Code;
        /// <summary>The device key the frame carries (null before sign-in).</summary>
        public string Key;
        public Account Account;
        public Connection Connection;
        public DateTime Time;

        public JObject Player { get { return Account == null ? null : Account.Player; } }

        public void Push(int code, object body)
        {
            Connection.Push(code, body);
        }
    }

    /// <summary>The server end of one WebSocket connection.</summary>
    public sealed class Connection
    {
        private readonly WebSocket socket;
        public Account Account;

        internal Connection(WebSocket socket)
        {
            this.socket = socket;
        }

        public bool IsOpen { get { return socket.State == WebSocketState.Open; } }

        public void Push(int code, object body)
        {
            Send(new JObject(new JProperty("code", code), new JProperty("body", Server.ToToken(body))));
        }

        internal void Send(JObject frame)
        {
            byte[] data = Encoding.UTF8.GetBytes(frame.ToString(Newtonsoft.Json.Formatting.None));
            lock (this)
            {
                try
                {
                    socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Drop()
        {
            try
            {
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(1000);
                socket.Abort();
            }
            catch (Exception)
            {
            }
        }
    }

    public sealed partial class Server : IDisposable
    {
        // The .NET WebSocket listener is used rather than WebSocketSharp.Server: that one loses a
        // first frame sent right after the handshake (about one connection in twenty here).
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<int, MethodInfo> handlers = new Dictionary<int, MethodInfo>();
        private readonly Dictionary<int, MethodInfo> batches = new Dictionary<int, MethodInfo>();
        private readonly List<Connection> connections = new List<Connection>();
        /// <summary>The request codes answered, in order (what MINERIA_SERVER_LOG prints).</summary>
        public readonly List<int> Answered = new List<int>();

        /// <summary>The address the game reaches this server at, as in MINERIA_SERVER.</summary>
        public readonly string Url;
        public readonly World World;
        public readonly State State;
        public readonly string StatePath;

        /// <summary>
        /// Starts a server on the address (ws://host:port/), with the world data file and the
        /// state file named by the settings.
        /// </summary>
        public Server(string url)
        {
            Url = url;
            World = World.Load(Setting("MINERIA_SERVER_WORLD", System.IO.Path.Combine(AppContext.BaseDirectory, "world.json")));
            StatePath = Setting("MINERIA_SERVER_STATE", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MineriaServer", "state.json"));
            State = State.Load(StatePath);
            // The world's other players live in the state beside the accounts the requests make.
            foreach (JToken p in World.Players ?? new JArray())
                if (State.FindPlayer((string)p["A"]) == null)
                    State.Accounts.Add(new Account { Player = (JObject)p.DeepClone() });
            foreach (MethodInfo m in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (CodeAttribute a in m.GetCustomAttributes<CodeAttribute>())
                    handlers[a.Code] = m;
                foreach (BatchAttribute a in m.GetCustomAttributes<BatchAttribute>())
                    batches[a.Code] = m;
            }
            Uri uri = new Uri(url);
            listener.Prefixes.Add("http://" + uri.Host + ":" + uri.Port + "/");
            listener.Start();
            Task.Run(Accept);
            Ticker = new Timer(delegate { lock (State) Tick(DateTime.Now); }, null, 1000, 1000);
        }

        private readonly Timer Ticker;

        /// <summary>A setting: the environment variable, else the fallback. Read on each use.</summary>
        public static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static string DefaultUrl
        {
            get { return Setting("MINERIA_SERVER", "ws://127.0.0.1:7700/"); }
        }

        public void Dispose()
        {
            Ticker.Dispose();
            try
            {
                listener.Stop();
            }
            catch (Exception)
            {
            }
            lock (connections)
                foreach (Connection c in connections)
                    c.Drop();
        }

        private async Task Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                WebSocketContext ws = await context.AcceptWebSocketAsync(null);
                Connection connection = new Connection(ws.WebSocket);
                lock (connections)
                    connections.Add(connection);
                _ = Task.Run(() => Receive(ws.WebSocket, connection));
            }
        }

        private async Task Receive(WebSocket socket, Connection connection)
        {
            byte[] buffer = new byte[1 << 16];
            StringBuilder text = new StringBuilder();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                        continue;
                    string frame = text.ToString();
                    text.Clear();
                    Handle(connection, JObject.Parse(frame));
                }
            }
            catch (Exception)
            {
            }
            lock (connections)
                connections.Remove(connection);
        }

        /// <summary>
        /// Answers one request frame. MINERIA_SERVER_DELAY holds each reply that many seconds;
        /// MINERIA_SERVER_DROP names a request code whose arrival drops the connection instead;
        /// MINERIA_SERVER_LOG, when set, writes each request and reply to standard error.
        /// </summary>
        private void Handle(Connection connection, JObject frame)
        {
            int code = (int)frame["code"];
            if (Setting("MINERIA_SERVER_DROP", "") == code.ToString())
            {
                connection.Drop();
                return;
            }
            double delay;
            if (double.TryParse(Setting("MINERIA_SERVER_DELAY", "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out delay) && delay > 0)
                Thread.Sleep(TimeSpan.FromSeconds(delay));
            JToken body;
            lock (State)
            {
                Answered.Add(code);
                Call call = new Call { Code = code, Connection = connection, Time = DateTime.Now };
                call.Key = (string)frame["key"];
                call.Account = call.Key == null ? null : State.Accounts.Find(a => a.DeviceKey == call.Key);
                if (call.Account != null)
                    connection.Account = call.Account;
                body = Answer(call, frame["body"] as JObject ?? new JObject());
                State.Save(StatePath);
            }
            if (Setting("MINERIA_SERVER_LOG", "") != "")
                Console.Error.WriteLine("server: " + code + " " + frame["body"].ToString(Newtonsoft.Json.Formatting.None) + " -> " + body.ToString(Newtonsoft.Json.Formatting.None));
            connection.Send(new JObject(new JProperty("code", code), new JProperty("id", frame["id"]), new JProperty("body", body)));
        }

        private JToken Answer(Call call, JObject body)
        {
            MethodInfo method;
            object[] args;
            if (call.Code == 100)
            {
                int sub = (int?)body["Command"] ?? 0;
                if (!batches.TryGetValue(sub, out method))
                    return Error(ServerErrorCode.ERROR_UNKNOWN, "no handler for batch command " + sub);
                DateTime time = body["Time"] == null ? call.Time : body["Time"].ToObject<DateTime>();
                args = Arguments(method, call, body["Data"] as JObject ?? new JObject(), time);
            }
            else
            {
                if (!handlers.TryGetValue(call.Code, out method))
                    return Error(ServerErrorCode.ERROR_UNKNOWN, "no handler for request code " + call.Code);
                args = Arguments(method, call, body, call.Time);
            }
            try
            {
                object reply = method.Invoke(this, args);
                return reply == null ? new JObject() : ToToken(reply);
            }
            catch (TargetInvocationException e)
            {
                ServerError refused = e.InnerException as ServerError;
                if (refused != null)
                    return Error(refused.Code, refused.Message);
                Console.Error.WriteLine("server: request " + call.Code + ": " + e.InnerException);
                return Error(ServerErrorCode.ERROR_UNKNOWN, e.InnerException.Message);
            }
        }

        // A handler takes the Call, the request body as the DTO type it names, and, for a batch
        // sub-command, the time it was made at.
        private static object[] Arguments(MethodInfo method, Call call, JObject data, DateTime time)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type t = ps[i].ParameterType;
                if (t == typeof(Call)) args[i] = call;
                else if (t == typeof(DateTime)) args[i] = time;
                else if (t == typeof(JObject)) args[i] = data;
                else args[i] = FromToken(data, t);
            }
            return args;
        }

        public static JToken Error(ServerErrorCode code, string text)
        {
            return new JObject(new JProperty("ERR", new JObject(new JProperty("A", (int)code), new JProperty("B", text), new JProperty("C", ""))));
        }

        /// <summary>The game's DTOs are written as the game's JSON writer writes them.</summary>
        public static JToken ToToken(object value)
        {
            return value is JToken ? (JToken)value : JToken.Parse(fastJSON.JSON.ToJson(value));
        }

        public static object FromToken(JToken token, Type type)
        {
            MethodInfo read = typeof(fastJSON.JSON).GetMethod("FromJson").MakeGenericMethod(type);
            return read.Invoke(null, new object[] { token.ToString(Newtonsoft.Json.Formatting.None) });
        }

        /// <summary>Pushes to the connection that the account last used.</summary>
        public void PushTo(Account account, int code, object body)
        {
            Connection target = ConnectionOf(account);
            if (target != null)
                target.Push(code, body);
        }

        /// <summary>The player's connection, its last open one, or null.</summary>
        private Connection ConnectionOf(Account account)
        {
            lock (connections)
                return connections.LastOrDefault(c => c.Account == account && c.IsOpen);
        }

        /// <summary>Runs each second: the work the server does on its own clock.</summary>
        private void Tick(DateTime now)
        {
            foreach (MethodInfo m in tickers)
                m.Invoke(this, new object[] { now });
        }

        private static readonly MethodInfo[] tickers = typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.IsDefined(typeof(TickAttribute))).ToArray();
    }

    /// <summary>Marks a method that runs each second with the time: the server's own clock.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TickAttribute : Attribute
    {
    }

    /// <summary>A refusal: the reply carries the error instead of a body.</summary>
    public sealed class ServerError : Exception
    {
        public readonly ServerErrorCode Code;

        public ServerError(ServerErrorCode code, string text = null) : base(text ?? code.ToString())
        {
            Code = code;
        }
    }
}

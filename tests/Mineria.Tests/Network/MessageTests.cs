/*
 * Runs Message end to end against a loopback WebSocket server. Each test calls Serve with a
 * per-frame handler; Serve starts an HttpListener on a free port, points Message at it and returns
 * its URL. Frames are JSON objects: Reply copies the request's code and id, while Push sends only
 * a code. Frame handlers run on server tasks and success handlers run off the test thread, so each
 * test blocks on an event bounded by Wait. Dispose suspends Message and closes the listener, and
 * the next Serve starts again on a new port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mineria.Network;
using Newtonsoft.Json.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Mineria.Tests.Network
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other collection, on
    /// top of running its own tests one at a time.
    /// </summary>
    [CollectionDefinition("Network", DisableParallelization = true)]
    public class NetworkCollection
    {
    }

    /// <summary>
    /// A loopback WebSocket server that answers each request frame as the test says. Message's
    /// channels are global, so its tests run apart from other tests.
    /// </summary>
    public abstract class Loopback : IDisposable
    {
        /// <summary>
        /// The server end of one connection. WebSocketSharp.Server is not used: on .NET it can fail a
        /// session whose first frame arrives while it is still opening it.
        /// </summary>
        protected sealed class StandIn
        {
            private readonly System.Net.WebSockets.WebSocket socket;

            public StandIn(System.Net.WebSockets.WebSocket socket)
            {
                this.socket = socket;
            }

            /// <summary>
            /// The answer carries the same code and id as the request frame, with body serialised
            /// from any object: new { A = new[] { new[] { 4L, 2L } } } becomes a body whose A is
            /// [[4, 2]].
            /// </summary>
            public void Reply(JObject frame, object body)
            {
                Send(new JObject(new JProperty("code", frame["code"]), new JProperty("id", frame["id"]), new JProperty("body", JToken.FromObject(body))));
            }

            /// <summary>
            /// Has no id, so it answers no request; tests register a handler for its code through
            /// Message.jwd().cvv.
            /// </summary>
            public void Push(int code, object body)
            {
                Send(new JObject(new JProperty("code", code), new JProperty("body", JToken.FromObject(body))));
            }

            public void Drop()
            {
                // Closes the server's sending side with NormalClosure; the receive loop ends when
                // a close frame is received.
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
            }

            private void Send(JObject frame)
            {
                // A WebSocket takes one send at a time, and Reply can run on thread-pool items
                // while Push runs on the receive task, so sends on one connection are serialised
                // here.
                lock (this)
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(frame.ToString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
            }
        }

        /// <summary>
        /// Upper bound for every wait in these tests; a handler that never fires fails the test
        /// after five seconds instead of hanging it.
        /// </summary>
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private HttpListener server;
        /// <summary>
        /// New per instance, and xUnit makes a new instance for each test, so each test hands
        /// Message a key no earlier test used.
        /// </summary>
        protected string key = Guid.NewGuid().ToString();

        protected string Serve(Action<StandIn, JObject> onFrame)
        {
            // Port 0 makes the OS pick a free port; it is read and released at once so
            // HttpListener can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Accepts connections in the background; each one gets its own receive task, so later
            // connections are served while earlier ones are still open.
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    System.Net.WebSockets.WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                    StandIn peer = new StandIn(socket);
                    _ = Task.Run(async () =>
                    {
                        // Each receive is parsed as one whole JSON frame, so a request is expected
                        // to arrive in a single piece of at most 65536 bytes.
                        byte[] buffer = new byte[65536];
                        while (socket.State == WebSocketState.Open)
                        {
                            WebSocketReceiveResult got = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            if (got.MessageType == WebSocketMessageType.Close)
                                break;
                            onFrame(peer, JObject.Parse(Encoding.UTF8.GetString(buffer, 0, got.Count)));
                        }
                    });
                }
            });
            // Message is then pointed at the server: cvv gets the key and a one-element URL list,
            // jwk gets the key, and cvw(true) comes last.
            Message.cvv(key, new[] { "ws://127.0.0.1:" + port + "/" });
            Message.jwk(key);
            Message.cvw(true);
            return "ws://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            // Suspends before the listener closes; the next test's Serve ends with cvw(true), the
            // same pair of steps AfterSuspendTheNextSessionIsAnswered uses within one test.
            Message.SetSuspended(true);
            if (server != null)
                server.Close();
        }
    }

    /// <summary>
    /// Message against the loopback server.
    /// </summary>
    [Collection("Network")]
    public class MessageTests : Loopback
    {
        [Fact]
        public void RequestComesBackAsItsTypedResponse()
        {
            JObject seen = null;
            // The handler keeps the request frame for the asserts and answers with A = [[4, 2]],
            // which arrives as Bonus on the typed response.
            Serve((s, f) => { seen = f; s.Reply(f, new { A = new[] { new[] { 4L, 2L } } }); });
            BonusResponse got = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            new UserInfoRequest().Send(new BonusQuery()).SetSuccessHandler((r, m) => { got = r; done.Set(); });

            Assert.True(done.Wait(Wait));
            Assert.Equal(6, (int)seen["code"]);
            Assert.Equal(StringTable.Get2(1990683604), (string)seen["endpoint"]);
            Assert.Null(got.Error);
            Assert.Equal(new[] { 4L, 2L }, got.Bonus[0]);
            Assert.Equal(key, Message.jwi(null).cvy());
        }

        [Fact]
        public void QueuedRequestsKeepTheirOrder()
        {
            // The first reply is the slowest; a queued request goes out only after the one before it.
            List<string> received = new List<string>();
            List<string> answered = new List<string>();
            Serve((s, f) =>
            {
                string tag = (string)f["body"]["ZZ"];
                lock (received) received.Add(tag);
                // If all three requests went out at once, received would still read 1, 2, 3, but
                // the delays would make answered read 2, 3, 1; equal orders in both lists show
                // that each request waited for the reply before it.
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(tag == "1" ? 300 : 10); s.Reply(f, new { }); });
            });
            CountdownEvent done = new CountdownEvent(3);
            foreach (string tag in new[] { "1", "2", "3" })
            {
                string t = tag;
                new SessionRequest2().Send(new BaseRequest { Signature = t }).SetSuccessHandler((r, m) => { lock (answered) answered.Add(t); done.Signal(); });
            }

            Assert.True(done.Wait(Wait));
            Assert.Equal(new[] { "1", "2", "3" }, received);
            Assert.Equal(new[] { "1", "2", "3" }, answered);
            Assert.True(SpinWait.SpinUntil(() => !Message.jwi(key).jvw(), Wait));
        }

        [Fact]
        public void ErrorReplyReachesTheErrorPath()
        {
            // An ERR body with A and B lands in Error.Id and Error.Message; the success handler
            // still runs, and SUCCESS reports false for that response.
            Serve((s, f) => s.Reply(f, new { ERR = new { A = 17, B = "refused" } }));
            BonusResponse got = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            new UserInfoRequest().Send(new BonusQuery()).SetSuccessHandler((r, m) => { got = r; done.Set(); });

            Assert.True(done.Wait(Wait));
            Assert.False(BaseResponse.SUCCESS(got));
            Assert.Equal(17, got.Error.Id);
            Assert.Equal("refused", got.Error.Message);
        }

        [Fact]
        public void PushReachesItsRegisteredHandler()
        {
            // The push goes out before the reply on the same connection, so it arrives while the
            // request is still pending.
            Serve((s, f) => { s.Push(750, new { A = new[] { new[] { 7L } } }); s.Reply(f, new { }); });
            BonusResponse pushed = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The factory supplies the handler for code 750; its success handler receives the
            // pushed body typed as a BonusResponse.
            Message.jwd().cvv(750, () =>
            {
                UserInfoRequest handler = new UserInfoRequest();
                handler.SetSuccessHandler((r, m) => { pushed = r; done.Set(); });
                return handler;
            });
            // The server pushes only in answer to a frame, so some request has to be sent.
            new SessionRequest2().Send(new BaseRequest());

            Assert.True(done.Wait(Wait));
            Assert.Equal(7L, pushed.Bonus[0][0]);
        }

        [Fact]
        public void ClosedConnectionReachesTheLostHandler()
        {
            Serve((s, f) => s.Drop());
            ManualResetEventSlim lost = new ManualResetEventSlim();
            ManualResetEventSlim failed = new ManualResetEventSlim();
            BaseResponse got = null;
            // Code -1 is registered the same way as a push code; its handler is expected to run
            // when the server drops the connection.
            Message.jwd().cvv(-1, () =>
            {
                SessionRequest2 handler = new SessionRequest2();
                handler.SetSuccessHandler((r, m) => lost.Set());
                return handler;
            });
            // The request in flight when the connection drops still reaches its success handler,
            // with Error set.
            new SessionRequest2().Send(new BaseRequest()).SetSuccessHandler((r, m) => { got = r; failed.Set(); });

            Assert.True(lost.Wait(Wait));
            Assert.True(failed.Wait(Wait));
            Assert.NotNull(got.Error);
            Assert.NotEqual(WebSocketSharp.WebSocketState.Open, Message.jwi(key).jvx());
        }

        [Fact]
        public void AfterSuspendTheNextSessionIsAnswered()
        {
            // A request left unanswered when the network is suspended (back to the splash) must not
            // hold up the queue of the next session.
            ManualResetEventSlim sent = new ManualResetEventSlim();
            // Every frame signals sent, but the frame tagged hold never gets a reply.
            Serve((s, f) => { sent.Set(); if ((string)f["body"]["ZZ"] != "hold") s.Reply(f, new { }); });
            new SessionRequest2().Send(new BaseRequest { Signature = "hold" });
            Assert.True(sent.Wait(Wait));
            // Once the hold request is known to be out, suspending and then calling cvw(true), as
            // Serve does, starts the next session on the same server.
            Message.SetSuspended(true);
            Message.cvw(true);
            ManualResetEventSlim done = new ManualResetEventSlim();
            new SessionRequest2().Send(new BaseRequest()).SetSuccessHandler((r, m) => done.Set());

            Assert.True(done.Wait(Wait));
        }
    }
}

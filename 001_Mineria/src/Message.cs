using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Mineria.Network;
using Mineria.Utils;
using WebSocketSharp;
using fastJSON;

/// <summary>
/// One WebSocket connection per channel key. Each WebSocket text message is one JSON frame:
/// a request {code, id, endpoint, key, body}, its reply {code, id, body} with the same id, or a
/// push {code, body} with no id. Queued requests go out one at a time in order; the others go
/// out at once. Replies run the request's handlers on the network thread; pushes go to the
/// handler registered for their code; -1, -3 and -4 report a lost connection, a busy change and
/// a send error.
/// </summary>
public sealed class Message
{
    public static int TroopAttackIntervalThreshold;
    public static int MobilizeCd;
    public static int LimitTraumasMaxThreshold;

    private static readonly object s_lock = new object();
    private static Dictionary<string, Message> s_channels = new Dictionary<string, Message>();
    private static string s_currentKey;
    private static bool s_active;
    private static HandlerRegistry s_registry = new HandlerRegistry();

    private readonly string key;
    private string[] addresses = new string[0];
    private string address;
    private WebSocket socket;
    private bool connecting;
    private int nextId;
    private bool busy;
    private Queue<IMessageHandler> queued = new Queue<IMessageHandler>();
    private List<IMessageHandler> outgoing = new List<IMessageHandler>();
    private Dictionary<int, IMessageHandler> pending = new Dictionary<int, IMessageHandler>();
    private IMessageHandler queuedInFlight;

    private Message(string key)
    {
        this.key = key;
    }

    /// <summary>
    /// The connection for the key; null picks the current one.
    /// </summary>
    public static Message jwi(string key)
    {
        lock (s_lock)
        {
            Message channel;
            s_channels.TryGetValue(key ?? s_currentKey ?? string.Empty, out channel);
            return channel;
        }
    }

    /// <summary>
    /// Sets the ordered server addresses of a key. A connection to an address no longer listed
    /// is closed.
    /// </summary>
    public static void cvv(string key, string[] addresses)
    {
        Message channel;
        lock (s_lock)
        {
            if (!s_channels.TryGetValue(key, out channel))
            {
                channel = new Message(key);
                s_channels[key] = channel;
            }
        }
        lock (channel)
        {
            channel.addresses = addresses ?? new string[0];
            if (channel.address != null && Array.IndexOf(channel.addresses, channel.address) < 0)
                channel.CloseQuietly();
        }
        channel.SyncBusy();
    }

    public static void jwk(string key)
    {
        lock (s_lock)
        {
            s_currentKey = key;
        }
    }

    /// <summary>
    /// Turns delivery of pushes and connection events on or off.
    /// </summary>
    public static void cvw(bool enabled)
    {
        s_active = enabled;
    }

    /// <summary>
    /// Suspending stops pushes and events and closes every connection; the next request
    /// connects again.
    /// </summary>
    public static void SetSuspended(bool suspended)
    {
        s_active = !suspended;
        if (suspended)
        {
            List<Message> channels;
            lock (s_lock)
            {
                channels = new List<Message>(s_channels.Values);
            }
            foreach (Message channel in channels)
            {
                lock (channel)
                {
                    channel.CloseQuietly();
                }
                channel.SyncBusy();
            }
        }
    }

    public static void cvv(ErrorMessage error)
    {
        if (error != null)
            UpdateManager.BeginInvoke(() => MessageBox.ShowError(ErrorLocalizer.Describe(error)));
    }

    public static HandlerRegistry jwd()
    {
        return s_registry;
    }

    public string cvy()
    {
        return this.key;
    }

    /// <summary>
    /// The address that answered.
    /// </summary>
    public string cvv()
    {
        return this.address;
    }

    public WebSocketState jvx()
    {
        WebSocket ws = this.socket;
        return ws == null ? WebSocketState.Closed : ws.ReadyState;
    }

    public bool jvw()
    {
        return this.busy;
    }

    /// <summary>
    /// Queues the request behind the other queued ones.
    /// </summary>
    public void cvv(IMessageHandler request)
    {
        lock (this)
        {
            this.queued.Enqueue(request);
            this.Pump();
        }
        this.SyncBusy();
    }

    /// <summary>
    /// Sends the request at once, whatever is queued.
    /// </summary>
    public void cvw(IMessageHandler request)
    {
        lock (this)
        {
            this.outgoing.Add(request);
            this.Pump();
        }
        this.SyncBusy();
    }

    // Called with the lock held.
    private void Pump()
    {
        if (this.queuedInFlight == null && this.queued.Count > 0)
        {
            this.queuedInFlight = this.queued.Dequeue();
            this.outgoing.Add(this.queuedInFlight);
        }
        if (this.outgoing.Count == 0)
            return;
        if (this.socket == null || this.socket.ReadyState != WebSocketState.Open)
        {
            this.Connect();
            return;
        }
        WebSocket ws = this.socket;
        List<IMessageHandler> sending = this.outgoing;
        this.outgoing = new List<IMessageHandler>();
        foreach (IMessageHandler request in sending)
        {
            int id = ++this.nextId;
            this.pending[id] = request;
            Frame frame = new Frame();
            frame.Code = request.RequestId;
            frame.Id = id;
            frame.Endpoint = request.Endpoint;
            frame.Key = s_registry.DeviceKey;
            frame.Body = request.Request;
            bool sent;
            try
            {
                ws.Send(JSON.ToJson(frame));
                sent = ws.ReadyState == WebSocketState.Open;
            }
            catch (Exception)
            {
                sent = false;
            }
            // A connection lost during the send fails the request with the others when its loss
            // is heard (OnLost, -1): one loss, one notice. Only a send refused on an open
            // connection fails here (-4).
            if (!sent && ws.ReadyState == WebSocketState.Open && this.pending.Remove(id))
            {
                if (request == this.queuedInFlight)
                    this.queuedInFlight = null;
                this.Fail(request);
                Raise(-4, this);
            }
        }
        if (this.queuedInFlight == null && this.queued.Count > 0)
            this.Pump();
    }

    // Called with the lock held.
    private void Connect()
    {
        if (this.connecting)
            return;
        this.connecting = true;
        string[] order = this.addresses;
        string preferred = SocketConfig.CurrentUri;
        if (preferred != null && Array.IndexOf(order, preferred) > 0)
        {
            List<string> list = new List<string>(order);
            list.Remove(preferred);
            list.Insert(0, preferred);
            order = list.ToArray();
        }
        ThreadPool.QueueUserWorkItem(state => this.ConnectWorker(order));
    }

    private void ConnectWorker(string[] order)
    {
        WebSocket opened = null;
        string answered = null;
        foreach (string candidate in order)
        {
            try
            {
                WebSocket ws = new WebSocket(candidate);
                ws.Log.Output = (data, file) => { };
                ws.OnMessage += (sender, e) => this.OnFrame(ws, e);
                ws.OnClose += (sender, e) => this.OnLost(ws);
                ws.Connect();
                if (ws.ReadyState == WebSocketState.Open)
                {
                    opened = ws;
                    answered = candidate;
                    break;
                }
            }
            catch (Exception)
            {
            }
        }
        lock (this)
        {
            this.connecting = false;
            if (opened != null)
            {
                this.socket = opened;
                this.address = answered;
                if (this.key == s_currentKey)
                    SocketConfig.SetCurrentUri(answered);
                this.Pump();
                return;
            }
        }
        this.OnLost(null);
    }

    /// <summary>
    /// Every request still waiting gets an error reply, then -1 is raised.
    /// </summary>
    private void OnLost(WebSocket ws)
    {
        List<IMessageHandler> failed = new List<IMessageHandler>();
        lock (this)
        {
            if (ws != null && ws != this.socket)
                return;
            this.socket = null;
            failed.AddRange(this.pending.Values);
            failed.AddRange(this.outgoing);
            failed.AddRange(this.queued);
            this.pending.Clear();
            this.outgoing.Clear();
            this.queued.Clear();
            this.queuedInFlight = null;
        }
        foreach (IMessageHandler request in failed)
            this.Fail(request);
        this.SyncBusy();
        Raise(-1, this);
    }

    private void OnFrame(WebSocket ws, MessageEventArgs e)
    {
        if (!e.IsText)
            return;
        FrameHeader header;
        try
        {
            header = JSON.FromJson<FrameHeader>(e.Data);
        }
        catch (Exception)
        {
            return;
        }
        if (header == null)
            return;
        if (header.Id == 0)
        {
            if (s_active)
            {
                IMessageHandler push = s_registry.Create(header.Code);
                if (push != null)
                {
                    push.Response = Decode(push.ResponseType, e.Data);
                    push.HandleResponse(this);
                }
            }
            return;
        }
        IMessageHandler request;
        lock (this)
        {
            if (!this.pending.TryGetValue(header.Id, out request))
                return;
            this.pending.Remove(header.Id);
            if (request == this.queuedInFlight)
            {
                this.queuedInFlight = null;
                this.Pump();
            }
        }
        request.Response = Decode(request.ResponseType, e.Data);
        request.HandleResponse(this);
        this.SyncBusy();
    }

    private void Fail(IMessageHandler request)
    {
        BaseResponse response = null;
        if (request.ResponseType != null && typeof(BaseResponse).IsAssignableFrom(request.ResponseType))
            response = (BaseResponse)Activator.CreateInstance(request.ResponseType);
        if (response != null)
        {
            response.Error = new ErrorMessage();
            response.Error.Id = ErrorMessage.ERROR_UNKNOWN;
        }
        request.Response = response;
        request.HandleResponse(this);
    }

    /// <summary>
    /// Closes without an event; the requests still waiting are dropped. Called with the lock held.
    /// </summary>
    private void CloseQuietly()
    {
        WebSocket ws = this.socket;
        this.socket = null;
        this.address = null;
        this.pending.Clear();
        this.outgoing.Clear();
        this.queued.Clear();
        this.queuedInFlight = null;
        if (ws != null)
            ThreadPool.QueueUserWorkItem(state => ws.Close());
    }

    private void SyncBusy()
    {
        bool now;
        lock (this)
        {
            now = this.pending.Count + this.outgoing.Count + this.queued.Count > 0;
            if (now == this.busy)
                return;
            this.busy = now;
        }
        Raise(-3, this);
    }

    private static void Raise(int code, Message channel)
    {
        if (!s_active)
            return;
        IMessageHandler handler = s_registry.Create(code);
        if (handler != null)
            handler.HandleResponse(channel);
    }

    private static readonly MethodInfo s_decode = typeof(Message).GetMethod("DecodeBody", BindingFlags.NonPublic | BindingFlags.Static);

    private static object Decode(Type type, string text)
    {
        if (type == null)
            return null;
        try
        {
            return s_decode.MakeGenericMethod(type).Invoke(null, new object[] { text });
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static object DecodeBody<T>(string text)
    {
        Frame<T> frame = JSON.FromJson<Frame<T>>(text);
        return frame == null ? null : (object)frame.Body;
    }

    /// <summary>
    /// Push handler factories by code, shared by all connections, and the device key that
    /// every request frame carries.
    /// </summary>
    public sealed class HandlerRegistry
    {
        private Dictionary<int, Func<IMessageHandler>> factories = new Dictionary<int, Func<IMessageHandler>>();

        public string DeviceKey { get; private set; }

        public void cvv(int code, Func<IMessageHandler> factory)
        {
            lock (this.factories)
            {
                this.factories[code] = factory;
            }
        }

        public void cvw(string deviceKey)
        {
            this.DeviceKey = deviceKey;
        }

        internal IMessageHandler Create(int code)
        {
            Func<IMessageHandler> factory;
            lock (this.factories)
            {
                this.factories.TryGetValue(code, out factory);
            }
            return factory == null ? null : factory();
        }
    }

    /// <summary>
    /// Sends a bare signed request, such as the signature answering a 702 push.
    /// </summary>
    public sealed class RequestBuilder : RequestBase<BaseRequest, BaseResponse>
    {
        public RequestBuilder() : base(137, "signature")
        {
            SetShowErrors(false);
        }
    }

    internal sealed class FrameHeader
    {
        [SerializedName("code")]
        public int Code;
        [SerializedName("id")]
        public int Id;
    }

    internal sealed class Frame
    {
        [SerializedName("code")]
        public int Code;
        [SerializedName("id")]
        public int Id;
        [SerializedName("endpoint")]
        public string Endpoint;
        [SerializedName("key")]
        public string Key;
        [SerializedName("body")]
        public object Body;
    }

    internal sealed class Frame<T>
    {
        [SerializedName("body")]
        public T Body;
    }
}

/*
 * Wraps one typed request and its typed reply, along with a command code and an endpoint.
 * SendOnChannel stores the payload and hands the wrapper to the channel returned by Message.jwi,
 * choosing cvv or cvw based on the queued flag. HandleResponse can show the reply's error, calls
 * the success handler immediately, and defers the main-thread handler through
 * UpdateManager.BeginInvoke. Each handler is cleared after it runs once.
 */
using System;
using Mineria.Network;
using Mineria.Data;
using Mineria.Utils;
using fastJSON;


public class RequestBase<T0, T1> : DisposableObject, IMessageHandler where T0 : BaseRequest, new() where T1 : BaseResponse, new() {
    protected int requestId;
    protected string endpoint;
    protected T0 request;
    protected T1 response;

    private RequestBase<T0,T1>.ResponseHandler successHandler = null;
    private RequestBase<T0,T1>.ResponseHandler mainThreadHandler = null;
    private bool showErrors;
    private bool queued;
    private bool synchronous;

    /// <summary>
    /// Defaults are errors shown, queued and asynchronous. Subclass constructors can change them,
    /// as the command-7 request does for errors.
    /// </summary>
    public RequestBase(int commandCode, string path) {
      requestId = commandCode;
      endpoint = path;
      SetShowErrors(true);
      SetQueued(true);
      SetSynchronous(false);
    }

    public RequestBase<T0,T1>.ResponseHandler GetSuccessHandler() { return successHandler; }
    public void SetSuccessHandler(RequestBase<T0,T1>.ResponseHandler v) { successHandler = v; }
    public RequestBase<T0,T1>.ResponseHandler GetMainThreadHandler() { return mainThreadHandler; }
    public void SetMainThreadHandler(RequestBase<T0,T1>.ResponseHandler v) { mainThreadHandler = v; }

    public bool ShowErrors() { return showErrors; }
    public void SetShowErrors(bool v) { showErrors = v; }

    public bool IsQueued() { return queued; }
    public void SetQueued(bool v) { queued = v; }

    public bool IsSynchronous { get { return synchronous; } }
    public void SetSynchronous(bool v) { synchronous = v; }

    public RequestBase<T0,T1> Send(T0 a) {
      SendOnChannel(a, null);
      return this;
    }

    /// <summary>
    /// b selects the channel through Message.jwi. If jwi returns null, the payload is stored but
    /// not handed to anything. Queued requests go to cvv and the others go to cvw.
    /// </summary>
    public RequestBase<T0,T1> SendOnChannel(T0 a, string b) {
      request = a;
      Message loadingLayer = Message.jwi(b);
      if(loadingLayer != null) {
        if(IsQueued()) {
          loadingLayer.cvv(this);
        } else {
          loadingLayer.cvw(this);
        }
      }
      return this;
    }

    protected override void _DisposeInternal() {
    }

    public void HandleResponse(Message a) {
      // Showing the error requires a response, a non-null Error and ShowErrors being true.
      if(response != null && response.Error != null && ShowErrors()) {
        Message.cvv(response.Error);
      }
      // This handler runs inside HandleResponse and is then cleared, so each SetSuccessHandler
      // call covers one reply.
      if(this.GetSuccessHandler() != null) {
        this.GetSuccessHandler().Invoke(this.response, a);
        this.SetSuccessHandler(null);
      }
      UpdateManager.BeginInvoke(() => {
          // Checked inside the deferred call: a reply can come in before Send's caller has set
          // the handler, and the handler can be cleared before it runs.
          if(this.GetMainThreadHandler() != null) {
            this.GetMainThreadHandler().Invoke(this.response, a);
            this.SetMainThreadHandler(null);
          }
      });
    }

    public int RequestId { get { return this.requestId; } }
    public string Endpoint { get { return this.endpoint; } }
    public object Request { get { return this.request; } }
    /// <summary>
    /// The as cast stores null when the value is not a T1.
    /// </summary>
    public object Response { get { return this.response; } set { this.response = value as T1; } }

    public System.Type RequestType { get { return typeof(T0); } }
    public System.Type ResponseType { get { return typeof(T1); } }
    public delegate void ResponseHandler(T1 response, Message channel);
}

/*
 * Runs a grid path search toward a target rectangle one node per Step call, and also defines a
 * help-request list row and a faction selection dialog. PathRequest is started by BeginRead,
 * advanced by repeated Step calls until IsCompleted, and then read through GetPath; its wait
 * handle is signalled when the search ends, so callers can block on AsyncWaitHandle.
 * HelpRequestItem binds a ChatLogs entry to a row and redraws it on every PropertyChanged of an
 * observable entry. On a help click it marks the entry locally before sending a request keyed by
 * the entry's Id. FactionSelectDialog places a marker under the player's current faction and
 * answers faction clicks only with message boxes.
 */
using Mineria.Data;
using Mineria.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;

public sealed class PathRequest:DisposableObject,IAsyncResult,IAsyncOperation {
    private object _state;
    private bool _isCompleted;
    /// <summary>
    /// Signalled by Step once the search ends, or by EndRead at any time; created in BeginRead and
    /// closed on dispose.
    /// </summary>
    private ManualResetEvent _waitHandle;
    /// <summary>
    /// Tile cache sized by the IGridSize passed to BeginRead; each IRankable it returns carries the
    /// cost, parent and open or closed state for this search.
    /// </summary>
    private CachedMapGrid _grid;
    /// <summary>
    /// Open list of tiles awaiting expansion; Delete returns the tile the heap ranks first, and
    /// Update repositions a tile whose values changed.
    /// </summary>
    private BinaryHeap<IRankable> _openSet;
    /// <summary>
    /// Goal area: closing any tile inside it ends the search, and Heuristic measures distance to
    /// its edges.
    /// </summary>
    private Rectangle _target;
    /// <summary>
    /// Reused buffer of eight candidates filled by FindNeighbors; only the first _neighborCount
    /// entries are valid.
    /// </summary>
    private Point[] _neighbors;
    private int _neighborCount;
    /// <summary>
    /// Stays null until a tile inside the target is closed; a search that empties the open set
    /// leaves it null.
    /// </summary>
    private List<Point> _path;

    /// <summary>
    /// Resets all search state and seeds the heap with the start tile at cost zero, so each call
    /// begins a fresh search; no tile is expanded until Step runs. The state argument is handed
    /// back unchanged by AsyncState.
    /// </summary>
    public void BeginRead(int startX,int startY,int targetX,int targetY,int targetWidth,int targetHeight,IGridSize size,object state) {
        _isCompleted=false;
        _state=state;
        _grid=new CachedMapGrid(size);
        _waitHandle=new ManualResetEvent(false);
        _openSet=new BinaryHeap<IRankable>();
        _target=new Rectangle { X=targetX,Y=targetY,Width=targetWidth,Height=targetHeight };
        _neighbors=new Point[8];
        for(int i=0;i<_neighbors.Length;i++) {
            _neighbors[i]=new Point();
        }
        _path=null;
        IRankable start=_grid.GetTile(startX,startY);
        start.SetCost(0);
        start.SetId(Heuristic(start));
        start.SetState(NodeState.Open);
        _openSet.Insert(start);
    }

    /// <summary>
    /// Does one unit of work: closes the top-ranked tile and either finishes with its path or
    /// expands it. An empty open set finishes the search with a null path, and calls after
    /// completion change nothing but the handle.
    /// </summary>
    public void Step() {
        if(!_isCompleted) {
            if(_openSet.Count>0) {
                IRankable node=_openSet.Delete();
                node.SetState(NodeState.Close);
                Rectangle target=_target;
                Point position=new Point { X=node.GetX(),Y=node.GetY() };
                if(target.Contains(position)) {
                    _isCompleted=true;
                    _path=BuildPath(node);
                } else
                    Expand(node);
            } else
                _isCompleted=true;
        }
        // Checked outside the first branch, so every call after completion signals the handle
        // again.
        if(_isCompleted)
            _waitHandle.Set();
    }

    /// <summary>
    /// Only signals the handle; it neither stops the search nor sets IsCompleted, so a waiter
    /// released this way may still find GetPath returning null.
    /// </summary>
    public void EndRead() {
        _waitHandle.Set();
    }

    /// <summary>
    /// The list holds jump points, not every cell, so consecutive points can be several tiles apart
    /// along a straight or diagonal line.
    /// </summary>
    public List<Point> GetPath() {
        return _path;
    }

    public object AsyncState {
        get { return _state; }
    }

    public WaitHandle AsyncWaitHandle {
        get { return _waitHandle; }
    }

    public bool CompletedSynchronously {
        get { return false; }
    }

    public bool IsCompleted {
        get { return _isCompleted; }
    }

    /// <summary>
    /// For each pruned candidate, Jump looks for the next jump point; that tile is opened, or gets
    /// a lower cost and new parent when the route through node is cheaper. A move costs its
    /// Chebyshev distance, so three diagonal tiles cost 3, the same as three straight ones.
    /// </summary>
    private void Expand(IRankable node) {
        FindNeighbors(node);
        for(int i=0;i<_neighborCount;i++) {
            Point jumpPoint=Jump((int)_neighbors[i].X,(int)_neighbors[i].Y,node.GetX(),node.GetY());
            if(jumpPoint!=null) {
                IRankable next=_grid.GetTile((int)jumpPoint.X,(int)jumpPoint.Y);
                if(next.GetState()!=NodeState.Obstacle) {
                    // E.g. node (4,4) and jump point (7,6) give max(3,2)=3.
                    int distance=Math.Max(Math.Abs(next.GetX()-node.GetX()),Math.Abs(next.GetY()-node.GetY()));
                    if(next.GetState()==NodeState.None||node.Level()+distance<next.Level()) {
                        next.SetCost(node.Level()+distance);
                        next.SetId(Heuristic(next));
                        next.SetParent(node);
                        // Only tiles that were None or Open reach the heap here; a tile in another
                        // state keeps the cost and parent just written but is not put back in the
                        // heap.
                        switch(next.GetState()) {
                            case NodeState.None:
                                next.SetState(NodeState.Open);
                                _openSet.Insert(next);
                                break;

                            case NodeState.Open:
                                _openSet.Update(next);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes into the preallocated buffer; any call beyond eight entries is dropped.
    /// </summary>
    private void AddNeighbor(int x,int y) {
        if(_neighborCount<_neighbors.Length) {
            _neighbors[_neighborCount].X=x;
            _neighbors[_neighborCount].Y=y;
            _neighborCount++;
        }
    }

    /// <summary>
    /// Fills _neighbors with the directions worth searching from node, pruned by the direction it
    /// was reached from. Only walkability is tested here; Expand hands each candidate to Jump as
    /// its first step.
    /// </summary>
    private void FindNeighbors(IRankable node) {
        _neighborCount=0;
        int x=node.GetX();
        int y=node.GetY();
        if(node.GetParent()!=null) {
            // Reduces the offset from the parent to -1, 0 or 1 per axis: parent (2,2) and node
            // (7,2) give dx=5/5=1 and dy=0/1=0. The Max with 1 keeps a zero offset from dividing
            // by zero.
            int dx=(x-node.GetParent().GetX())/Math.Max(Math.Abs(x-node.GetParent().GetX()),1);
            int dy=(y-node.GetParent().GetY())/Math.Max(Math.Abs(y-node.GetParent().GetY()),1);
            // Diagonal arrival: keep both orthogonal continuations and the diagonal, plus a forced
            // neighbor past each blocked side.
            if(dx!=0&&dy!=0) {
                if(_grid.IsWalkable(x,y+dy)) {
                    AddNeighbor(x,y+dy);
                    if(_grid.IsWalkable(x-dx,y+dy)&&!_grid.IsWalkable(x-dx,y))
                        AddNeighbor(x-dx,y+dy);
                }
                if(_grid.IsWalkable(x+dx,y)) {
                    AddNeighbor(x+dx,y);
                    if(_grid.IsWalkable(x+dx,y-dy)&&!_grid.IsWalkable(x,y-dy))
                        AddNeighbor(x+dx,y-dy);
                }
                if(_grid.IsWalkable(x+dx,y+dy)) {
                    // The diagonal is added only when at least one of the two orthogonal tiles
                    // beside it is walkable, so a move never passes between two blocked corners.
                    if(_grid.IsWalkable(x,y+dy)||_grid.IsWalkable(x+dx,y))
                        AddNeighbor(x+dx,y+dy);
                }
            } else if(dx==0) {
                if(_grid.IsWalkable(x,y+dy)) {
                    AddNeighbor(x,y+dy);
                    if(!_grid.IsWalkable(x+1,y))
                        AddNeighbor(x+1,y+dy);
                    if(!_grid.IsWalkable(x-1,y))
                        AddNeighbor(x-1,y+dy);
                }
            } else if(_grid.IsWalkable(x+dx,y)) {
                AddNeighbor(x+dx,y);
                if(!_grid.IsWalkable(x,y+1))
                    AddNeighbor(x+dx,y+1);
                if(!_grid.IsWalkable(x,y-1))
                    AddNeighbor(x+dx,y-1);
            }
        } else {
            if(_grid.IsWalkable(x+1,y))
                AddNeighbor(x+1,y);
            if(_grid.IsWalkable(x-1,y))
                AddNeighbor(x-1,y);
            if(_grid.IsWalkable(x,y+1))
                AddNeighbor(x,y+1);
            if(_grid.IsWalkable(x,y-1))
                AddNeighbor(x,y-1);
            if(_grid.IsWalkable(x+1,y-1))
                AddNeighbor(x+1,y-1);
            if(_grid.IsWalkable(x-1,y-1))
                AddNeighbor(x-1,y-1);
            if(_grid.IsWalkable(x+1,y+1))
                AddNeighbor(x+1,y+1);
            if(_grid.IsWalkable(x-1,y+1))
                AddNeighbor(x-1,y+1);
        }
    }

    /// <summary>
    /// Walks from (fromX,fromY) through (x,y) in the same direction and returns the first jump
    /// point: a tile inside the target, a tile with a forced neighbor, or a diagonal tile from
    /// which a horizontal or vertical jump succeeds. A blocked tile returns null. Each step
    /// recurses once, so depth grows with the length of a run across open ground.
    /// </summary>
    private Point Jump(int x,int y,int fromX,int fromY) {
        Point result=null;
        // Same sign reduction as in FindNeighbors, giving the step direction.
        int dx=(x-fromX)/Math.Max(Math.Abs(x-fromX),1);
        int dy=(y-fromY)/Math.Max(Math.Abs(y-fromY),1);
        if(_grid.IsWalkable(x,y)) {
            Point point=new Point { X=x,Y=y };
            if(_target.Contains(point))
                result=point;
            else {
                if(dx!=0&&dy!=0) {
                    // && binds tighter than ||: each side tests for a blocked orthogonal tile with
                    // a walkable diagonal past it, which marks a forced neighbor.
                    if(_grid.IsWalkable(x-dx,y+dy)&&!_grid.IsWalkable(x-dx,y)||_grid.IsWalkable(x+dx,y-dy)&&!_grid.IsWalkable(x,y-dy))
                        result=point;
                } else if(dx!=0) {
                    if(_grid.IsWalkable(x+dx,y+1)&&!_grid.IsWalkable(x,y+1)||_grid.IsWalkable(x+dx,y-1)&&!_grid.IsWalkable(x,y-1))
                        result=point;
                } else if(_grid.IsWalkable(x+1,y+dy)&&!_grid.IsWalkable(x+1,y)||_grid.IsWalkable(x-1,y+dy)&&!_grid.IsWalkable(x-1,y))
                    result=point;
                if(result==null) {
                    // A diagonal tile is a jump point when a horizontal or vertical scan from it
                    // finds one.
                    if(dx!=0&&dy!=0) {
                        if(Jump(x+dx,y,x,y)!=null||Jump(x,y+dy,x,y)!=null)
                            result=point;
                    }
                    // Continues in the same direction. For a straight move one of dx and dy is
                    // zero, so this also advances horizontal and vertical runs, where the second
                    // test reduces to the current tile and passes.
                    if(result==null&&_grid.IsWalkable(x+dx,y+dy)) {
                        if(_grid.IsWalkable(x+dx,y)||_grid.IsWalkable(x,y+dy))
                            result=Jump(x+dx,y+dy,x,y);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Chebyshev distance from the tile to the target's bounds, zero on an axis where the tile lies
    /// between min and max. E.g. xMin 10, xMax 12, yMin 4, yMax 6 and tile (2,5) give dx=8, dy=0,
    /// result 8.
    /// </summary>
    private int Heuristic(IRankable node) {
        int dx=0;
        if(node.GetX()<_target.xMin)
            dx=(int)(_target.xMin-node.GetX());
        else if(node.GetX()>_target.xMax)
            dx=(int)(node.GetX()-_target.xMax);
        int dy=0;
        if(node.GetY()<_target.yMin)
            dy=(int)(_target.yMin-node.GetY());
        else if(node.GetY()>_target.yMax)
            dy=(int)(node.GetY()-_target.yMax);
        return Math.Max(dx,dy);
    }

    /// <summary>
    /// Follows parent links from the reached tile back to the start, inserting at the front so the
    /// list runs from start to goal.
    /// </summary>
    private List<Point> BuildPath(IRankable node) {
        List<Point> path=new List<Point>();
        for(;node!=null;node=node.GetParent()) {
            path.Insert(0,new Point { X=node.GetX(),Y=node.GetY() });
        }
        return path;
    }

    /// <summary>
    /// Releases the wait handle, heap and grid; _path and the neighbor buffer stay as they are.
    /// </summary>
    protected override void _DisposeInternal() {
        _state=null;
        if(_waitHandle!=null) {
            _waitHandle.Close();
            _waitHandle=null;
        }

        ReferenceUtil.DestroyAndClear(ref _openSet);
        ReferenceUtil.DestroyAndClear(ref _grid);
    }
}

/// <summary>
/// A list row bound to one data item; the list sets Data, Index, Total and Width, and the row draws
/// itself only from a ChatLogs entry.
/// </summary>
public sealed class HelpRequestItem: UIControl,IVirtualizedListItem2 {
    private object _data;
    private int _index;
    private int _total;
    private UIWidget _item;
    private UIButton _button;
    private AttachmentView _avatar;
    private UILabel _timeLabel;
    private UILabel _messageLabel;
    private UISprite _background;
    private UISprite _helpButton;
    private UIPrefabLoader _portraitLoader;
    /// <summary>
    /// Recomputed on every Refresh; true only for a state 1 or 2 entry of another player that has
    /// not expired, has room for more help and has not yet been helped by the current player.
    /// </summary>
    private bool _canHelp;
    /// <summary>
    /// Row width given by the list; UpdateLayout derives the message width from it.
    /// </summary>
    private int _width;

    /// <summary>
    /// The row is a new child of the list's container, from the row layout.
    /// </summary>
    public HelpRequestItem(GameObject container,Callback<HelpRequestItem> callback):base(RowPrefab,container) {
        // Looks up the row's parts by child path; the help sprite triggers OnItemClick, while a
        // click on the row button passes this row to callback.
        GameObject gameObject=UIObject;
        _item=gameObject.GetComponent<UIWidget>();
        _button=gameObject.GetChild<UIButton>("Button");
        _background=_button.GetComponent<UISprite>();
        _avatar=new AttachmentView(gameObject.GetChild("Button","Lord"));
        _portraitLoader=gameObject.GetChild<UIPrefabLoader>("Button","Portrait");
        _timeLabel=gameObject.GetChild<UILabel>("Button","Time");
        _messageLabel=gameObject.GetChild<UILabel>("Button","Message");
        _helpButton=gameObject.GetChild<UISprite>("Button","Help");
        _helpButton.gameObject.GetEventListener().onClick=(GameObject go) => OnItemClick();
        _button.gameObject.GetEventListener().onClick=(GameObject go) => callback(this);
    }

    private const string RowPrefab="HelpRequestItem";

    /// <summary>
    /// Lays out the row for data without binding it, so the list can read the resulting size; only
    /// ChatLogs is measured.
    /// </summary>
    public void MeasureSize(object data) {
        if(data is ChatLogs) {
            UpdateLayout((ChatLogs)data);
            return;
        }
    }

    public UIWidget Item {
        get { return _item; }
    }

    public object Data {
        get { return _data; }
        // Moves the PropertyChanged subscription from the old item to the new one before
        // redrawing; assigning the same reference does nothing.
        set {
            if(_data!=value) {
                Unsubscribe();
                _data=value;
                Subscribe();
                Refresh();
            }
        }
    }

    public int Index {
        get { return _index; }
        // A change restores the default sprites, which also drops the selected look until the next
        // Refresh.
        set {
            if(_index!=value) {
                _index=value;
                ResetSprites();
            }
        }
    }

    public int Total {
        get { return _total; }
        set {
            if(_total!=value) {
                _total=value;
                ResetSprites();
            }
        }
    }

    public int Width {
        get { return _button.GetComponent<UIWidget>().width; }
        // Refreshes on every set, even with an unchanged value; the getter reports the button's
        // width, not the stored one.
        set {
            _width=value;
            Refresh();
        }
    }

    public int Height {
        get { return _button.GetComponent<UIWidget>().height; }
        // Height follows the button, so assignments are ignored.
        set { }
    }

    protected override void _DisposeInternal() {
        // Clearing Data unsubscribes from the entry before base disposal.
        Data=null;
        base._DisposeInternal();
    }

    private void Subscribe() {
        ObservableEntity entity=_data as ObservableEntity;
        if(entity!=null) {
            entity.PropertyChanged+=OnPropertyChanged;
        }
    }

    private void Unsubscribe() {
        ObservableEntity entity=_data as ObservableEntity;
        if(entity!=null) {
            entity.PropertyChanged-=OnPropertyChanged;
        }
    }

    private void OnPropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e) {
        Refresh();
    }

    /// <summary>
    /// When help is allowed, states 1 and 2 show a confirmation, record the current player as a
    /// helper, redraw and send a request carrying the entry's Id, with a different sender for each
    /// state. Otherwise the only response is a message on the player's own entry.
    /// </summary>
    private void OnItemClick() {
        ChatLogs request=_data as ChatLogs;
        if(_canHelp) {
            if(request!=null) {
                switch(request.State) {
                    case 1:
                        MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990713112),new object[] { request.Player.Name }));
                        // Recorded and redrawn before the send, so the row changes without waiting
                        // for any reply.
                        request.MarkHelped(Player.Current.Id);
                        Refresh();
                        ChatLogs.SayThanks();
                        SimpleRequest simpleRequest=new SimpleRequest();
                        PairRequest parameters=new PairRequest();
                        parameters.Primary=request.Id;
                        simpleRequest.Send(parameters);
                        break;

                    case 2:
                        MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990713126),new object[] { request.Player.Name }));
                        request.MarkHelped(Player.Current.Id);
                        Refresh();
                        ChatLogs.SayThanks();
                        RequestHelpSender helpSender=new RequestHelpSender();
                        PairRequest helpParameters=new PairRequest();
                        helpParameters.Primary=request.Id;
                        helpSender.Send(helpParameters);
                        break;
                }
            }
        } else {
            ChatLogs own=_data as ChatLogs;
            if(own!=null&&own.Player!=null&&own.Player.UserID==Player.Current.Id) {
                MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990713028),new object[] {  }));
            }
        }
    }

    private void ResetSprites() {
        _button.normalSprite=_button.hoverSprite=StringTable.Get2(1990713068);
        _button.pressedSprite=_button.disabledSprite=StringTable.Get2(1990712973);
    }

    /// <summary>
    /// Lays out the row, then sets the help button's caption, counter and enabled look; an expired
    /// or full request gets another caption and no counter. A selected entry shows the pressed
    /// sprite for normal and hover.
    /// </summary>
    private void Refresh() {
        ChatLogs request=_data as ChatLogs;
        if(request!=null) {
            UpdateLayout(request);
            _canHelp=false;
            switch(request.State) {
                case 1:
                case 2:
                    HelpStatus status=request.HelpInfo;
                    if(status!=null) {
                        UILabel countLabel=_helpButton.GetChild<UILabel>(StringTable.Get2(1990703084));
                        UILocalize caption=_helpButton.GetChild<UILocalize>(StringTable.Get2(1990699542));
                        // E.g. HelpReceived 3 and HelpLimit 5 before ExpiresAt shows a counter
                        // built from 3 and 5; at 5 of 5 the else branch runs.
                        if(status.ExpiresAt>ServerClock.Now()&&status.HelpReceived<status.HelpLimit) {
                            countLabel.gameObject.SetActive(true);
                            countLabel.text=string.Format(StringTable.Get2(1990713004),status.HelpReceived,status.HelpLimit);
                            caption.key=StringTable.Get2(1990713020);
                            caption.transform.localPosition=new Vector3(0,24,0);
                            caption.SendMessage(StringTable.Get2(1990712910));
                            _canHelp=request.Player!=null&&request.Player.UserID!=Player.Current.Id&&status.HelpReceived<status.HelpLimit&&!status.IsAlreadyHelped(Player.Current.Id);
                        } else {
                            countLabel.gameObject.SetActive(false);
                            caption.key=StringTable.Get2(1990712927);
                            caption.transform.localPosition=new Vector3(0,4,0);
                            caption.SendMessage(StringTable.Get2(1990712910));
                        }
                    }
                    break;
            }
            // The button is grayed when help is not possible, and only while it is visible, which
            // UpdateLayout sets for states 1 and 2.
            if(_helpButton.gameObject.activeSelf) {
                MineriaExtensions.Grayscale(_helpButton.gameObject,!_canHelp);
            }
            _avatar.SetPlayer(request.Player);
            _portraitLoader.Prefab=request.Player.PortraitPrefab;
            // Elapsed time since the entry's Timestamp, measured on the server clock.
            _timeLabel.text=string.Format(Localization.Get(StringTable.Get2(1990712929)),TimeFormatter.FormatDuration(ServerClock.Now()-request.Timestamp));
            if(request.IsSelected) {
                _button.normalSprite=_button.hoverSprite=_button.pressedSprite;
            } else {
                ResetSprites();
            }
        }
    }

    /// <summary>
    /// State 0 hides the help button and shows the time; states 1 and 2 swap them and take 232 more
    /// units from the message. With _width 900 and unit scale, the message gets 632 in state 0 and
    /// 400 in states 1 and 2. The item widget then copies the button's size, which Width and Height
    /// report.
    /// </summary>
    private void UpdateLayout(ChatLogs request) {
        switch(request.State) {
            case 0:
                _messageLabel.width=(int)((_width-268)/_messageLabel.transform.localScale.x);
                _background.rightAnchor.Set(1,42);
                _helpButton.gameObject.SetActive(false);
                _timeLabel.gameObject.SetActive(true);
                break;

            case 1:
            case 2:
                _messageLabel.width=(int)((_width-268-232)/_messageLabel.transform.localScale.x);
                _background.rightAnchor.Set(1,274);
                _helpButton.gameObject.SetActive(true);
                _timeLabel.gameObject.SetActive(false);
                break;
        }
        _messageLabel.text=request.DisplayMessage;
        UiRefresh.ResetAnchorsRecursive(UIObject);
        UiRefresh.ResetAnchorsRecursive(UIObject);
        UIWidget buttonWidget=_button.GetComponent<UIWidget>();
        _item.width=buttonWidget.width;
        _item.height=buttonWidget.height;
    }

}

/// <summary>
/// Hosted dialog that marks the player's current faction; a click on any faction only shows a
/// message box.
/// </summary>
public sealed class FactionSelectDialog: UIDialog,IHostedDialog {
    private FactionView _factionView;
    /// <summary>
    /// Static delegates created on first use and shared by all instances.
    /// </summary>
    private static SimpleGoBackAction.CreateHostedDialogHandler _createHandler;
    private static UIEventListener.VoidDelegate _infoClickHandler;

    /// <summary>
    /// Always allows leaving.
    /// </summary>
    public bool OnBack(IHostingDialog host) {
        return true;
    }

    /// <summary>
    /// Disposed on removal, so an instance is not reused after it leaves its host.
    /// </summary>
    public void OnRemoved(IHostingDialog host,IHostedDialog dialog) {
        Dispose();
    }

    public UIDialog Dialog {
        get { return this; }
    }

    /// <summary>
    /// Returns a new SimpleGoBackAction on each read, carrying RecreateHosted and this type so the
    /// dialog can be rebuilt when going back.
    /// </summary>
    public IHostedDialogBackAction BackAction {
        get {
            if(_createHandler==null) {
                _createHandler=new SimpleGoBackAction.CreateHostedDialogHandler(FactionSelectDialog.RecreateHosted);
            }
            return new SimpleGoBackAction(_createHandler,GetType());
        }
    }

    /// <summary>
    /// Places the marker in one of four columns by faction and sets one child sprite of that
    /// faction's option to alpha 128 of 255. Columns sit at 1/8, 3/8, 5/8 and 7/8 of the UI width
    /// for factions 0, 2, 3 and 1; at width 1600 that is 200, 600, 1000 and 1400. Any other faction
    /// leaves the marker where it is.
    /// </summary>
    private void _InitializeDialog() {
        _host.Title=Localization.Get(StringTable.Get2(1990659492));
        GameObject content=DialogObject.GetChild(StringTable.Get2(1990659402));
        Vector2 size=StorageHelper.GetUiSize();
        UILabel marker=content.GetChild<UILabel>(StringTable.Get2(1990659419));
        switch(Player.Current.Faction) {
            case 0:
                marker.transform.localPosition=new Vector3(size.x/8,72,0);
                DialogObject.GetChild<UISprite>(StringTable.Get2(1990659438),StringTable.Get2(1990709959)).color=new Color32(255,255,255,128);
                break;

            case 2:
                marker.transform.localPosition=new Vector3(size.x/8*3,72,0);
                DialogObject.GetChild<UISprite>(StringTable.Get2(1990659448),StringTable.Get2(1990709959)).color=new Color32(255,255,255,128);
                break;

            case 3:
                marker.transform.localPosition=new Vector3(size.x/8*5,72,0);
                DialogObject.GetChild<UISprite>(StringTable.Get2(1990659444),StringTable.Get2(1990709959)).color=new Color32(255,255,255,128);
                break;

            case 1:
                marker.transform.localPosition=new Vector3(size.x/8*7,72,0);
                DialogObject.GetChild<UISprite>(StringTable.Get2(1990659328),StringTable.Get2(1990709959)).color=new Color32(255,255,255,128);
                break;
        }
        // All four options share one handler, which ignores the sender.
        DialogObject.GetEventListener(StringTable.Get2(1990659438)).onClick=OnFactionClick;
        DialogObject.GetEventListener(StringTable.Get2(1990659448)).onClick=OnFactionClick;
        DialogObject.GetEventListener(StringTable.Get2(1990659444)).onClick=OnFactionClick;
        DialogObject.GetEventListener(StringTable.Get2(1990659328)).onClick=OnFactionClick;
        UIEventListener infoListener=DialogObject.GetEventListener(StringTable.Get2(1990711622));
        if(_infoClickHandler==null) {
            _infoClickHandler=new UIEventListener.VoidDelegate(ShowInfo);
        }
        infoListener.onClick=_infoClickHandler;
    }

    /// <summary>
    /// Shows one of two messages depending on relocation eligibility; no faction is changed here.
    /// </summary>
    private void OnFactionClick(GameObject sender) {
        if(Player.Current.IsEligibleForRelocation) {
            MessageBox.Show(Localization.Get(StringTable.Get2(1990659355)));
        } else {
            MessageBox.Show(Localization.Get(StringTable.Get2(1990659387)));
        }
    }

    protected override void _DestroyDialog() {
        ReferenceUtil.DestroyAndClear(ref _factionView);
        base._DestroyDialog();
    }

    /// <summary>
    /// Opens a full-screen host, then builds and hosts the dialog inside it.
    /// </summary>
    public static FactionSelectDialog ShowFullScreen() {
        GameHost.GUI.Dialog.FullScreenDialog host=GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
        return CreateInHost(host);
    }

    public static FactionSelectDialog CreateInHost(IHostingDialog host) {
        FactionSelectDialog dialog=CreateDialog<FactionSelectDialog>(host,StringTable.Get2(1990659281));
        host.HostDialog(dialog);
        return dialog;
    }

    /// <summary>
    /// Builds the dialog for the host without calling HostDialog, unlike CreateInHost.
    /// </summary>
    private static IHostedDialog RecreateHosted(IHostingDialog host,IHostedDialog previous) {
        return CreateDialog<FactionSelectDialog>(host,StringTable.Get2(1990659281));
    }

    private static void ShowInfo(GameObject sender) {
        MessageDialog2.CreateMessage(Localization.Get(StringTable.Get2(1990659324)),Localization.Get(StringTable.Get2(1990659228)));
    }
}

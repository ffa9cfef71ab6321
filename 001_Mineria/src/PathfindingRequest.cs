/*
 * Finds a grid path from a start tile to any tile of a target rectangle with a step-driven
 * best-first search that jumps along straight and diagonal lines. BeginRead seeds the heap with
 * the start tile. Each Step call pops one node and either finishes because it lies in the
 * rectangle or expands it: directions are pruned by the move that reached the node, and CanInside
 * jumps along each one to the next stop point. Finishing signals the wait handle; End and GetPath
 * then give the stop points from start to goal, or null when the heap ran empty. Cost, state and
 * back link live on the CachedMapGrid tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Data;
using System.Threading;


public sealed class PathfindingRequest : DisposableObject, IAsyncResult, IAsyncOperation
{
    private object _state;

    private bool _completed;

    private ManualResetEvent _resetEvent;

    private CachedMapGrid _rectMap;

    /// <summary>
    /// Holds the nodes marked Open that wait to be expanded; Step removes one per call.
    /// </summary>
    private BinaryHeap<IRankable> _closedList;

    private Rectangle _endRect;

    /// <summary>
    /// Scratch neighbour coordinates, reused by changing its eight Point objects in place; only the
    /// first _dir8Count entries are live after RetrieveNeighbours.
    /// </summary>
    private Point[] dir8;



    private int _dir8Count;

    private List<Point> _result;




    /// <summary>
    /// Must run before Step, since it creates the grid cache, heap, event and scratch points. Width
    /// and height span the goal rectangle whose corner is toX, toY; the start tile gets G 0 and is
    /// opened.
    /// </summary>
    public void BeginRead(int fromX, int fromY, int toX, int toY, int width, int height, IGridSize grid, object state)
    {
        _completed = false;

        _state = state;

        _rectMap = new CachedMapGrid(grid);

        _resetEvent = new ManualResetEvent(false);


        _closedList = new BinaryHeap<IRankable>();

        _endRect = new Rectangle { X = toX, Y = toY, Width = width, Height = height };

        dir8 = new Point[8];
        for (int i = 0; i < dir8.Length; i++)
            dir8[i] = new Point();

        _result = null;
        IRankable node = _rectMap.GetTile(fromX, fromY);
        node.G = 0;
        node.SetId(GoalCost(node));
        node.Status = NodeState.Open;

        _closedList.Insert(node);
    }


    /// <summary>
    /// Does one search iteration per call; the caller repeats it until IsCompleted turns true.
    /// </summary>
    public void Step()
    {
        if (!_completed)
        {
            if (_closedList.Count > 0)
            {
                IRankable node = _closedList.Delete();
                node.Status = NodeState.Close;

                Rectangle searchRect = _endRect;
                Point pt = new Point();
                pt.X = node.X;
                pt.Y = node.Y;

                if (searchRect.Contains(pt))
                {
                    _completed = true;
                    _result = GetResult(node);
                }
                else
                {
                    ProcessNeighbours(node);
                }
            }
            else
            {
                // The heap is empty and the goal was never reached: the search finishes with
                // _result left null, so End returns null.
                _completed = true;
            }
        }
        // Runs on every call once the search is complete, so the event stays set even if Step is
        // called again.
        if (_completed)
        {
            _resetEvent.Set();
        }
    }



    /// <summary>
    /// Signals waiters without marking the search complete, so IsCompleted can still be false
    /// afterwards.
    /// </summary>
    public void EndRead()
    {
        _resetEvent.Set();
    }



    public List<Point> End()
    {
        return _result;
    }

    public List<Point> GetPath() { return End(); }



    public object AsyncState
    {
        get { return _state; }
    }



    public WaitHandle AsyncWaitHandle
    {
        get { return _resetEvent; }
    }



    public bool CompletedSynchronously
    {
        get { return false; }
    }



    public bool IsCompleted
    {
        get { return _completed; }
    }



    private void ProcessNeighbours(IRankable node)
    {
        RetrieveNeighbours(node);

        for (int i = 0; i < _dir8Count; i++)
        {
            int extra = 0;
            // CanInside turns the neighbour direction into the next stop point along it and adds
            // the cost of the tiles it walked into extra.
            Point adjFormula = CanInside((int)dir8[i].X, (int)dir8[i].Y, node.X, node.Y, ref extra);

            if (adjFormula != null)
            {
                IRankable adjNode = _rectMap.GetTile((int)adjFormula.X, (int)adjFormula.Y);

                if (adjNode.Status != NodeState.Close)
                {
                    // Relaxation: a new node, or one reached more cheaply through this node, takes
                    // this node as its Last and gets a fresh goal estimate.
                    if (adjNode.Status == NodeState.None || node.Level() + extra < adjNode.Level())
                    {
                        adjNode.G = node.Level() + extra;
                        adjNode.SetId(GoalCost(adjNode));
                        adjNode.Last = node;

                        // Open nodes are reordered in place; a Close node never reaches this
                        // point.
                        switch (adjNode.Status)
                        {
                            case NodeState.None:
                                adjNode.Status = NodeState.Open;
                                _closedList.Insert(adjNode);
                                break;
                            case NodeState.Open:
                                _closedList.Update(adjNode);
                                break;
                        }
                    }
                }
            }
        }
    }



    private void AddNeighbour(int x, int y)
    {
        // Anything past eight entries is dropped without notice.
        if (_dir8Count < dir8.Length)
        {
            dir8[_dir8Count].X = x;
            dir8[_dir8Count].Y = y;
            _dir8Count++;
        }
    }



    private void RetrieveNeighbours(IRankable node)
    {
        _dir8Count = 0;

        int X = node.X;
        int Y = node.Y;

        if (node.Last != null)      //有上一点
        {
            // Dividing by the magnitude gives the sign: from Last.X 2 to X 5 gives 3/3 = 1, and
            // equal coordinates give 0/1 = 0. Jumps can span several tiles, which is why the
            // magnitude is needed.
            int dirX = (X - node.Last.X) / System.Math.Max(System.Math.Abs(X - node.Last.X), 1);
            int dirY = (Y - node.Last.Y) / System.Math.Max(System.Math.Abs(Y - node.Last.Y), 1);

            // Diagonal arrival: keep both straight moves along the arrival direction. Add a
            // diagonal bent back when the tile it passes costs more than this one, and the forward
            // diagonal when one of its two side tiles is open.
            if (dirX != 0 && dirY != 0)
            {
                if (_rectMap.CanAccess(X, Y + dirY))
                {
                    AddNeighbour(X, Y + dirY);
                    if (_rectMap.CanAccess(X - dirX, Y + dirY) && _rectMap.GetAccessValue(X - dirX, Y) > _rectMap.GetAccessValue(X, Y))
                    {
                        AddNeighbour(X - dirX, Y + dirY);
                    }
                }
                if (_rectMap.CanAccess(X + dirX, Y))
                {
                    AddNeighbour(X + dirX, Y);
                    if (_rectMap.CanAccess(X + dirX, Y - dirY) && _rectMap.GetAccessValue(X, Y - dirY) > _rectMap.GetAccessValue(X, Y))
                    {
                        AddNeighbour(X + dirX, Y - dirY);
                    }
                }
                if (_rectMap.CanAccess(X + dirX, Y + dirY))
                {
                    if (_rectMap.CanAccess(X, Y + dirY) || _rectMap.CanAccess(X + dirX, Y))
                    {
                        AddNeighbour(X + dirX, Y + dirY);
                    }
                }
            }
            else if (dirX == 0)
            {
                // Vertical arrival: keep going forward, plus either diagonal whose side tile costs
                // more than this one; CanInside checks the diagonal's own access later.
                if (_rectMap.CanAccess(X, Y + dirY))
                {
                    AddNeighbour(X, Y + dirY);
                    if (_rectMap.GetAccessValue(X + 1, Y) > _rectMap.GetAccessValue(X, Y))
                        AddNeighbour(X + 1, Y + dirY);
                    if (_rectMap.GetAccessValue(X - 1, Y) > _rectMap.GetAccessValue(X, Y))
                        AddNeighbour(X - 1, Y + dirY);
                }
            }
            else
            {
                if (_rectMap.CanAccess(X + dirX, Y))
                {
                    AddNeighbour(X + dirX, Y);
                    if (_rectMap.GetAccessValue(X, Y + 1) > _rectMap.GetAccessValue(X, Y)) AddNeighbour(X + dirX, Y + 1);
                    if (_rectMap.GetAccessValue(X, Y - 1) > _rectMap.GetAccessValue(X, Y)) AddNeighbour(X + dirX, Y - 1);
                }
            }
        }
        else    //无上一点
        {
            // The start node has no Last, so all eight accessible neighbours are tried.
            if (_rectMap.CanAccess(X + 1, Y))
                AddNeighbour(X + 1, Y);

            if (_rectMap.CanAccess(X - 1, Y))
                AddNeighbour(X - 1, Y);

            if (_rectMap.CanAccess(X, Y + 1))
                AddNeighbour(X, Y + 1);

            if (_rectMap.CanAccess(X, Y - 1))
                AddNeighbour(X, Y - 1);

            if (_rectMap.CanAccess(X + 1, Y - 1))
                AddNeighbour(X + 1, Y - 1);

            if (_rectMap.CanAccess(X - 1, Y - 1))
                AddNeighbour(X - 1, Y - 1);

            if (_rectMap.CanAccess(X + 1, Y + 1))
                AddNeighbour(X + 1, Y + 1);
            if (_rectMap.CanAccess(X - 1, Y + 1))
                AddNeighbour(X - 1, Y + 1);
        }
    }



    /// <summary>
    /// Walks from fromX, fromY through x, y, one step at a time in the same direction, until it
    /// finds a stop point. A stop point is a tile in the goal rectangle, a tile with a costlier
    /// side tile, a diagonal tile whose straight scans find a stop point, or the last accessible
    /// tile before a blocked one. Returns null when the first tile is blocked or when a diagonal
    /// step is cut off. Each visited tile adds its Chebyshev step plus its access value to
    /// extraCost, e.g. a step onto a tile of value 3 adds 1 + 3 = 4.
    /// </summary>
    private Point CanInside(int x, int y, int fromX, int fromY, ref int extraCost)
    {
        Point ret = null;

        /*
         *   x, y
         *      \
         *fromX, fromY
         */

        int dx = x - fromX;
        int dy = y - fromY;

        if (_rectMap.CanAccess(x, y))
        {
            Point pt = new Point();
            pt.X = x;
            pt.Y = y;

            extraCost += System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) + _rectMap.GetAccessValue(x, y);
            if (_endRect.Contains(pt))
            {
                ret = pt;
            }
            else
            {
                if (dx != 0 && dy != 0)
                {
                    if (_rectMap.CanAccess(x - dx, y + dy) && _rectMap.GetAccessValue(x - dx, y) > _rectMap.GetAccessValue(x, y) ||
                        _rectMap.CanAccess(x + dx, y - dy) && _rectMap.GetAccessValue(x, y - dy) > _rectMap.GetAccessValue(x, y))
                        ret = pt;
                }
                else if (dx != 0)
                {
                    if (_rectMap.CanAccess(x + dx, y + 1) && _rectMap.GetAccessValue(x, y + 1) > _rectMap.GetAccessValue(x, y) ||
                        _rectMap.CanAccess(x + dx, y - 1) && _rectMap.GetAccessValue(x, y - 1) > _rectMap.GetAccessValue(x, y))
                        ret = pt;
                }
                else
                {
                    if (_rectMap.CanAccess(x + 1, y + dy) && _rectMap.GetAccessValue(x + 1, y) > _rectMap.GetAccessValue(x, y) ||
                        _rectMap.CanAccess(x - 1, y + dy) && _rectMap.GetAccessValue(x - 1, y) > _rectMap.GetAccessValue(x, y))
                        ret = pt;
                }

                if (ret == null)
                {
                    if (dx != 0 && dy != 0)
                    {
                        // The straight scans use a throwaway cost, so they only decide whether
                        // this diagonal tile stops the walk.
                        int ignore = 0;
                        //确认水平或垂直点没被挡
                        if (CanInside(x + dx, y, x, y, ref ignore) != null || CanInside(x, y + dy, x, y, ref ignore) != null)
                        {
                            ret = pt;
                        }
                    }
                    // Still no stop point: x, y is accessible here, so the equality below holds
                    // only when the next tile is accessible too, and then the walk continues;
                    // otherwise the next tile is blocked and this tile becomes the stop point.
                    if (ret == null)
                    {
                        //确认能继续深入且当前点没被挡
                        if (_rectMap.CanAccess(x, y) == _rectMap.CanAccess(x + dx, y + dy))
                        {
                            if (_rectMap.CanAccess(x + dx, y + dy))
                            {
                                // A diagonal step needs one of its two side tiles open, so the
                                // walk cannot squeeze between two blocked corners.
                                if (_rectMap.CanAccess(x + dx, y) || _rectMap.CanAccess(x, y + dy))
                                {
                                    ret = CanInside(x + dx, y + dy, x, y, ref extraCost);
                                }
                            }
                        }
                        else
                        {
                            ret = pt;
                        }
                    }
                }
            }
        }

        return ret;
    }



    /// <summary>
    /// Chebyshev distance from the node to the nearest edge of the goal rectangle, and 0 inside it;
    /// e.g. a node 7 columns short of xMin and 3 rows short of yMin gives max(7, 3) = 7.
    /// </summary>
    private int GoalCost(IRankable node)
    {
        int dx = 0;
        if (node.X < _endRect.xMin)
            dx = (int)(_endRect.xMin - node.X);
        else if (node.X > _endRect.xMax)
            dx = (int)(node.X - _endRect.xMax);

        int dy = 0;
        if (node.Y < _endRect.yMin)
            dy = (int)(_endRect.yMin - node.Y);
        else if (node.Y > _endRect.yMax)
            dy = (int)(node.Y - _endRect.yMax);

        return System.Math.Max(dx, dy);
    }



    /// <summary>
    /// Follows Last links from the goal back to the start and inserts each point at the front, so
    /// the list runs start first; it holds only the stop points, not every tile between them.
    /// </summary>
    private List<Point> GetResult(IRankable node)
    {
        List<Point> points = new List<Point>();
        IRankable p = node;

        while (p != null)
        {
            points.Insert(0, new Point { X = p.X, Y = p.Y });
            p = p.Last;
        }

        return points;
    }

    /// <summary>
    /// Releases the event, heap and grid cache and nulls their fields.
    /// </summary>
    protected override void _DisposeInternal()
    {
        _state = null;
        if (_resetEvent != null)
        {
            _resetEvent.Close();
            _resetEvent = null;
        }
        ReferenceUtil.DestroyAndClear(ref _closedList);
        ReferenceUtil.DestroyAndClear(ref _rectMap);
    }
}

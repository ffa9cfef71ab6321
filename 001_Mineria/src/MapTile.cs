/*
 * Nodes come from the shared pool, which hands out a recycled node or a new one and resets every
 * field; Recycle returns a node to the pool. Priority is cost plus heuristic, and CompareTo orders
 * nodes by it for the heap. HeapIndex starts at -1, outside any heap.
 */
using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// A path search node for one map cell: cost from the start (Level), heuristic (Id), parent and
/// state. Nodes come from a shared pool and are reset when taken.
/// </summary>
public sealed class MapTile : IRankable, IHeapIndex
{
	public sealed class Pool
	{
		private readonly Stack<MapTile> free = new Stack<MapTile>();

		public MapTile Get(int x, int y)
		{
			MapTile tile;
			// Only the stack access is locked; the reset below runs on a node that has already
			// been removed from the shared stack.
			lock (this.free)
			{
				tile = (this.free.Count > 0) ? this.free.Pop() : new MapTile();
			}
			tile.x = x;
			tile.y = y;
			tile.cost = 0;
			tile.heuristic = 0;
			tile.state = NodeState.None;
			tile.parent = null;
			tile.HeapIndex = -1;
			return tile;
		}

		public void Recycle(MapTile tile)
		{
			// The parent link is dropped at once, so a pooled node keeps no earlier path
			// reachable; the other fields are reset in Get.
			tile.parent = null;
			lock (this.free)
			{
				this.free.Push(tile);
			}
		}
	}

	/// <summary>
	/// One pool for the whole program, reached through GetPool.
	/// </summary>
	private static readonly Pool pool = new Pool();

	public static Pool GetPool()
	{
		return pool;
	}

	public int HeapIndex { get; set; }

	public int GetX()
	{
		return this.x;
	}

	public int GetY()
	{
		return this.y;
	}

	/// <summary>
	/// GetId, SetId and Weight all read or write the heuristic field.
	/// </summary>
	public int GetId()
	{
		return this.heuristic;
	}

	public void SetId(int id)
	{
		this.heuristic = id;
	}

	public int Priority()
	{
		// Example: cost 7 and heuristic 5 give a priority of 12.
		return this.cost + this.heuristic;
	}

	public int Level()
	{
		return this.cost;
	}

	public int Weight()
	{
		return this.heuristic;
	}

	public void SetCost(int value)
	{
		this.cost = value;
	}

	public NodeState GetState()
	{
		return this.state;
	}

	public void SetState(NodeState value)
	{
		this.state = value;
	}

	public IRankable GetParent()
	{
		return this.parent;
	}

	public void SetParent(IRankable other)
	{
		this.parent = other;
	}

	/// <summary>
	/// These Apply overloads and the properties below are other names for the same fields.
	/// </summary>
	public void Apply(int value) { SetCost(value); }
	public void Apply(NodeState value) { SetState(value); }
	public void Apply(IRankable other) { SetParent(other); }
	public int G { set { this.cost = value; } }
	public NodeState Status { get { return this.state; } set { this.state = value; } }
	public IRankable Last { get { return this.parent; } set { this.parent = value; } }
	public int X { get { return this.x; } }
	public int Y { get { return this.y; } }

	/// <summary>
	/// Lower total first; on a tie the node nearer the target.
	/// </summary>
	public int CompareTo(IRankable other)
	{
		// Example: two nodes both total 12, with heuristics 5 and 3; the second has the lower
		// weight, so it comes first.
		int result = this.Priority().CompareTo(other.Priority());
		return (result != 0) ? result : this.Weight().CompareTo(other.Weight());
	}

	private int x;

	private int y;

	private int cost;

	private int heuristic;

	private NodeState state;

	private IRankable parent;
}

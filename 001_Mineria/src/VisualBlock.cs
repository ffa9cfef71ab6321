using System;
using Mineria.Data;
using Mineria.Network;

/// <summary>
/// A map sector the world map shows, and its fetch. Create takes the sector from the MapView
/// cache when it holds one, and asks the server for it when the copy is missing or stale.
/// </summary>
public sealed class VisualBlock : DisposableObject
{
	/// <summary>
	/// Seconds after which a sector is fetched again when it comes back into use.
	/// </summary>
	public const double RefreshSeconds = 60.0;

	private VisualBlock(MapSector block)
	{
		this.Block = block;
		this.idle = true;
	}

	public static VisualBlock Create(Continent continent, int x, int y)
	{
		MapSector sector = new MapSector();
		sector.SectorX = x;
		sector.SectorY = y;
		sector.Parent = continent;
		VisualBlock block = new VisualBlock(sector);
		DateTime fetched;
		MapSector cached = MapView.Find(sector.Key, out fetched);
		if (cached != null)
		{
			sector.Assign(cached);
			block.fetchedAt = fetched;
		}
		return block;
	}

	/// <summary>
	/// A block going back into use is fetched again when its data is older than RefreshSeconds.
	/// </summary>
	public void SetIdle(bool idle)
	{
		if (this.idle && !idle && !this.pending && (ServerClock.Now() - this.fetchedAt).TotalSeconds >= RefreshSeconds)
		{
			this.Fetch();
		}
		this.idle = idle;
	}

	public void AddCellHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		((INotifyCollectionChanged)this.Block.CellCache).CollectionChanged += handler;
	}

	public void RemoveCellHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		((INotifyCollectionChanged)this.Block.CellCache).CollectionChanged -= handler;
	}

	public void AddArmyHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		((INotifyCollectionChanged)this.Block.ArmyCache).CollectionChanged += handler;
	}

	public void RemoveArmyHandler(EventHandler<CollectionChangedEventArgs> handler)
	{
		((INotifyCollectionChanged)this.Block.ArmyCache).CollectionChanged -= handler;
	}

	private void Fetch()
	{
		this.pending = true;
		ChannelRequestType query = new ChannelRequestType();
		query.ContinentId = this.Block.Parent.ID;
		query.X = this.Block.SectorX;
		query.Y = this.Block.SectorY;
		new MapSectorRequest().SendOnChannel(query, this.Block.Parent.ffu).SetMainThreadHandler(this.OnSectorReceived);
	}

	/// <summary>
	/// A reply for another sector, or one that arrives after dispose, is dropped.
	/// </summary>
	private void OnSectorReceived(MapSectorResponse response, Message message)
	{
		this.pending = false;
		if (!this.IsDisposed && BaseResponse.SUCCESS(response) && response.Sector != null)
		{
			this.fetchedAt = ServerClock.Now();
			this.Block.Assign(response.Sector);
			MapView.Store(this.Block, this.fetchedAt);
		}
	}

	/// <summary>
	/// The sector is kept as the pushes (701) have left it, for the next block of its place.
	/// </summary>
	protected override void _DisposeInternal()
	{
		if (this.fetchedAt != DateTime.MinValue)
		{
			MapView.Store(this.Block, this.fetchedAt);
		}
		ReferenceUtil.DestroyAndClear<MapSector>(ref this.Block);
	}

	public MapSector Block;

	private bool idle;

	private bool pending;

	private DateTime fetchedAt = DateTime.MinValue;
}

/// <summary>
/// Asks for one map sector: ContinentId and the sector's X and Y (in 32-cell units).
/// </summary>
public sealed class MapSectorRequest : RequestBase<ChannelRequestType, MapSectorResponse>
{
	public MapSectorRequest() : base(416, string.Empty)
	{
		this.SetShowErrors(false);
	}
}

public sealed class MapSectorResponse : BaseResponse
{
	[fastJSON.SerializedName("A")]
	public MapSector Sector;
}

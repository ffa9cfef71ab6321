/*
 * Keeps one shared record of which map cells and armies fall inside the current view rectangle and
 * publishes both sets as observable dictionaries. RefreshView runs three steps in order: rebuild
 * the visible continents, which activates or deactivates them and disposes blocks of continents
 * that drop out; rebuild the army set from 32-unit sectors plus marching armies; then rebuild the
 * cell set from sectors plus generated marker cells. Sector blocks are created on demand, and
 * their change events update the two sets piece by piece between full rebuilds. OnUpdate runs
 * every frame and re-merges marching armies. The FindCellAt family resolves a point to a cell and
 * the army under it for selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

/// <summary>
/// Lazily created singleton, registered with UpdateManager so OnUpdate runs every frame.
/// </summary>
public sealed class MapViewCache: ObservableEntity, IUpdatable
{
	// Fields
	private Dictionary<string, VisualBlock> blocks;
	/// <summary>
	/// Holds every continent whose bounding box overlaps the view, plus the main city's continent;
	/// rebuilt by UpdateVisibleContinents and read by the army merge and all marker builders.
	/// </summary>
	private List<Continent> visibleContinents;
	/// <summary>
	/// Keyed by cell key; Assign replaces the whole content on a full refresh, while the AddRange
	/// and RemoveRange calls apply block events.
	/// </summary>
	private ObservableDictionary<string, MapCell> cellsInView;
	/// <summary>
	/// Keyed by ArmyID and locked during rebuilds and merges, because OnUpdate and block events
	/// both change it.
	/// </summary>
	private ObservableDictionary<string, SH.Model.Army> armiesInView;
	/// <summary>
	/// When false, army refreshes, merges and army events are skipped; cells keep refreshing.
	/// </summary>
	private bool isEnabled;
	private MapCell selectedMapCell;
	/// <summary>
	/// In global map coordinates, where a continent's origin is its column or row times the
	/// continent width or height.
	/// </summary>
	private Rectangle viewRect;
	/// <summary>
	/// Its march marker is drawn even when the player does not own it.
	/// </summary>
	private SH.Model.Army trackingArmy;
	private static readonly object instanceLock = new object();
	private static MapViewCache instance = null;

	// Methods
	private MapViewCache()
	{
		this.isEnabled = true;
		this.blocks = new Dictionary<string, VisualBlock>();
		this.visibleContinents = new List<Continent>();
		this.cellsInView = new ObservableDictionary<string, MapCell>();
		this.armiesInView = new ObservableDictionary<string, SH.Model.Army>();
		// Must follow the collection allocations, because ResetViewArea clears visibleContinents,
		// cellsInView and armiesInView.
		this.ResetViewArea();
		// Paired with UnregisterCallback in _DisposeInternal.
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.Update);
	}


	/// <summary>
	/// A handler stays attached to the cell dictionary until the matching Unsubscribe call removes
	/// it.
	/// </summary>
	public void SubscribeCellChanges(EventHandler<CollectionChangedEventArgs> a)
	{
		this.cellsInView.CollectionChanged += a;
	}

	public void UnsubscribeCellChanges(EventHandler<CollectionChangedEventArgs> a)
	{
		this.cellsInView.CollectionChanged -= a;
	}

	public void SubscribeArmyChanges(EventHandler<CollectionChangedEventArgs> a)
	{
		this.armiesInView.CollectionChanged += a;
	}

	public void UnsubscribeArmyChanges(EventHandler<CollectionChangedEventArgs> a)
	{
		this.armiesInView.CollectionChanged -= a;
	}


	// Properties
	public static MapViewCache Instance
	{
		get
		{
			// Double-checked locking: the unlocked test skips the lock once the instance exists,
			// and the locked test stops two threads from both constructing it. The first access
			// runs the constructor, which reads ContinentRegistry.Current and Continent.Current,
			// so both must be set up by then.
			if (instance == null) {
				lock (instanceLock) {
					if (instance == null) {
						instance = new MapViewCache();
					}
				}
			}
			return instance;
		}
	}

	// Methods
	public static void ReleaseInstance()
	{
		// Uses the same lock as Instance, so a release cannot interleave with a creation; the next
		// Instance access builds a new cache.
		lock (instanceLock) {
			if (instance != null) {
				ReferenceUtil.DestroyAndClear(ref instance);
			}
		}
	}


	/// <summary>
	/// The setter acts only on a real change. Enabling runs the RefreshView steps; disabling
	/// empties the army set but leaves the cells in view.
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			if (isEnabled != value) {
				isEnabled = value;
				if (isEnabled) {
					UpdateVisibleContinents();
					RefreshArmies();
					RefreshCells();
				} else {
					armiesInView.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Highlight is cleared on the old cell's army before the swap and set on the new one after it;
	/// reversing the order would leave the old army marked selected.
	/// </summary>
	public MapCell SelectedMapCell
	{
		get
		{
			return selectedMapCell;
		}
		set
		{
			SetSelectedArmyHighlight(false);
			this._SetProperty<MapCell>(StringTable.Get2(1990671693), ref selectedMapCell, value);
			SetSelectedArmyHighlight(true);
		}
	}

	/// <summary>
	/// Every assignment triggers a full refresh, even for an equal rectangle, and the change notice
	/// fires only after the collections are rebuilt, so listeners read the new contents.
	/// </summary>
	public Rectangle ViewRect
	{
		get
		{
			return viewRect;
		}
		set
		{
			viewRect = value;
			RefreshView();
			_NotifyPropertyChanged(StringTable.Get2(1990698203));
		}
	}

	/// <summary>
	/// Only cells are rebuilt, because the tracked army changes which march markers AddMarchCells
	/// emits, not which armies are in view.
	/// </summary>
	public SH.Model.Army TrackingArmy
	{
		get
		{
			return trackingArmy;
		}
		set
		{
			if (trackingArmy != value) {
				trackingArmy = value;
				RefreshCells();
			}
		}
	}

	public ICollection<MapCell> MapCellsInView
	{
		get
		{
			return cellsInView.Values;
		}
	}

	public ICollection<SH.Model.Army> ArmiesInView
	{
		get
		{
			return armiesInView.Values;
		}
	}

	/// <summary>
	/// The per-frame merge lets marching armies enter and leave the view without a full refresh;
	/// the lock keeps it apart from RefreshArmies and block events.
	/// </summary>
	public void OnUpdate()
	{
		lock (armiesInView) {
			MergeMarchingArmies(armiesInView);
		}
		if (!Player.Current.Continent.IsTutorial) {
			Player.Current.Report.Tick();
		}
	}

	/// <summary>
	/// Continents come first because the army merge and every marker builder iterate
	/// visibleContinents.
	/// </summary>
	public void RefreshView()
	{
		UpdateVisibleContinents();
		RefreshArmies();
		RefreshCells();
	}

	/// <summary>
	/// Activates only the main city's continent, with Activate(true), then drops all blocks and
	/// in-view sets. viewRect is kept, so the next RefreshView rebuilds from scratch.
	/// </summary>
	public void ApplyContinentFocus()
	{
		for (int i = 0; i < ContinentRegistry.Current.Continents.Length; i++) {
			if (ContinentRegistry.Current.Continents[i].ID == Player.Current.MainCity.Continent.ID) {
				ContinentRegistry.Current.Continents[i].Activate(true);
			} else {
				ContinentRegistry.Current.Continents[i].Deactivate();
			}
		}
		ClearCache();
	}

	/// <summary>
	/// Handlers are detached before each block is disposed. Removing through a new delegate works
	/// because C# delegates compare equal by target and method.
	/// </summary>
	private void ClearCache()
	{
		lock (blocks) {
			foreach (VisualBlock block in blocks.Values) {
				block.RemoveCellHandler(new EventHandler<CollectionChangedEventArgs>(OnCellsChanged));
				block.RemoveArmyHandler(new EventHandler<CollectionChangedEventArgs>(OnArmiesChanged));
				block.Dispose();
			}
			blocks.Clear();
		}
		visibleContinents.Clear();
		cellsInView.Clear();
		armiesInView.Clear();
	}

	/// <summary>
	/// Sets only X and Y, leaving the other rectangle values as the initializer gives them. With a
	/// ContinentWidth of 1024 and column 2, X becomes 2048. The field is written directly, so no
	/// refresh or change notice happens, and the blocks are kept.
	/// </summary>
	public void ResetViewArea()
	{
		MapViewCache manager = this;
		manager.viewRect = new Rectangle { X = ContinentRegistry.Current.ContinentWidth * Continent.Current.Column, Y = ContinentRegistry.Current.ContinentHeight * Continent.Current.Row };
		visibleContinents.Clear();
		cellsInView.Clear();
		armiesInView.Clear();
	}

	/// <summary>
	/// Passing the army as a hint makes FindArmyForCell return that army instead of the nearest
	/// one.
	/// </summary>
	public void SelectArmy(SH.Model.Army a)
	{
		SelectedMapCell = FindCellAt(a.CurrentDisplayLocation, a);
	}

	public void SelectCellAt(Vector2 a)
	{
		SelectedMapCell = FindCellAt(a);
	}

	public MapCell FindCellAt(Vector2 a)
	{
		return FindCellAt(a, null);
	}

	/// <summary>
	/// Takes a global point and returns null when no continent lies there. Otherwise LookupCell
	/// always yields a cell, real or a placeholder. A marching army gets a fresh placeholder cell
	/// so the selection follows the army, not the ground beneath it. A type 8 cell never carries an
	/// army. The Army and Lord writes change the cached cell object itself when LookupCell returned
	/// one from cellsInView.
	/// </summary>
	private MapCell FindCellAt(Vector2 a, SH.Model.Army b)
	{
		MapCell info = null;
		Continent continent = ContinentRegistry.Current.FindContinentAt((int)a.x, (int)a.y);
		if (continent != null) {
			Vector2 vector = continent.ToLocal(a);
			info = LookupCell(continent, vector);
			b = FindArmyForCell(info, continent, vector, b);
			if ((b != null) && b.IsMarching) {
				info = MapCell.Create(0, (int)vector.x, (int)vector.y, 1, continent.ID);
				info.Army = b;
			} else if (info.Type == 8) {
				info.Army = null;
			} else {
				info.Army = b;
			}
			if ((info.Army != null) && (info.Lord == null)) {
				info.Lord = info.Army.Lord;
			}
		}
		return info;
	}

	/// <summary>
	/// Scans the 3x3 block around the cell, the cell included, and stops at the first type 1 cell
	/// whose CityID differs from the main city's. Only cells in view are seen, since lookups go
	/// through LookupCell.
	/// </summary>
	public bool HasNoEnemyCityNearby(MapCell cell)
	{
		bool field_Sibling = true;
		for (int i = -1; (i <= 1) && (field_Sibling != false); i++) {
			for (int j = -1; (j <= 1) && (field_Sibling != false); j++) {
				MapCell cell2 = Instance.FindCellInContinent(cell.Continent, new Vector2((float)(cell.X + i), (float)(cell.Y + j)));
				if (((cell2 != null) && (cell2.Type == 1)) && (cell2.CityID != Player.Current.MainCity.CityID)) {
					field_Sibling = false;
				}
			}
		}
		return field_Sibling;
	}

	/// <summary>
	/// Takes continent-local coordinates and yields a placeholder cell when no in-view cell covers
	/// the point.
	/// </summary>
	public MapCell FindCellInContinent(Continent a, Vector2 b)
	{
		return LookupCell(a, b);
	}

	/// <summary>
	/// b is continent-local. A point outside the bounding box is not free; for a width of 100, x =
	/// 100 fails. Inside the box, a covering cell or a stationary army on the same integer tile
	/// blocks the point only when the current player does not own it. Only in-view data is checked.
	/// </summary>
	public bool IsLocationFree(Continent a, Vector2 b)
	{
		bool field_Sibling = (((0f <= b.x) && (b.x < a.BoundingBox.Width)) && (0f <= b.y)) && (b.y < a.BoundingBox.Height);
		if (field_Sibling) {
			foreach (MapCell cell in MapCellsInView) {
				if (((cell.Continent.ID == a.ID) && cell.Contains(b)) && (!cell.IsOwnedBy(Player.Current))) {
					field_Sibling = false;
					break;
				}
			}
		}
		if (field_Sibling) {
			foreach (SH.Model.Army army in ArmiesInView) {
				MapPoint currentMapPoint = army.CurrentMapPoint;
				if (((((currentMapPoint.locator.ID == a.ID) && !army.IsMarching) && ((int)b.x == (int)currentMapPoint.X)) && ((int)b.y == (int)currentMapPoint.Y)) && (!army.IsOwnedBy(Player.Current))) {
					field_Sibling = false;
					break;
				}
			}
		}
		return field_Sibling;
	}

	/// <summary>
	/// Only state 0 armies are checked. The cell comes from CurrentLocation, not the display
	/// location, and a location outside every continent counts as not under attack.
	/// </summary>
	public bool IsArmyUnderAttack(SH.Model.Army a)
	{
		bool field_Sibling = false;
		if (a.State == 0) {
			MapCell cell = FindCellAt(a.CurrentLocation);
			if (cell != null) {
				field_Sibling = cell.IsUnderAttack;
			}
		}
		return field_Sibling;
	}

	private void SetSelectedArmyHighlight(bool d)
	{
		if ((selectedMapCell != null) && (selectedMapCell.Army != null)) {
			selectedMapCell.Army.IsSelected = d;
		}
	}

	/// <summary>
	/// a is the best army so far and b the candidate. b counts only if its selection point is on
	/// continent r within Chebyshev distance 0.5 of w. Armies owned by the cell's lord beat other
	/// armies; within the same group the closer wins, and a tie keeps a. For example, with w at
	/// (10,10), an unowned a at (10.4,10) loses to an owned b at (10.5,10.5), even though b is
	/// farther away.
	/// </summary>
	private SH.Model.Army PickCloserArmy(SH.Model.Army a, SH.Model.Army b, MapCell g, Continent r, Vector2 w)
	{
		MapPoint selectionMapPoint = b.SelectionMapPoint;
		if (((selectionMapPoint.locator.ID == r.ID) && (MathUtils.ChebyshevDistance(w, (Vector2)(PointF)selectionMapPoint) <= 0.5f))) {
			if (a == null) {
				a = b;
			} else if (b.IsOwnedBy(g.Lord)) {
				if (a.IsOwnedBy(g.Lord)) {
					if (MathUtils.ChebyshevDistance(w, (Vector2)(PointF)selectionMapPoint) < MathUtils.ChebyshevDistance(w, (Vector2)(PointF)a.SelectionMapPoint)) {
						a = b;
					}
				} else {
					a = b;
				}
			} else if (!a.IsOwnedBy(g.Lord) && (MathUtils.ChebyshevDistance(w, (Vector2)(PointF)selectionMapPoint) < MathUtils.ChebyshevDistance(w, (Vector2)(PointF)a.SelectionMapPoint))) {
				a = b;
			}
		}
		return a;
	}

	/// <summary>
	/// A hint army is swapped for the instance with the same ArmyID in view or in the report, with
	/// no distance check. Without a hint, or when neither holds that ID, in-view armies are scanned
	/// with PickCloserArmy, and report armies only if that scan finds nothing.
	/// </summary>
	private SH.Model.Army FindArmyForCell(MapCell a, Continent b, Vector2 a2, SH.Model.Army b2)
	{
		SH.Model.Army army = null;
		if (b2 != null) {
			if (armiesInView.ContainsKey(b2.ArmyID)) {
				army = armiesInView[b2.ArmyID];
			} else {
				foreach (SH.Model.Army reported in Player.Current.Report.Armies) {
					if (reported.ArmyID == b2.ArmyID) {
						army = reported;
						break;
					}
				}
			}
		}
		if (army == null) {
			foreach (SH.Model.Army a3 in ArmiesInView) {
				army = PickCloserArmy(army, a3, a, b, a2);
			}
			if (army == null) {
				foreach (SH.Model.Army item in Player.Current.Report.Armies) {
					army = PickCloserArmy(army, item, a, b, a2);
				}
			}
		}
		return army;
	}

	/// <summary>
	/// Among selectable in-view cells covering the point, the first non-terrain cell wins and ends
	/// the scan. A terrain match stands only if nothing else matches, and later terrain matches
	/// replace earlier ones. The placeholder made on no match is not stored in cellsInView.
	/// </summary>
	private MapCell LookupCell(Continent a, Vector2 b)
	{
		MapCell c = null;
		foreach (MapCell cell2 in MapCellsInView) {
			if (((cell2.Continent.ID == a.ID) && cell2.Contains(b)) && cell2.Info.IsSelectable) {
				if (c != null) {
					if (c.Info.IsTerrain) {
						c = cell2;
					}
				} else {
					c = cell2;
				}
				if (!c.Info.IsTerrain) {
					break;
				}
			}
		}
		if (c == null) {
			c = MapCell.Create(0, (int)b.x, (int)b.y, 1, a.ID);
		}
		return c;
	}

	/// <summary>
	/// Re-files the army within its own continent, using the same state rules as a move.
	/// </summary>
	public void RefreshArmyContinent(SH.Model.Army a)
	{
		MoveArmyToContinent(a, a.Continent.ID);
	}

	/// <summary>
	/// The sector comes from the army's Affected point on its current continent, and only a loaded
	/// block is found. States 1, 2, 4, 5 and 6 leave the sector cache and stay in the target's
	/// MarchingArmies only if the target is affected. State 3 leaves both, with a deferred reselect
	/// when its target is type 1. State 0 stays in the sector cache. A move within the same
	/// continent also updates every other affected continent, then armies, cells and the report are
	/// refreshed.
	/// </summary>
	public void MoveArmyToContinent(SH.Model.Army a, string b)
	{
		MapSector sector;
		Continent targetContinent;
		Continent continent = a.Continent;
		targetContinent = ContinentRegistry.Current.GetContinent(b);
		if ((continent != null) && (targetContinent != null)) {
			sector = null;
			if (a.Affected != null) {
				sector = FindSector(continent, (int)a.Affected.X, (int)a.Affected.Y);
			}
			armiesInView.Remove(a.ArmyID);
			switch (a.State) {
			case 1:
			case 2:
			case 4:
			case 5:
			case 6:
				if (sector != null) {
					sector.ArmyCache.RemoveItem(a);
				}
				if (a.AffectedContinents.Contains(targetContinent)) {
					targetContinent.MarchingArmies.UpdateItem(a);
				} else {
					targetContinent.MarchingArmies.RemoveItem(a);
				}
				break;

			case 3:
				if (sector != null) {
					sector.ArmyCache.RemoveItem(a);
				}
				targetContinent.MarchingArmies.RemoveItem(a);
				if ((a.Target != null) && (a.Target.Type == 1)) {
					ReselectArmy(a);
				}
				break;

			case 0:
				if (sector != null) {
					sector.ArmyCache.UpdateItem(a);
				}
				targetContinent.MarchingArmies.RemoveItem(a);
				break;
			}
			if (continent.ID == b) {
				foreach (Continent continent2 in a.AffectedContinents) {
					if (continent2.ID != continent.ID) {
						switch (a.State) {
						case 1:
						case 2:
						case 4:
						case 5:
						case 6:
							continent2.MarchingArmies.UpdateItem(a);
							break;

						default:
							continent2.MarchingArmies.RemoveItem(a);
							break;
						}
					}
				}
			}
			RefreshArmies();
			RefreshCells();
			Player.Current.Report.Invalidate();
		}
	}

	/// <summary>
	/// Works only if the cell's sector block is loaded; otherwise nothing is stored. ChangeType is
	/// stamped only when the cell overlaps the view. Codes 1 and 2 upsert into the sector cache.
	/// Code 3 copies ChangeType onto the cached item with the same ItemID, then removes it. Other
	/// codes only stamp ChangeType.
	/// </summary>
	public void UpdateCellState(MapCell a, int b)
	{
		Continent item = a.Continent;
		if (item != null) {
			MapSector sector = FindSector(item, a.X, a.Y);
			if (sector != null) {
				if (ViewRect.IsOverlapped(a.MapBoundingBox)) {
					a.ChangeType = b;
				}
				switch (b) {
				case 1:
				case 2:
					sector.CellCache.UpdateItem(a);
					break;

				case 3:
					MapCell cached = sector.CellCache[a.ItemID];
					if (cached != null) {
						cached.ChangeType = a.ChangeType;
					}
					sector.CellCache.RemoveItem(a);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Converts the global point to local coordinates and returns null outside every continent. The
	/// suffix r lets several cells share a tile under different IDs.
	/// </summary>
	private MapCell CreateCell(Vector2 a, int b, int g, string r)
	{
		MapCell cell = null;
		Continent continent = ContinentRegistry.Current.FindContinentAt((int)a.x, (int)a.y);
		if (continent != null) {
			Vector2 vector = continent.ToLocal(a);
			cell = MapCell.Create(b, (int)vector.x, (int)vector.y, 1, continent.ID);
			cell.MapCellID += r;
			cell.Level = g;
			cell.LastUpdate = DateTime.Now;
		}
		return cell;
	}

	/// <summary>
	/// Goes through the code 1 path, so it is stored only if the sector block is loaded.
	/// </summary>
	public void AddCell(Vector2 a, int b, int g, string r)
	{
		MapCell a2 = CreateCell(a, b, g, r);
		if (a2 != null) {
			UpdateCellState(a2, 1);
		}
	}

	/// <summary>
	/// LastUpdate is set one second ahead, and the cell takes the code 3 path of UpdateCellState.
	/// </summary>
	public void AddTimedCell(Vector2 a, int b, int g, string r)
	{
		MapCell c = CreateCell(a, b, g, r);
		if (c != null) {
			c.LastUpdate = System.DateTime.Now.AddSeconds(1);
			UpdateCellState(c, 3);
		}
	}

	/// <summary>
	/// Unregisters first so OnUpdate cannot run on torn-down state. ClearCache runs before the
	/// dictionaries are destroyed because it calls Clear on them.
	/// </summary>
	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.Update);
		ClearCache();
		ReferenceUtil.DestroyAndClear(ref this.armiesInView);
		ReferenceUtil.DestroyAndClear(ref this.cellsInView);
		base._DisposeInternal();
	}

	/// <summary>
	/// Each mark's Category and Rank are used as local coordinates on the continent whose ID is the
	/// mark's Sender. A mark inside the view becomes a type 15 cell with level Type + 1. The mark
	/// Id in the key separates marks on one tile; a repeated key makes Add throw.
	/// </summary>
	private void AddMarkCells(Dictionary<string, MapCell> a)
	{
		int num;
		for (num = 0; num < Player.Current.Marks.Items.Count; num++) {
			MailMessage mark = Player.Current.Marks.Items[num];
			Continent continent = ContinentRegistry.Current.GetContinent(mark.Sender);
			if ((continent != null) && this.viewRect.Contains(continent.ToGlobal(new Vector2((float)mark.Category, (float)mark.Rank)))) {
				MapCell cell = MapCell.Create(15, mark.Category, mark.Rank, mark.Type + 1, mark.Sender);
				cell.MapCellID += string.Format(StringTable.Get2(1990686683), mark.Id);
				a.Add(cell.MapCellID, cell);
			}
		}
	}

	/// <summary>
	/// (x, y) is global and is converted to local for the type 12 marker. The level l, also
	/// appended to the ID, is 4 or 1 for element region edges, 6 or 8 for continent column edges,
	/// and 7 or 5 for continent row edges.
	/// </summary>
	private void AddBorderCell(Dictionary<string, MapCell> dic, Continent c, long x, long y, int l)
	{
		var pt = c.ToLocal(new Vector2(x, y));
		var cell = MapCell.Create(12, (int)pt.x, (int)pt.y, l, c.ID);
		cell.MapCellID += string.Format(StringTable.Get2(1990686699), l);
		dic.Add(cell.Key, cell);
	}

	/// <summary>
	/// rect is continent-local, and an empty rect is skipped. For the vertical edge, a rect
	/// starting at 0 draws its right side, otherwise its left. The edge must lie strictly inside
	/// the view horizontally, and its span must cross the view's top or bottom. The span is
	/// clipped, its start is rounded to a multiple of 4, and a marker is placed every 4 units. For
	/// a span of 0..100 in a view from 10 to 50, markers fall at 8, 12, ..., 48.
	/// </summary>
	private void AddRegionBorderCells(Dictionary<string, MapCell> dic, Continent c, Rectangle rect)
	{
		if ((rect.Width > 0L) && (rect.Height > 0L)) {
			long y;
			long num2;
			long num3;
			long num4;
			long num5;
			long num6;
			long num7;
			long num8;
			if (rect.Left == 0L) {
				if ((ViewRect.Left < (c.BoundingBox.X + rect.Right)) && (c.BoundingBox.X + rect.Right < ViewRect.Right)) {
					long num = c.BoundingBox.X + rect.Right;
					y = c.BoundingBox.Y + rect.Top;
					num5 = c.BoundingBox.Y + rect.Bottom;
					if (((y < ViewRect.Top) && (ViewRect.Top < num5)) || ((y < ViewRect.Bottom) && (ViewRect.Bottom < num5))) {
						y = Math.Max(y, ViewRect.Top);
						num5 = Math.Min(num5, ViewRect.Bottom);
						y = (y / 4L) * 4L;
						while (y < num5) {
							this.AddBorderCell(dic, c, num, y, 4);
							y += 4L;
						}
					}
				}
			} else if ((ViewRect.Left < (c.BoundingBox.X + rect.Left)) && (c.BoundingBox.X + rect.Left < ViewRect.Right)) {
				long num9 = c.BoundingBox.X + rect.Left;
				num2 = c.BoundingBox.Y + rect.Top;
				num6 = c.BoundingBox.Y + rect.Bottom;
				if (((num2 < ViewRect.Top) && (ViewRect.Top < num6)) || ((num2 < ViewRect.Bottom) && (ViewRect.Bottom < num6))) {
					num2 = Math.Max(num2, ViewRect.Top);
					num6 = Math.Min(num6, ViewRect.Bottom);
					num2 = (num2 / 4L) * 4L;
					while (num2 < num6) {
						this.AddBorderCell(dic, c, num9, num2, 4);
						num2 += 4L;
					}
				}
			}
			// The horizontal edge follows the same rules with the axes swapped: a rect at top 0
			// draws its bottom side, otherwise its top.
			if (rect.Top == 0L) {
				if ((ViewRect.Top < (c.BoundingBox.Y + rect.Bottom)) && (c.BoundingBox.Y + rect.Bottom < ViewRect.Bottom)) {
					long num10 = c.BoundingBox.Y + rect.Bottom;
					num3 = c.BoundingBox.X + rect.Left;
					num7 = c.BoundingBox.X + rect.Right;
					if (((num3 < ViewRect.Left) && (ViewRect.Left < num7)) || ((num3 < ViewRect.Right) && (ViewRect.Right < num7))) {
						num3 = Math.Max(num3, ViewRect.Left);
						num7 = Math.Min(num7, ViewRect.Right);
						num3 = (num3 / 4L) * 4L;
						while (num3 < num7) {
							this.AddBorderCell(dic, c, num3, num10, 1);
							num3 += 4L;
						}
					}
				}
			} else if ((ViewRect.Top < (c.BoundingBox.Y + rect.Top)) && (c.BoundingBox.Y + rect.Top < ViewRect.Bottom)) {
				long num11 = c.BoundingBox.Y + rect.Top;
				num4 = c.BoundingBox.X + rect.Left;
				num8 = c.BoundingBox.X + rect.Right;
				if (((num4 < ViewRect.Left) && (ViewRect.Left < num8)) || ((num4 < ViewRect.Right) && (ViewRect.Right < num8))) {
					num4 = Math.Max(num4, ViewRect.Left);
					num8 = Math.Min(num8, ViewRect.Right);
					num4 = (num4 / 4L) * 4L;
					while (num4 < num8) {
						this.AddBorderCell(dic, c, num4, num11, 1);
						num4 += 4L;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only non-system visible continents that have element regions get the four region outlines.
	/// </summary>
	private void AddElementBorderCells(Dictionary<string, MapCell> a)
	{
		for (int i = 0; i < visibleContinents.Count; i++) {
			if ((visibleContinents[i].ElementRegions != null) && !visibleContinents[i].IsSystemContinent) {
				AddRegionBorderCells(a, visibleContinents[i], visibleContinents[i].ElementRegions.Air);
				AddRegionBorderCells(a, visibleContinents[i], visibleContinents[i].ElementRegions.Fire);
				AddRegionBorderCells(a, visibleContinents[i], visibleContinents[i].ElementRegions.Water);
				AddRegionBorderCells(a, visibleContinents[i], visibleContinents[i].ElementRegions.Earth);
			}
		}
	}

	/// <summary>
	/// Runs when the view crosses a continent column boundary. The second test catches a view
	/// straddling 0, which integer division, truncating toward zero, would miss. With a width of
	/// 1000, Left 900 and Right 1100, x is 999, and a marker goes every 4 units down the view. It
	/// is type 6 if a continent holds x, otherwise type 8 on the continent at x + 1.
	/// </summary>
	private void AddContinentEdgeCells(Dictionary<string, MapCell> a)
	{
		int num;
		if ((ViewRect.Right / ContinentRegistry.Current.ContinentWidth > (ViewRect.Left / ContinentRegistry.Current.ContinentWidth)) || ((ViewRect.Right > 0L) && (ViewRect.Left < 0L))) {
			int x = (int)(ViewRect.Right / ContinentRegistry.Current.ContinentWidth) * ContinentRegistry.Current.ContinentWidth - 1;
			for (num = ((int)(ViewRect.Top / 4L)) * 4; num < ViewRect.Bottom; num += 4) {
				Continent continent = ContinentRegistry.Current.FindContinentAt(x, num);
				if (continent != null) {
					if (!continent.IsSystemContinent) {
						AddBorderCell(a, continent, x, num, 6);
					}
				} else {
					continent = ContinentRegistry.Current.FindContinentAt(x + 1, num);
					if ((continent != null) && !continent.IsSystemContinent) {
						AddBorderCell(a, continent, x + 1, num, 8);
					}
				}
			}
		}
		// The same rule applies to rows, giving type 7 on the upper continent or type 5 on the one
		// below.
		if ((ViewRect.Bottom / ContinentRegistry.Current.ContinentHeight > (ViewRect.Top / ContinentRegistry.Current.ContinentHeight)) || ((ViewRect.Bottom > 0L) && (ViewRect.Top < 0L))) {
			int y = (int)(ViewRect.Bottom / ContinentRegistry.Current.ContinentHeight) * ContinentRegistry.Current.ContinentHeight - 1;
			for (num = ((int)(ViewRect.Left / 4L)) * 4; num < ViewRect.Right; num += 4) {
				Continent continent2 = ContinentRegistry.Current.FindContinentAt(num, y);
				if (continent2 != null) {
					if (!continent2.IsSystemContinent) {
						AddBorderCell(a, continent2, num, y, 7);
					}
				} else {
					continent2 = ContinentRegistry.Current.FindContinentAt(num, y + 1);
					if ((continent2 != null) && !continent2.IsSystemContinent) {
						AddBorderCell(a, continent2, num, y + 1, 5);
					}
				}
			}
		}
	}

	/// <summary>
	/// The set ensures one march marker per army, taken from the first visible continent that lists
	/// it.
	/// </summary>
	private void AddMarchCells(Dictionary<string, MapCell> a)
	{
		HashSet<string> set = new HashSet<string>();
		for (int i = 0; i < visibleContinents.Count; i++) {
			foreach (SH.Model.Army army in visibleContinents[i].MarchingArmies.Items) {
				if (!set.Contains(army.ArmyID)) {
					// Armies owned by the player, and the tracked army, get a level 1 marker at
					// their source whether or not it is in view.
					if (army.IsOwnedBy(Player.Current) || (army == trackingArmy)) {
						MapCell cell = MapCell.Create(13, army.Source.X, army.Source.Y, 1, visibleContinents[i].ID);
						// The army and LastUpdate ticks in the ID give each march its own key and a
						// changed march a new one, so its old marker is replaced; they follow the
						// formatted part too, which the stand-in string table leaves without them.
						cell.MapCellID += string.Format(StringTable.Get2(1990686719), army.ArmyID, army.LastUpdate.Ticks) + "/" + army.ArmyID + "/" + army.LastUpdate.Ticks;
						cell.Army = army;
						a.Add(cell.MapCellID, cell);
						set.Add(army.ArmyID);
					} else if (viewRect.Contains(army.Source.MapLocation)) {
						if (viewRect.Contains(army.Target.MapLocation)) {
							MapCell info2 = MapCell.Create(13, army.Source.X, army.Source.Y, 1, visibleContinents[i].ID);
							info2.MapCellID += string.Format(StringTable.Get2(1990686719), army.ArmyID, army.LastUpdate.Ticks) + "/" + army.ArmyID + "/" + army.LastUpdate.Ticks;
							info2.Army = army;
							a.Add(info2.MapCellID, info2);
							set.Add(army.ArmyID);
						} else {
							MapCell info3 = MapCell.Create(13, army.Source.X, army.Source.Y, 2, visibleContinents[i].ID);
							info3.MapCellID += string.Format(StringTable.Get2(1990686719), army.ArmyID, army.LastUpdate.Ticks) + "/" + army.ArmyID + "/" + army.LastUpdate.Ticks;
							info3.Army = army;
							a.Add(info3.MapCellID, info3);
							set.Add(army.ArmyID);
						}
					} else if (viewRect.Contains(army.Target.MapLocation)) {
						MapCell info4 = MapCell.Create(13, army.Target.X, army.Target.Y, 3, visibleContinents[i].ID);
						info4.MapCellID += string.Format(StringTable.Get2(1990686719), army.ArmyID, army.LastUpdate.Ticks) + "/" + army.ArmyID + "/" + army.LastUpdate.Ticks;
						info4.Army = army;
						a.Add(info4.MapCellID, info4);
						set.Add(army.ArmyID);
					}
				}
			}
		}
	}

	/// <summary>
	/// The main city's continent stays active and listed even when off-screen. For a dropped
	/// continent, block keys are collected first and removed after the loop, since removing during
	/// the foreach would break the enumerator.
	/// </summary>
	private void UpdateVisibleContinents()
	{
		visibleContinents.Clear();
		for (int i = 0; i < ContinentRegistry.Current.Continents.Length; i++) {
			if (ContinentRegistry.Current.Continents[i].BoundingBox.IsOverlapped(ViewRect)) {
				ContinentRegistry.Current.Continents[i].Activate();
				visibleContinents.Add(ContinentRegistry.Current.Continents[i]);
			} else if (ContinentRegistry.Current.Continents[i].ID == Player.Current.MainCity.Continent.ID) {
				ContinentRegistry.Current.Continents[i].Activate();
				visibleContinents.Add(ContinentRegistry.Current.Continents[i]);
			} else {
				ContinentRegistry.Current.Continents[i].Deactivate();
				lock (blocks) {
					List<string> list = new List<string>();
					foreach (VisualBlock block in blocks.Values) {
						if (block.Block.Parent.ID == ContinentRegistry.Current.Continents[i].ID) {
							list.Add(block.Block.Key);
							block.RemoveCellHandler(new EventHandler<CollectionChangedEventArgs>(OnCellsChanged));
							block.RemoveArmyHandler(new EventHandler<CollectionChangedEventArgs>(OnArmiesChanged));
							block.Dispose();
						}
					}
					for (int j = 0; j < list.Count; j++) {
						blocks.Remove(list[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// a is the live armiesInView from OnUpdate or a fresh dictionary from RefreshArmies. Only
	/// marching armies are added or removed here, by display location; sector armies are never
	/// touched.
	/// </summary>
	private void MergeMarchingArmies(IDictionary<string, SH.Model.Army> a)
	{
		if (IsEnabled) {
			for (int i = 0; i < visibleContinents.Count; i++) {
				foreach (SH.Model.Army army in visibleContinents[i].MarchingArmies.Items) {
					if (viewRect.Contains(army.CurrentDisplayLocation)) {
						if (!a.ContainsKey(army.ArmyID)) {
							a.Add(army.ArmyID, army);
							SyncSelectedArmy(army);
						}
					} else if (a.ContainsKey(army.ArmyID)) {
						a.Remove(army.ArmyID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sector indices use 32-unit steps, with negative coordinates clamped to 0. A view with X 70
	/// and Width 60 covers columns 2 to 4, since 130 / 32 = 4, inclusive. GetOrCreateSector loads
	/// every such block. Everything is built in a new dictionary, then Assign swaps it in at once.
	/// This runs whatever IsEnabled is.
	/// </summary>
	private void RefreshCells()
	{
		Dictionary<string, MapCell> a;
		lock (cellsInView) {
			int x = (int)((Math.Max(0L, viewRect.X) / 32L));
			int y = (int)((Math.Max(0L, viewRect.Y) / 32L));
			int num3 = (int)((Math.Max(0L, viewRect.X + viewRect.Width) / 32L));
			int num4 = (int)((Math.Max(0L, viewRect.Y + viewRect.Height) / 32L));
			a = new Dictionary<string, MapCell>();
			for (int i = x; i <= num3; i++) {
				for (int j = y; j <= num4; j++) {
					MapSector y2 = GetOrCreateSector(i * 32, j * 32);
					if (y2 != null) {
						foreach (MapCell cell in y2.CellCache.Items) {
							// A big cell is also held by the sectors it reaches into; the first
							// sector holding it (its own, when in view) gives it.
							if (ViewRect.IsOverlapped(cell.MapBoundingBox) && !a.ContainsKey(cell.Key)) {
								a.Add(cell.Key, cell);
								MapViewCache.NotifyMainCityCell(cell);
							}
						}
					}
				}
			}
			// Markers are added after sector cells with plain Add, so a key already present makes
			// Add throw.
			AddMarkCells(a);
			AddContinentEdgeCells(a);
			AddElementBorderCells(a);
			AddMarchCells(a);
			cellsInView.Assign(a);
		}
	}

	/// <summary>
	/// Copies spy and attack state from the cell on the main city's tile onto MainCity, and ignores
	/// a null player, city or cell.
	/// </summary>
	public static void NotifyMainCityCell(MapCell a)
	{
		if (((Player.Current != null) && (Player.Current.MainCity != null)) && (((a != null) && (a.X == Player.Current.MainCity.X)) && ((a.Y == Player.Current.MainCity.Y) && (a.Continent.ID == Player.Current.MainCity.Continent.ID)))) {
			Player.Current.MainCity.LastSpy = a.LastSpy;
			Player.Current.MainCity.ApplyAttackState(a.AttackLock, a.Loot);
		}
	}

	/// <summary>
	/// When a new instance arrives with the selected army's ArmyID, the selection flag moves to it
	/// and the selected cell now points at it.
	/// </summary>
	private void SyncSelectedArmy(SH.Model.Army a)
	{
		if ((((selectedMapCell != null) && (selectedMapCell.Army != null)) && ((selectedMapCell.Army != a) && (selectedMapCell.Army.ArmyID == a.ArmyID)))) {
			a.IsSelected = selectedMapCell.Army.IsSelected;
			selectedMapCell.Army = a;
		}
	}

	/// <summary>
	/// Sector armies are kept when their display point is inside the view. Add throws if one ArmyID
	/// appears in two sectors. Marching armies are merged into the same dictionary before Assign,
	/// so listeners see a single replacement.
	/// </summary>
	private void RefreshArmies()
	{
		if (IsEnabled) {
			int num;
			int num2;
			lock (armiesInView) {
				int x = (int)((Math.Max(0L, viewRect.X) / 32L));
				int y = (int)((Math.Max(0L, viewRect.Y) / 32L));
				int num3 = (int)((Math.Max(0L, viewRect.X + viewRect.Width) / 32L));
				int num4 = (int)((Math.Max(0L, viewRect.Y + viewRect.Height) / 32L));
				Dictionary<string, SH.Model.Army> dictionary = new Dictionary<string, SH.Model.Army>();
				for (num = x; num <= num3; num++) {
					for (num2 = y; num2 <= num4; num2++) {
						MapSector z = GetOrCreateSector(num * 32, num2 * 32);
						if (z != null) {
							foreach (SH.Model.Army army in z.ArmyCache.Items) {
								if (ViewRect.Contains(army.CurrentDisplayLocation)) {
									dictionary.Add(army.ArmyID, army);
									SyncSelectedArmy(army);
								}
							}
						}
					}
				}
				this.MergeMarchingArmies(dictionary);
				armiesInView.Assign(dictionary);
			}
		}
	}

	/// <summary>
	/// Takes global coordinates; the in-continent sector index is (a mod width) / 32, so with width
	/// 1024, a = 2080 gives sector 1. Callers pass non-negative values, since C# % keeps the sign.
	/// Each request marks the block not idle, and the result is null outside every continent.
	/// </summary>
	private MapSector GetOrCreateSector(int a, int b)
	{
		VisualBlock block = null;
		Continent continent = ContinentRegistry.Current.FindContinentAt(a, b);
		if (continent != null) {
			int x = (a % ContinentRegistry.Current.ContinentWidth) / 0x20;
			int y = (b % ContinentRegistry.Current.ContinentHeight) / 0x20;
			string key = MapSector.FormatKey(continent, x, y);
			lock (blocks) {
				if (!blocks.TryGetValue(key, out block)) {
					block = VisualBlock.Create(continent, x, y);
					block.AddCellHandler(new EventHandler<CollectionChangedEventArgs>(OnCellsChanged));
					block.AddArmyHandler(new EventHandler<CollectionChangedEventArgs>(OnArmiesChanged));
					blocks.Add(key, block);
				}
			}
			block.SetIdle(false);
		}
		if (block != null) {
			return block.Block;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Takes local coordinates and only finds loaded blocks, never creating one. Negative
	/// coordinates give null.
	/// </summary>
	private MapSector FindSector(Continent a, int b, int g)
	{
		MapSector sector = null;
		if ((b >= 0) && (g >= 0)) {
			string key = MapSector.FormatKey(a, b / 0x20, g / 0x20);
			lock (blocks) {
				VisualBlock block2 = null;
				if (blocks.TryGetValue(key, out block2)) {
					sector = block2.Block;
				}
			}
		}
		return sector;
	}

	/// <summary>
	/// Ignored while disabled; actions other than Add and Remove are dropped.
	/// </summary>
	private void OnArmiesChanged(object a, CollectionChangedEventArgs b)
	{
		if (IsEnabled) {
			switch (b.Action) {
			case NotifyCollectionChangedAction.Add:
				AddArmies(b.NewItems as List<SH.Model.Army>);
				return;

			case NotifyCollectionChangedAction.Remove:
				RemoveArmies(b.OldItems as List<SH.Model.Army>);
				return;
			}
		}
	}

	/// <summary>
	/// Only armies whose display point is inside the view are added.
	/// </summary>
	private void AddArmies(List<SH.Model.Army> a)
	{
		lock (armiesInView) {
			Dictionary<string, SH.Model.Army> dictionary = new Dictionary<string, SH.Model.Army>();
			foreach (SH.Model.Army army in a) {
				if (ViewRect.Contains(army.CurrentDisplayLocation)) {
					dictionary.Add(army.ArmyID, army);
					SyncSelectedArmy(army);
				}
			}
			armiesInView.AddRange(dictionary);
		}
	}

	/// <summary>
	/// Removal is by ArmyID, whatever the army's position.
	/// </summary>
	private void RemoveArmies(List<SH.Model.Army> a)
	{
		lock (armiesInView) {
			List<string> list = new List<string>();
			foreach (SH.Model.Army army in a) {
				list.Add(army.ArmyID);
			}
			armiesInView.RemoveRange(list);
		}
	}

	/// <summary>
	/// Not gated by IsEnabled. Replace only rechecks the selection.
	/// </summary>
	private void OnCellsChanged(object a, CollectionChangedEventArgs b)
	{
		switch (b.Action) {
		case NotifyCollectionChangedAction.Add:
			AddCells(b.NewItems as List<MapCell>);
			break;

		case NotifyCollectionChangedAction.Replace:
			CheckSelectionForCells(b.NewItems as List<MapCell>);
			break;

		case NotifyCollectionChangedAction.Remove:
			RemoveCells(b.OldItems as List<MapCell>);
			break;
		}
	}

	/// <summary>
	/// Cells outside the view are not added, but every incoming cell still goes through the
	/// selection check.
	/// </summary>
	private void AddCells(List<MapCell> a)
	{
		lock (cellsInView) {
			Dictionary<string, MapCell> dictionary = new Dictionary<string, MapCell>();
			foreach (MapCell cell in a) {
				if (ViewRect.IsOverlapped(cell.MapBoundingBox)) {
					dictionary.Add(cell.Key, cell);
				}
			}
			cellsInView.AddRange(dictionary);
		}
		CheckSelectionForCells(a);
	}

	private void RemoveCells(List<MapCell> a)
	{
		lock (cellsInView) {
			List<string> list = new List<string>();
			foreach (MapCell cell in a) {
				list.Add(cell.Key);
			}
			cellsInView.RemoveRange(list);
		}
		CheckSelectionForCells(a);
	}

	/// <summary>
	/// Each changed cell location may schedule a deferred selection check.
	/// </summary>
	private void CheckSelectionForCells(List<MapCell> a)
	{
		for (int i = 0; i < a.Count; i++) {
			ClearSelectionIfEmpty(a[i].MapLocation);
		}
	}

	/// <summary>
	/// Reselection is deferred through BeginInvoke and uses the army's display location at run
	/// time.
	/// </summary>
	private void ReselectArmy(SH.Model.Army a)
	{
		if (((selectedMapCell != null) && (selectedMapCell.Army != null)) && (selectedMapCell.Army.ArmyID == a.ArmyID)) {
			UpdateManager.BeginInvoke(() =>
				{
					SelectCellAt(a.CurrentDisplayLocation);
				});
		}
	}

	/// <summary>
	/// The delayed check reads Instance again when it runs, and clears the selection only if the
	/// selected cell then has no army.
	/// </summary>
	private void ClearSelectionIfEmpty(Vector2 a)
	{
		if ((selectedMapCell != null) && (selectedMapCell.MapLocation == a)) {
			UpdateManager.BeginInvoke(() =>
				{
					if ((MapViewCache.Instance.SelectedMapCell != null) && (MapViewCache.Instance.SelectedMapCell.Army == null)) {
						MapViewCache.Instance.SelectedMapCell = null;
					}
				}, 0.5f);
		}
	}
}

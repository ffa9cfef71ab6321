/*
 * Builds and keeps up to date the Unity scene objects that show one map cell model: the cell
 * prefab, its labels, icons, buttons and march trail. The constructor subscribes to the cell's
 * PropertyChanged and calls Initialize. Initialize always tears everything down through
 * DestroyObjects and then rebuilds from the model, so property changes, the public
 * OnMapCellChanged and the expiry timers for protection and cooldowns all go through that one full
 * rebuild. A per-frame callback is registered only for owned resource cells and contested forts;
 * it drives the harvest icon and the fort contest countdown. Disposal unsubscribes from the model
 * and from the MapViewCache, then destroys every tracked object.
 */
using Mineria.Data;
using System.ComponentModel;
using Mineria.Utils;

public sealed partial class MapCellView : Mineria.Data.DisposableObject, IUpdatable
{
	/// <summary>
	/// Named values of MapCell.Type. Only these have names; the other type values appear as bare
	/// numbers in the switches below.
	/// </summary>
	private const int					CELL_TYPE_CITY					= 1;
	private const int					CELL_TYPE_TEMPLE_LAND			= 4;
	private const int					CELL_TYPE_FARMER				= 6;
	private const int					CELL_TYPE_MINER					= 7;
	private const int					CELL_TYPE_FORT					= 8;
	private const int					CELL_TYPE_MARCH					= 13;
	private const int					CELL_TYPE_CAMP					= 14;
	private const int					CELL_TYPE_STARTING_CITY			= 15;
	private const int					CELL_TYPE_TEMPLE				= 16;
	private const int					CELL_TYPE_GATHERER				= 17;

	/// <summary>
	/// Values of MapCell.ChangeType read by the change-icon methods. UpdateChangeTypeIcon writes
	/// CHANGE_TYPE_NONE back after each pass, so an icon plays once per change.
	/// </summary>
	private const int					CHANGE_TYPE_NONE				= 0;
	private const int					CHANGE_TYPE_VISIT				= 1;
	private const int					CHANGE_TYPE_DESTROYED			= 3;

	/// <summary>
	/// March cell levels, read in CreateMarch. Each one picks a trail alpha vector and a curve
	/// value of 0, 30 or -30 for SetDirection.
	/// </summary>
	private const int					LEVEL_MARCH_LOCAL				= 1;
	private const int					LEVEL_MARCH_TO_RESOURCE			= 2;
	private const int					LEVEL_MARCH_TO_RESOURCE_RETURN	= 3;

	/// <summary>
	/// Army.State values used in CreateMarch. Returning and in-city armies get their troop
	/// animation at the source location; marching armies get it at the target.
	/// </summary>
	private const int					ARMY_STATE_RETURNING			= 1;
	private const int					ARMY_STATE_MARCHING				= 4;
	private const int					ARMY_STATE_IN_CITY				= 6;

	/// <summary>
	/// The observed model. It is set to null in _DisposeInternal, which also makes a second dispose
	/// skip the unsubscription.
	/// </summary>
	private SH.Model.MapCell			_MapCell;

	/// <summary>
	/// Root prefab instance for the cell. Labels, icons and change effects are positioned from its
	/// localPosition, and all of them are parented to _Parent or to this object.
	/// </summary>
	private UnityEngine.GameObject		_GameObject;
	private UnityEngine.Transform		_Parent;

	private SH.GUI.Control.MarchDirection	_MarchDirection;
	private TextLabel					_LordText;

	private UnityEngine.GameObject		_TitleIcon;
	private UnityEngine.GameObject		_AnimParticles;
	private UnityEngine.GameObject		_TroopAnim;
	private UnityEngine.GameObject		_AttackCooldownIcon;
	private UnityEngine.GameObject		_SpyCooldownIcon;
	private UnityEngine.GameObject		_Ribbon;

	/// <summary>
	/// Handles returned by UpdateManager.BeginInvoke. Each Create method cancels its old handle
	/// before it schedules a new one, and DestroyObjects cancels all three, so at most one timer of
	/// each kind is pending.
	/// </summary>
	private object						_AttackCoolDownInvokeHandle;
	private object						_SpyCoolDownInvokeHandle;
	private object						_ProtectedInvokeHandle;

	/// <summary>
	/// Set by HarvestButton_OnClick from the result of InfoAction.TryOpen. While true,
	/// CreateResource does nothing. Initialize clears it only for resource cells that the current
	/// player does not own.
	/// </summary>
	private bool						_IsChoosingResource;
	private Mineria.GUI.UI3DButton		_HarvestButton;
	private Mineria.GUI.UI3DButton		_ChooseButton;
	private UnityEngine.GameObject		_Shield;
	
	/// <summary>
	/// Text labels shared by CreateTemple and CreateForts. For forts, _TempleInfo4 is created
	/// hidden and is later filled in by CheckForFortOccupation.
	/// </summary>
	private TextLabel					_TempleLevel;
	private TextLabel					_TempleOwner;
	private TextLabel					_TempleInfo2;
	private TextLabel					_TempleInfo3;
	private TextLabel					_TempleInfo4;
	
	//------------------------------------------------------------------------------------------
	public	MapCellView(SH.Model.MapCell mapCell, UnityEngine.Transform parentObject)
	{
		// _Parent and _MapCell must be set before Initialize, because Initialize reads the model
		// and parents the new prefabs to _Parent.
		_Parent			= parentObject;
		_MapCell		= mapCell;
		_MapCell.PropertyChanged += new PropertyChangedEventHandler(MapCell_PropertyChanged);
		Initialize();
	}

	//------------------------------------------------------------------------------------------
	public SH.Model.MapCell GetMapCell() { return _MapCell; }

	//------------------------------------------------------------------------------------------
	public UnityEngine.GameObject GetCellObject() { return _GameObject; }
	/// <summary>
	/// Picks the label color by ownership in a fixed priority: the current player's own cell is
	/// green, then a guild member's cell is blue, then another faction's cell is red. Anything
	/// else, including an unowned cell, stays white.
	/// </summary>
	private	UnityEngine.Color GetCellTextColor()
	{
		var	color		= UnityEngine.Color.white;
		
		if (_MapCell.IsOwnedBy(Player.Current))
			color = DialogRoot.Green();
		else if (_MapCell.IsOwnedByGuildMember(Player.Current))
			color = DialogRoot.Blue();
		else if (_MapCell.IsOwnedByOtherFaction(Player.Current))
			color = DialogRoot.Red();

		return color;
	}

	
	//------------------------------------------------------------------------------------------
	public	void RefreshLabelColors()
	{
		// Each label exists only for some cell types (lord text for cities, info lines for forts
		// and temples), so absent labels are skipped.
		if (_LordText != null)
		{
			_LordText.SetTextColor(GetCellTextColor());
		}

		if (_TempleInfo2 != null)
		{
			_TempleInfo2.SetColor(GetCellTextColor());
		}
		
		if (_TempleInfo3 != null)
		{
			_TempleInfo3.SetColor(GetCellTextColor());
		}
	}

	//------------------------------------------------------------------------------------------
	public	void OnMapCellChanged()
	{
		// Rebuilds the whole view from the current model state.
		Initialize();
	}

	//------------------------------------------------------------------------------------------
	protected override void _DisposeInternal()
	{
		if (_MapCell != null)
		{
			// Runs before the unsubscription, so a pending change effect still plays and
			// ChangeType is reset to none.
			UpdateChangeTypeIcon();

			// Only march cells subscribe to the MapViewCache, in CreateMarch, so only they need to
			// unsubscribe here.
			if (_MapCell.Type == CELL_TYPE_MARCH)
			{
				MapViewCache.Instance.PropertyChanged -= new PropertyChangedEventHandler(MapViewCache_PropertyChanged);
			}
			// Removing with a new delegate instance works because delegates compare equal when
			// they have the same target and method.
			_MapCell.PropertyChanged -= new PropertyChangedEventHandler(MapCell_PropertyChanged);
			_MapCell = null;
		}

		_Parent = null;

		DestroyObjects();
	}

	//------------------------------------------------------------------------------------------
	private	void DestroyObjects()
	{
		// Destroys the root prefab and every tracked child object, and stops all timers and the
		// per-frame callback. Initialize calls this first, so a rebuild never stacks a second set
		// of objects.
		ReferenceUtil.DestroyAndClear(ref _GameObject);

		UpdateManager.CancelInvoke(_AttackCoolDownInvokeHandle);
		UpdateManager.CancelInvoke(_ProtectedInvokeHandle);
		UpdateManager.CancelInvoke(_SpyCoolDownInvokeHandle);
		// Undoes the RegisterCallback made in Initialize for owned resource cells and contested
		// forts. Calling it for a view that never registered is harmless here, because it runs on
		// every rebuild.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
		_AttackCoolDownInvokeHandle = null;
		_ProtectedInvokeHandle = null;
		_SpyCoolDownInvokeHandle = null;

		// Each field is passed by ref, so the helper can clear the field itself. Later checks such
		// as _Ribbon == null and _AnimParticles == null rely on that cleared state.
		ReferenceUtil.DestroyAndClear(ref _TempleLevel);
		ReferenceUtil.DestroyAndClear(ref _TempleOwner);
		ReferenceUtil.DestroyAndClear(ref _TempleInfo2);
		ReferenceUtil.DestroyAndClear(ref _TempleInfo3);
		ReferenceUtil.DestroyAndClear(ref _TempleInfo4);
		ReferenceUtil.DestroyAndClear(ref _Shield);
		ReferenceUtil.DestroyAndClear(ref _LordText);
		ReferenceUtil.DestroyAndClear(ref _TroopAnim);
		ReferenceUtil.DestroyAndClear(ref _AttackCooldownIcon);
		ReferenceUtil.DestroyAndClear(ref _SpyCooldownIcon);
		ReferenceUtil.DestroyAndClear(ref _Ribbon);
		ReferenceUtil.DestroyAndClear(ref _ChooseButton);
		ReferenceUtil.DestroyAndClear(ref _AnimParticles);
		ReferenceUtil.DestroyAndClear(ref _HarvestButton);
		ReferenceUtil.DestroyAndClear(ref _TitleIcon);
	}

	//------------------------------------------------------------------------------------------
	private	static void Darken(UnityEngine.SpriteRenderer[] prefabs, float value)
	{
		// Subtracts value from the red, green and blue channels of every renderer, clamped at
		// zero, and leaves alpha untouched. For example, (0.9, 0.5, 0.2) with 0.4 becomes (0.5,
		// 0.1, 0). A null array is ignored.
		if (prefabs != null)
		{
			for (int i = 0; i < prefabs.Length; i++)
			{
				var color = prefabs[i].color;
				color.r = System.Math.Max(0, color.r - value);
				color.g = System.Math.Max(0, color.g - value);
				color.b = System.Math.Max(0, color.b - value);
				prefabs[i].color = color;
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private	void Initialize()
	{
		// Tearing down first makes Initialize safe to call any number of times: from the
		// constructor, from property changes and from the expiry timers.
		DestroyObjects();

		// When the cell has no prefab path, nothing is built and only UpdateChangeTypeIcon runs.
		if (!string.IsNullOrEmpty(_MapCell.Info.Visual.PrefabPath))
		{
			var prefabPath = _MapCell.Info.Visual.PrefabPath;
			switch (_MapCell.Type)
			{
				case CELL_TYPE_CITY:
				// A city whose lord belongs to another faction gets a suffix added to its prefab
				// path, which loads a different prefab variant.
				if (_MapCell.Lord != null && _MapCell.Lord.Faction != Player.Current.Faction)
				{
					prefabPath	+= StringTable.Get2(1990628973);
				}
				break;

				case CELL_TYPE_TEMPLE_LAND:
				// Temple-land cells inside the temple area swap to the inner temple prefab path.
				if (_MapCell.IsInsideTempleArea)
					prefabPath = _MapCell.Info.Visual.InnerTemplePath;
				break;
			}

			_GameObject					= ReferenceUtil.LoadPrefab(prefabPath);
			_GameObject.transform.parent= _Parent;
			// Scaling both the authored localScale and the authored localPosition by ViewScale
			// keeps the prefab's own offset in proportion before the tile position is added.
			_GameObject.transform.localScale		*= _MapCell.Info.ViewScale;
			_GameObject.transform.localPosition		*= _MapCell.Info.ViewScale;
			// Adds the world position of the cell's tile plus half the footprint in tiles on x and
			// z, which centers the prefab on the block. For example, a footprint of 2 shifts it by
			// one TileSize on both axes.
			_GameObject.transform.localPosition		+= CoordinateConverter.TileToWorld(_MapCell.MapLocation) + new UnityEngine.Vector3(_MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize, 0, _MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize);

			// Dims cells that are selectable, that are not the homeland, whose continent is not
			// open for war and is not a system continent. Both the root's own renderers and its
			// children's renderers are passed to Darken.
			if (!_MapCell.IsHomeland && !_MapCell.Continent.IsCurrentlyOpenForWar && _MapCell.Info.IsSelectable && !_MapCell.Continent.IsSystemContinent)
			{
				Darken(_GameObject.GetComponents<UnityEngine.SpriteRenderer>(), 0.4f);
				Darken(_GameObject.GetComponentsInChildren<UnityEngine.SpriteRenderer>(), 0.4f);
			}

			// Second pass, after the prefab is placed: attaches the extras for each type and
			// decides which cooldown and protection icons the cell gets.
			switch (_MapCell.Type)
			{
				case CELL_TYPE_MARCH:
				CreateMarch();
				break;

				case CELL_TYPE_STARTING_CITY:
				// On the world map a starting city is shown 1.6 times larger, on top of the
				// ViewScale already applied.
				if (_MapCell.Continent.IsWorldMap)
				{
					_GameObject.transform.localScale *= 1.6f;
				}
				break;

				// These types get no extras, and unlike the default branch they get no cooldown or
				// protection icons either.
				case 2:
				case 3:
				case CELL_TYPE_TEMPLE_LAND:
				case 11:
				case 12:
				// Do nothing.
				break;

				case 0:
				break;

				case CELL_TYPE_GATHERER:
				case CELL_TYPE_FARMER:
				case CELL_TYPE_MINER:
				// Only the owner sees harvest icons. The per-frame callback lets OnUpdate keep
				// calling CreateResource until the resource becomes ready.
				if (_MapCell.IsOwnedBy(Player.Current))
				{
					Mineria.Utils.UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
					CreateResource();
				}
				else
				{
					_IsChoosingResource = false;
				}
				break;

		
				// Camps show the choose button only to their owner, and an attack cooldown to
				// everyone. They get no spy cooldown or protection ribbon.
				case CELL_TYPE_CAMP:
				if (_MapCell.IsOwnedBy(Player.Current))
				{
					CreateChooseButton();
				}
				CreateAttackCoolDown();
				break;

				// Every type not listed above ends up here. Forts and temples first add their
				// labels, then all of these types get attack cooldown, spy cooldown and protection
				// icons.
				default:
					switch (_MapCell.Type)
					{
						case CELL_TYPE_FORT:
							CreateForts();
							// Only a contested fort needs the per-frame countdown;
							// CheckForFortOccupation unregisters it once the contest ends.
							if (_MapCell.IsTempleContested)
								Mineria.Utils.UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
							break;
						case CELL_TYPE_TEMPLE:
							CreateTemple();
							break;
					}

					CreateAttackCoolDown();
					CreateSpyCoolDown();
					CreateProtectedIcon();
					break;
			}

			// Optional level text found by child name. Prefabs without it simply skip this step.
			var levelText = _GameObject.GetChild<UnityEngine.TextMesh>(StringTable.Get2(1990628986), StringTable.Get2(1990702876));
			if (levelText != null)
			{
				levelText.text = _MapCell.Level.ToString();
			}

			// Tutorial continents hide that child object.
			if (_MapCell.Continent.IsTutorial)
			{
				var obj = _GameObject.GetChild(StringTable.Get2(1990628986));
				if (obj != null)
				{
					obj.SetActive(false);
				}
			}

			// The cooldown icons are loaded unparented in the Create methods and are placed here,
			// once the root position is final. They are pushed toward the viewer by a distance
			// that grows with the footprint.
			SetParentAndWorldPos(_AttackCooldownIcon	, DialogRoot.HighlightLookAtDirection() * -0.2f * (1 + _MapCell.Info.Footprint / 4));
			SetParentAndWorldPos(_SpyCooldownIcon		, DialogRoot.HighlightLookAtDirection() * -0.2f * (1 + _MapCell.Info.Footprint / 4));

			// Only cities get a lord name label. It assumes the city has a Lord and reads
			// _MapCell.Lord directly.
			if (_MapCell.Type == CELL_TYPE_CITY)
			{
				_LordText = new TextLabel(StringTable.Get2(1990628872), _Parent);
				_LordText.SetText(_MapCell.Lord.NameWithShortCode);
				_LordText.MeshObject().transform.localPosition = _GameObject.transform.localPosition;
				// Assigning transform.parent in Unity keeps the world position. The label
				// therefore stays on the cell's spot while it becomes a child of the prefab, and
				// the next line then offsets it in the prefab's local space.
				_LordText.MeshObject().transform.parent = _GameObject.transform;
				_LordText.MeshObject().transform.localPosition -= DialogRoot.HighlightLookAtDirection() + DialogRoot.HighlightLevelOffset() * 0.3f;
				_LordText.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.04f;
				// The renderer index is set from the lord's faction. RefreshLabelColors then
				// applies the ownership color.
				_LordText.MeshRenderer().Index = _MapCell.Lord.Faction;
				RefreshLabelColors();

				// A title icon appears only when the lord has a title and TitleData gives it a
				// non-empty prefab.
				if (!string.IsNullOrEmpty(_MapCell.Lord.Title))
				{
					var title = TitleData.GetByID(_MapCell.Lord.Title);
					if (title != null && !string.IsNullOrEmpty(title.Prefab))
					{
						_TitleIcon = ReferenceUtil.LoadPrefab(title.Prefab);
						// Attached beside a named child of the prefab, 4 units up, so the icon
						// follows the prefab's local layout.
						_TitleIcon.transform.parent = _GameObject.GetChild(StringTable.Get2(1990628883)).transform.parent;
						_TitleIcon.transform.localPosition = new UnityEngine.Vector3(0, 4, -0.1f);
						_TitleIcon.transform.localRotation = UnityEngine.Quaternion.identity;
						_TitleIcon.transform.localScale = UnityEngine.Vector3.one * 0.6f;
					}
				}
			}
		}

		UpdateChangeTypeIcon();
	}

	//------------------------------------------------------------------------------------------
	private	void CreateTemple()
	{
		// Builds the temple labels and shield under a named child of the prefab. If that child is
		// missing, nothing is added.
		var templeText = _GameObject.GetChild(StringTable.Get2(1990660691));
		if (templeText != null)
		{
			var scale = 1.2f;
			var shieldScale = 1.2f;

			var key1Offset = new UnityEngine.Vector3(0, 4.5f, -0.1f);
			var key3Offset = new UnityEngine.Vector3(0, 6.5f, -0.1f);

			// Level 1 uses larger text (1.6) and a larger shield (1.5) with shifted anchors. Level
			// 2 restates the defaults, and every other level keeps the defaults of 1.2.
			switch (_MapCell.Level)
			{
				case 1:
					key1Offset	= new UnityEngine.Vector3(0.3f, 3, -0.1f);
					scale		= 1.6f;
					key3Offset	= new UnityEngine.Vector3(0.35f, 6, -0.1f);
					shieldScale	= 1.5f;
					break;
				case 2:
					key1Offset	= new UnityEngine.Vector3(0, 4.5f, -0.1f);
					key3Offset	= new UnityEngine.Vector3(0, 6.5f, -0.1f);
					break;
			}

			// Looks up the temple's live state by the cell's city id. If there is none, no labels
			// are created.
			var templeInfo		= ContinentRegistry.Current.GetTempleInfo(_MapCell.CityID);
			if (templeInfo != null)
			{
				if (templeInfo.IsReady)
				{
					// A named temple shows its guild level 0.3 × scale above the owner line. At
					// level 1 that is 0.48 units.
					if (templeInfo.IsNamed)
					{
						_TempleLevel	= new TextLabel(StringTable.Get2(1990628902), templeText.transform);
						_TempleLevel.SetText(string.Format(StringTable.Get2(1990720782), templeInfo.GuildLevel));
						_TempleLevel.SetColor(UnityEngine.Color.white);
						_TempleLevel.MeshObject().transform.localPosition	= key1Offset + UnityEngine.Vector3.up * 0.3f * scale;
						_TempleLevel.MeshObject().transform.localRotation	= UnityEngine.Quaternion.identity;
						_TempleLevel.MeshObject().transform.localScale		= UnityEngine.Vector3.one * 0.05f * scale;
					}

					_TempleOwner		= new TextLabel(StringTable.Get2(1990629848), templeText.transform);
					// An unnamed temple shows the kingdom name with its id, and a named one shows
					// its name. The text is green when the temple location belongs to the current
					// player, otherwise the highlight color.
					_TempleOwner.SetText(!templeInfo.IsNamed ? templeInfo.KingdomNameWithID : templeInfo.Name);
					_TempleOwner.SetColor(!Player.Current.Continent.IsTempleLocationYours(templeInfo) ? DialogRoot.Highlight() : DialogRoot.Green());
					_TempleOwner.MeshObject().transform.localPosition	= key1Offset;
					_TempleOwner.MeshObject().transform.localRotation	= UnityEngine.Quaternion.identity;
					_TempleOwner.MeshObject().transform.localScale		= UnityEngine.Vector3.one * 0.05f * scale;

					// The shield and the info lines below need TempleCore. Without it only the
					// level and owner lines appear.
					if (templeInfo.TempleCore != null)
					{
						var prefab			= Player.GetGuildDefaultIconPathFromID(templeInfo.TempleCore.ShieldFaction);
						if (!string.IsNullOrEmpty(prefab))
						{
							_Shield				= ReferenceUtil.LoadPrefab(prefab);
							_Shield.transform.parent = templeText.transform;
							_Shield.transform.localPosition = key3Offset;
							_Shield.transform.localRotation = UnityEngine.Quaternion.identity;
							_Shield.transform.localScale = UnityEngine.Vector3.one * 0.3f * shieldScale;
						}

						// Check if there is any owner.
						if (!string.IsNullOrEmpty(templeInfo.TempleCore.Name) && templeInfo.TempleCore.GuildInfo != null)
						{
							// When the core's faction matches its shield faction, three lines are
							// stacked at 0.3, 0.52 and 0.74 × scale below the owner line: owner
							// and guild code, guild name, and time held. Otherwise a fixed message
							// and the time line take the first two slots.
							if (templeInfo.TempleCore.Faction == templeInfo.TempleCore.ShieldFaction)
							{
								_TempleInfo2	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
								_TempleInfo2.SetText(string.Format(Localization.Get(StringTable.Get2(1990718171)), templeInfo.TempleCore.GuildInfo.GuildShortCode, templeInfo.TempleCore.Name));
								_TempleInfo2.SetColor(UnityEngine.Color.white);
								_TempleInfo2.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.3f * scale;
								_TempleInfo2.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
								_TempleInfo2.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;

								_TempleInfo3	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
								_TempleInfo3.SetText(string.Format(StringTable.Get2(1990718203), Localization.Get(StringTable.Get2(1990718089)), templeInfo.TempleCore.GuildInfo.GuildName));
								_TempleInfo3.SetColor(UnityEngine.Color.white);
								_TempleInfo3.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.52f * scale;
								_TempleInfo3.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
								_TempleInfo3.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;

								_TempleInfo4	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
								// Time held is the server clock minus Ownership.LastOwned. It is
								// formatted once at build time and refreshed only on the next
								// Initialize.
								_TempleInfo4.SetText(string.Format(StringTable.Get2(1990718203), Localization.Get(StringTable.Get2(1990718102)), TimeFormatter.FormatDuration(ServerClock.GetNow() - templeInfo.Ownership.LastOwned)));
								_TempleInfo4.SetColor(UnityEngine.Color.white);
								_TempleInfo4.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.74f * scale;
								_TempleInfo4.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
								_TempleInfo4.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;
							}
							else
							{
								_TempleInfo2	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
								_TempleInfo2.SetText(Localization.Get(StringTable.Get2(1990718847)));
								_TempleInfo2.SetColor(UnityEngine.Color.white);
								_TempleInfo2.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.3f * scale;
								_TempleInfo2.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
								_TempleInfo2.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;

								_TempleInfo4	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
								_TempleInfo4.SetText(string.Format(StringTable.Get2(1990718203), Localization.Get(StringTable.Get2(1990718102)), TimeFormatter.FormatDuration(ServerClock.GetNow() - templeInfo.Ownership.LastOwned)));
								_TempleInfo4.SetColor(UnityEngine.Color.white);
								_TempleInfo4.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.52f * scale;
								_TempleInfo4.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
								_TempleInfo4.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;
							}
						}
						else
						{
							// With no named owner and guild, only the time line is shown, in the
							// first slot under the owner line.
							_TempleInfo4	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
							_TempleInfo4.SetText(string.Format(StringTable.Get2(1990718203), Localization.Get(StringTable.Get2(1990718102)), TimeFormatter.FormatDuration(ServerClock.GetNow() - templeInfo.Ownership.LastOwned)));
							_TempleInfo4.SetColor(UnityEngine.Color.white);
							_TempleInfo4.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.3f * scale;
							_TempleInfo4.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
							_TempleInfo4.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;
						}
					}
				}
				else
				{
					// A temple that is not ready shows a single placeholder line in the owner
					// position.
					_TempleOwner	= new TextLabel(StringTable.Get2(1990629862), templeText.transform);
					_TempleOwner.SetText(Localization.Get(StringTable.Get2(1990629765)));
					_TempleOwner.SetColor(UnityEngine.Color.white);
					_TempleOwner.MeshObject().transform.localPosition	= key1Offset;
					_TempleOwner.MeshObject().transform.localRotation	= UnityEngine.Quaternion.identity;
					_TempleOwner.MeshObject().transform.localScale		= UnityEngine.Vector3.one * 0.05f * scale;
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateForts()
	{
		// Builds the fort labels and shield under the same named child used by temples. If that
		// child is missing, nothing is added.
		var fortText = _GameObject.GetChild(StringTable.Get2(1990660691));
		if (fortText != null)
		{
			float scale = 1.0f;
			float scale2 = 1.2f;

			var key1Offset = new UnityEngine.Vector3(0.1f, 2.1f, -0.1f);
			var key2Offset = new UnityEngine.Vector3(0.1f, 4.5f, -0.1f);
			// Levels 1, 2 and 4 use text scale 1.4; level 3 uses 1.2 with a slightly lower shield.
			// Level 5 and other levels keep text scale 1.0 and shield scale 1.2, and level 5 moves
			// both anchors higher.
			switch (_MapCell.Level)
			{
				case 1:
				case 2:
					key1Offset = new UnityEngine.Vector3(0.1f, 2.1f, -0.1f);
					scale = 1.4f;
					key2Offset = new UnityEngine.Vector3(0.1f, 4.5f, -0.1f);
					scale2 = 1.5f;
					break;
				case 3:
					key1Offset = new UnityEngine.Vector3(0.1f, 2.1f, -0.1f);
					scale = 1.2f;
					key2Offset = new UnityEngine.Vector3(0.1f, 4.4f, -0.1f);
					scale2 = 1.3f;
					break;
				case 4:
					key1Offset = new UnityEngine.Vector3(0.3f, 3, -0.1f);
					scale = 1.4f;
					key2Offset = new UnityEngine.Vector3(0.35f, 6, -0.1f);
					scale2 = 1.5f;
					break;
				case 5:
					key1Offset = new UnityEngine.Vector3(0, 4.5f, -0.1f);
					key2Offset = new UnityEngine.Vector3(0, 6.5f, -0.1f);
					break;
				default:
					break;
			}

			// The shield shows the faction that owns the temple. An empty icon path means no
			// shield.
			var prefab = Player.GetGuildDefaultIconPathFromID(_MapCell.TempleOwnerFaction);
			if (!string.IsNullOrEmpty(prefab))
			{
				_Shield = ReferenceUtil.LoadPrefab(prefab);
				_Shield.transform.parent = fortText.transform;

				_Shield.transform.localPosition = key2Offset;
				_Shield.transform.localRotation = UnityEngine.Quaternion.identity;
				_Shield.transform.localScale = UnityEngine.Vector3.one * 0.3f * scale2;
			}

			// The fort's name is always shown, in the highlight color.
			_TempleOwner		= new TextLabel(StringTable.Get2(1990629848), fortText.transform);
			_TempleOwner.SetText(_MapCell.Name);
			_TempleOwner.SetColor(DialogRoot.Highlight());
			_TempleOwner.MeshObject().transform.localPosition = key1Offset;
			_TempleOwner.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
			_TempleOwner.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;

			// The title line, the guild line and the countdown slot exist only when the fort has a
			// lord. The guild line also needs GuildInfo.
			if (_MapCell.Lord != null)
			{
				_TempleInfo2	= new TextLabel(StringTable.Get2(1990629862), fortText.transform);
				_TempleInfo2.SetText(string.Format(StringTable.Get2(1990706339), ContinentRegistry.GetFortTitle(_MapCell.Level), _MapCell.Lord.NameWithShortCode));
				_TempleInfo2.SetColor(UnityEngine.Color.white);
				_TempleInfo2.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.3f * scale;
				_TempleInfo2.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
				_TempleInfo2.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;

				if (_MapCell.Lord.GuildInfo != null)
				{
					_TempleInfo3	= new TextLabel(StringTable.Get2(1990629862), fortText.transform);
					_TempleInfo3.SetText(string.Format(StringTable.Get2(1990718203), Localization.Get(StringTable.Get2(1990718089)), _MapCell.Lord.GuildInfo.GuildName));
					_TempleInfo3.SetColor(UnityEngine.Color.white);
					_TempleInfo3.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.52f * scale;
					_TempleInfo3.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
					_TempleInfo3.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;
				}

				// Created empty and hidden. CheckForFortOccupation fills it and shows it while the
				// fort is contested.
				_TempleInfo4			= new TextLabel(StringTable.Get2(1990629862), fortText.transform);
				_TempleInfo4.SetColor(UnityEngine.Color.white);
				_TempleInfo4.MeshObject().transform.localPosition = key1Offset - UnityEngine.Vector3.up * 0.74f * scale;
				_TempleInfo4.MeshObject().transform.localRotation = UnityEngine.Quaternion.identity;
				_TempleInfo4.MeshObject().transform.localScale = UnityEngine.Vector3.one * 0.05f * scale;
				_TempleInfo4.MeshObject().SetActive(false);
			}

			// Replaces the white of _TempleInfo2 and _TempleInfo3 with the ownership color from
			// GetCellTextColor.
			RefreshLabelColors();
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CheckForFortOccupation()
	{
		// Does nothing for forts without a lord, because _TempleInfo4 only exists when there is
		// one.
		if (_TempleInfo4 != null)
		{
			if (_MapCell.IsTempleContested)
			{
				// Elapsed time since LastOwned, in whole seconds and clamped at zero, so a
				// LastOwned later than the server clock counts as 0.
				var timeElapsed = (long)System.Math.Max(0, (ServerClock.GetNow() - _MapCell.LastOwned).TotalSeconds);
				// Counts down in red. For example, with ContestPeriod 3600 and 600 seconds elapsed
				// it shows 3000 seconds. Once the period has passed, the label keeps its last text
				// while the fort stays contested.
				if (timeElapsed < _MapCell.ContestPeriod)
				{
					_TempleInfo4.SetText(TimeFormatter.FormatSeconds((float)(_MapCell.ContestPeriod - timeElapsed)));
					_TempleInfo4.SetColor(DialogRoot.Red());
					_TempleInfo4.MeshObject().SetActive(true);
				}
			}
			else
			{
				// When the contest ends, the countdown is hidden and the per-frame callback is
				// dropped until a rebuild registers it again.
				_TempleInfo4.MeshObject().SetActive(false);
				Mineria.Utils.UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.EveryFrame);
			}
		}
	}


	//------------------------------------------------------------------------------------------
	public void OnUpdate()
	{
		// A view disposed during an update pass still gets that pass's call.
		if (IsDisposed)
			return;
		// Called every frame for resource cells. CreateResource returns at once while the
		// particles exist or a choice is open, so the icon is created only once.
		if (_MapCell.IsResource)
		{
			CreateResource();
		}
		else if (_MapCell.Type == CELL_TYPE_FORT && _MapCell.HasOwner)
		{
			// Forts run the countdown only when they have an owner.
			CheckForFortOccupation();
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateResource()
	{
		// Requires resource data, no harvest icon already showing, and no open resource choice.
		if (_MapCell.Resource != null && _AnimParticles == null && !_IsChoosingResource)
		{
			var reportResource	= Player.Current.Report.GetResourceReportFrom(_MapCell.Continent.Index, _MapCell.X, _MapCell.Y, true);
			// The army on the cell takes precedence over the player's report entry for load
			// figures.
			var resource		= _MapCell.Army ?? reportResource;

			if (resource != null)
			{
				// Readiness comes from the game config, based on the last harvest time and the
				// cell level. It is also written back to the report entry so the report matches
				// the map.
				var isReady = GameConfig.Current.CanHarvest(_MapCell.Resource.LastHarvest, _MapCell.Level);
				if (reportResource != null)
					reportResource.IsHarvestReady = isReady;
				
				if (isReady)
				{
					// The load for the current player is compared with the amount stored for the
					// cell type, which picks one of two particle prefabs.
					var load	= resource.GetArmyResourceLoad(Player.Current);
					
					string path			= null;
					switch (_MapCell.Type)
					{
						case CELL_TYPE_FARMER:
							path	= StringTable.Get2(1990628513);
							// When the load does not exceed the stored crystal, the alternate icon
							// is used. For example, load 500 with 500 crystal gives 0, which takes
							// the alternate path.
							if (load - resource.Crystal <= 0)
							{
								path	= StringTable.Get2(1990628493);
							}
							break;
						case CELL_TYPE_MINER:
							path	= StringTable.Get2(1990628450);
							if (load - resource.Mithril <= 0)
							{
								path	= StringTable.Get2(1990628430);
							}
							break;
						case CELL_TYPE_GATHERER:
							// Gatherers compare the gold load with stored gold instead of the
							// general resource load.
							load	= resource.GetArmyGoldLoad(Player.Current);
							path	= StringTable.Get2(1990628384);
							if (load - resource.Gold <= 0)
							{
								path = StringTable.Get2(1990628367);
							}
							break;
					}

					_AnimParticles					= ReferenceUtil.LoadPrefab(path);
					_AnimParticles.transform.parent	= _GameObject.transform;
					_AnimParticles.transform.localPosition = DialogRoot.HighlightLookAtDirection() * -1.0f + DialogRoot.HighlightLevelOffset() * 0.2f;
					_AnimParticles.transform.localRotation = UnityEngine.Quaternion.Euler(48.5f, 45.0f, 0.0f);
					_AnimParticles.transform.localScale = UnityEngine.Vector3.one * 0.15f;
					// The particle object doubles as a clickable 3D button. A click removes it and
					// opens the cell's info action.
					_HarvestButton			= new Mineria.GUI.UI3DButton(_AnimParticles, 95);
					_HarvestButton.OnClick	+= new System.EventHandler(HarvestButton_OnClick);
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateProtectedIcon()
	{
		if (_MapCell.IsProtected)
		{
			// A rebuild destroys the ribbon in DestroyObjects, so on every Initialize of a
			// protected cell this branch runs again and reschedules the timer.
			if (_Ribbon == null)
			{
				UpdateManager.CancelInvoke(_ProtectedInvokeHandle);
				_ProtectedInvokeHandle = null;
				// Forts of level 1 or 2 use one ribbon prefab and higher forts another; all other
				// cell types share a third.
				if (_MapCell.Type == CELL_TYPE_FORT)
				{
					switch (_MapCell.Level)
					{
						case 1:
						case 2:
							_Ribbon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629797));
							break;
						default:
							_Ribbon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629720));
							break;
					}
				}
				else
				{
					_Ribbon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629731));
				}

				// The timer fires after the seconds left until ProtectedUntil and rebuilds the
				// view through ProtectedInvoke.
				_ProtectedInvokeHandle = UpdateManager.BeginInvoke(ProtectedInvoke, (float) (_MapCell.ProtectedUntil - ServerClock.GetNow()).TotalSeconds);
				SetParentAndWorldPos(_Ribbon, UnityEngine.Vector3.zero);
			}
		}
		else
		{
			// An unprotected cell loses any ribbon it still has.
			ReferenceUtil.DestroyAndClear(ref _Ribbon);
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateSpyCoolDown()
	{
		// Cancels any earlier timer so only one spy timer is pending.
		Mineria.Utils.UpdateManager.CancelInvoke(_SpyCoolDownInvokeHandle);
		_SpyCoolDownInvokeHandle = null;

		var timeElapsed = ServerClock.GetNow() - _MapCell.LastSpy;
		// Shows the spy icon while less than SpyCooldown minutes have passed since LastSpy. For
		// example, with a cooldown of 30 and the last spy 10 minutes ago, the rebuild timer is set
		// for 1200 seconds.
		if (timeElapsed.TotalMinutes < GameConfig.Current.SpyCooldown)
		{
			_SpyCooldownIcon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629644));
			_SpyCoolDownInvokeHandle = UpdateManager.BeginInvoke(SpyCoolDown, (float) (_MapCell.LastSpy.AddMinutes((double) GameConfig.Current.SpyCooldown) - ServerClock.GetNow()).TotalSeconds);
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateAttackCoolDown()
	{
		// Cancels any earlier timer so only one attack timer is pending.
		Mineria.Utils.UpdateManager.CancelInvoke(_AttackCoolDownInvokeHandle);
		_AttackCoolDownInvokeHandle = null;

		var timeElapsed = ServerClock.GetNow() - _MapCell.LastAttack;
		// The attack cooldown has two phases. During the first half one icon is shown until the
		// halfway mark; after that a second icon is shown until the full cooldown ends. For
		// example, with AttackCooldown 60 and an attack 20 minutes ago, the first icon shows and
		// the rebuild fires in 600 seconds. That rebuild then shows the second icon for 1800
		// seconds.
		if (timeElapsed.TotalMinutes < GameConfig.Current.AttackCooldown / 2f)
		{
			_AttackCooldownIcon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629661));
			_AttackCoolDownInvokeHandle = UpdateManager.BeginInvoke(AttackCoolDownNo, (float) (_MapCell.LastAttack.AddMinutes((double) (GameConfig.Current.AttackCooldown / 2f)) - ServerClock.GetNow()).TotalSeconds);
		}
		else
		{
			var timeElapsedShield = ServerClock.GetNow() - _MapCell.LastAttack;
			if (timeElapsedShield.TotalMinutes < GameConfig.Current.AttackCooldown)
			{
				_AttackCooldownIcon = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629679));
				_AttackCoolDownInvokeHandle = UpdateManager.BeginInvoke(AttackCoolDownPrevent, (float) (_MapCell.LastAttack.AddMinutes((double)GameConfig.Current.AttackCooldown) - ServerClock.GetNow()).TotalSeconds);
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateChooseButton()
	{
		// Created once per build. DestroyObjects clears it, so each rebuild of an owned camp
		// creates it again.
		if (_ChooseButton == null)
		{
			var chooseButton		= ReferenceUtil.LoadPrefab(StringTable.Get2(1990629687));
			chooseButton.transform.parent = _GameObject.transform;
			chooseButton.transform.localPosition	= DialogRoot.HighlightLookAtDirection() * -1.0f + DialogRoot.HighlightLevelOffset() * 0.15f;
			chooseButton.transform.localScale		= UnityEngine.Vector3.one * 0.15f;
			_ChooseButton			= new Mineria.GUI.UI3DButton(chooseButton, 95);
			_ChooseButton.OnClick	+= new System.EventHandler(ChooseButton_OnClick);
		}
	}

	//------------------------------------------------------------------------------------------
	private void SetParentAndWorldPos(UnityEngine.GameObject obj, UnityEngine.Vector3 offset)
	{
		// Reparents to _Parent and positions relative to the root prefab's local position. A null
		// object is skipped.
		if (obj != null)
		{
			obj.transform.parent = _Parent;
			obj.transform.localPosition = _GameObject.transform.localPosition + offset;
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CreateMarch()
	{
		// Removing before adding keeps exactly one subscription, however often Initialize runs for
		// this march cell.
		MapViewCache.Instance.PropertyChanged -= new PropertyChangedEventHandler(MapViewCache_PropertyChanged);
		MapViewCache.Instance.PropertyChanged += new PropertyChangedEventHandler(MapViewCache_PropertyChanged);

		_MarchDirection						= _GameObject.GetComponent<SH.GUI.Control.MarchDirection>();
		// Needs a MarchDirection component on the prefab and an army on the cell. Without either,
		// only the prefab is shown.
		if (_MarchDirection != null && _MapCell.Army != null)
		{
			// Trail color by ownership: white by default, green for the player's own army, blue
			// for a guild member's, red for an enemy faction's lord. Alpha is 175 in every case.
			var trailColor					= new UnityEngine.Color32(255, 255, 255, 175);
			if (_MapCell.Army.IsOwnedBy(Player.Current))
			{
				trailColor					= new UnityEngine.Color32(0, 200, 000, 175);
			}
			else if (_MapCell.Army.IsOwnedByGuildMember(Player.Current))
			{
				trailColor					= new UnityEngine.Color32(000, 170, 240, 175);
			}
			else if (_MapCell.Army.Lord != null && _MapCell.Army.Lord.Faction != Player.Current.Faction)
			{
				trailColor					= new UnityEngine.Color32(240, 0, 000, 175);
			}

			// The view rect is copied now and kept current by MapViewCache_PropertyChanged.
			_MarchDirection.ViewRect	= MapViewCache.Instance.ViewRect;
			// The level sets the alpha vector and the curve passed to SetDirection. Levels outside
			// the three constants leave the direction unset.
			switch (_MapCell.Level)
			{
				case LEVEL_MARCH_LOCAL:
					_MarchDirection.Alpha		= UnityEngine.Vector2.one;
					_MarchDirection.TrailColor	= trailColor;
					_MarchDirection.SetDirection(_MapCell.Army.SourceDisplayLocation, _MapCell.Army.TargetDisplayLocation, 0);
					break;
				case LEVEL_MARCH_TO_RESOURCE:
					_MarchDirection.Alpha		= UnityEngine.Vector2.right;
					_MarchDirection.TrailColor	= trailColor;
					_MarchDirection.SetDirection(_MapCell.Army.SourceDisplayLocation, _MapCell.Army.TargetDisplayLocation,  30);
					break;
				case LEVEL_MARCH_TO_RESOURCE_RETURN:
					_MarchDirection.Alpha		= UnityEngine.Vector2.up;
					_MarchDirection.TrailColor	= trailColor;
					_MarchDirection.SetDirection(_MapCell.Army.SourceDisplayLocation, _MapCell.Army.TargetDisplayLocation, -30);
					break;
			}

			// Only the returning, in-city and marching states get a leading troop animation. It is
			// placed at the source or target tile, centered by the footprint.
			switch (_MapCell.Army.State)
			{
				case ARMY_STATE_RETURNING:
				case ARMY_STATE_IN_CITY:
					{
						_TroopAnim		= SelectableUnit.CreateLeadingTroopAnimPrefab(SH.Model.Troop.GetLeadingTroop(_MapCell.Army.Troops), _Parent, 0.2f, trailColor);
						_TroopAnim.transform.localPosition = CoordinateConverter.TileToWorld(_MapCell.Army.SourceDisplayLocation) + new UnityEngine.Vector3(_MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize, 0, _MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize);
					}
					break;
				case ARMY_STATE_MARCHING:
					{
						_TroopAnim		= SelectableUnit.CreateLeadingTroopAnimPrefab(SH.Model.Troop.GetLeadingTroop(_MapCell.Army.Troops), _Parent, 0.2f, trailColor);
						_TroopAnim.transform.localPosition = CoordinateConverter.TileToWorld(_MapCell.Army.TargetDisplayLocation) + new UnityEngine.Vector3(_MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize, 0, _MapCell.Info.Footprint * 0.5f * CoordinateConverter.TileSize);
					}
					break;
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private	void MapViewCache_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Updates the trail's view rect only when the changed property names include the one this
		// view tracks and a march direction exists.
		var data = new PropertyNameCollection(e);
		if ((data.Contains(StringTable.Get2(1990698203))) && (_MarchDirection != null))
			_MarchDirection.ViewRect = MapViewCache.Instance.ViewRect;
	}

	//------------------------------------------------------------------------------------------
	private	void UpdateChangeTypeIcon()
	{
		// Creature, resource, camp and city cells may show a one-off effect for the pending
		// change. Other types just have the change cleared.
		switch (_MapCell.Type)
		{
			case 5:
			case 9:
			case 10:
				CreatureChange();
				break;
			case CELL_TYPE_FARMER:
			case CELL_TYPE_MINER:
			case CELL_TYPE_GATHERER:
				ResourceChange();
				break;
			case CELL_TYPE_CAMP:
				CampChange();
				break;
			case CELL_TYPE_CITY:
				CityChange();
				break;
		}

		// Clearing the change means the same effect is not played again by the next rebuild.
		_MapCell.ChangeType = CHANGE_TYPE_NONE;
	}

	//------------------------------------------------------------------------------------------
	private	void CreatureChange()
	{
		// On a visit, spawns an effect at the cell, lifted 0.001 on y so it sits just above the
		// prefab. The object is not kept in a field.
		UnityEngine.GameObject obj = null;
		switch (_MapCell.ChangeType)
		{
			case CHANGE_TYPE_VISIT:
			{
				obj = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629587));
				obj.transform.parent	= _Parent;
				obj.transform.localPosition	= _GameObject.transform.localPosition + new UnityEngine.Vector3(0, 0.001f, 0);
			}
			break;
		}
	}

	//------------------------------------------------------------------------------------------
	private	void ResourceChange()
	{
		// Same visit effect pattern for resource cells, using the resource visit prefab.
		UnityEngine.GameObject obj = null;

		switch (_MapCell.ChangeType)
		{
			case CHANGE_TYPE_VISIT:
			{
				obj = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629616));
				obj.transform.parent	= _Parent;
				obj.transform.localPosition	= _GameObject.transform.localPosition + new UnityEngine.Vector3(0.0f, 0.001f, 0.0f);
			}
			break;
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CampChange()
	{
		// Same visit effect pattern for camps, using the camp visit prefab.
		UnityEngine.GameObject obj = null;
		switch (_MapCell.ChangeType)
		{
			case CHANGE_TYPE_VISIT:
			{
				obj = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629534));
				obj.transform.parent	= _Parent;
				obj.transform.localPosition	= _GameObject.transform.localPosition + new UnityEngine.Vector3(0, 0.001f, 0);
			}
			break;
		}
	}

	//------------------------------------------------------------------------------------------
	private	void CityChange()
	{
		// Cities play the resource visit prefab on a visit, or a destroyed effect that copies the
		// cell's scale. Any other change spawns nothing.
		UnityEngine.GameObject obj = null;

		switch (_MapCell.ChangeType)
		{
			case CHANGE_TYPE_VISIT:
				obj = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629616));
				break;
			case CHANGE_TYPE_DESTROYED:
				obj = ReferenceUtil.LoadPrefab(StringTable.Get2(1990629541));
				obj.transform.localScale = _GameObject.transform.localScale;
				break;
		}

		if (obj != null)
		{
			obj.transform.parent	= _Parent;
			obj.transform.localPosition	= _GameObject.transform.localPosition + new UnityEngine.Vector3(0.0f, 0.001f, 0.0f);
		}
	}

	//------------------------------------------------------------------------------------------
	private	void MapCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Any of these seven property names triggers a full rebuild. Changes to other properties
		// leave the view as it is.
		var data = new PropertyNameCollection(e);
		if (data.Contains(StringTable.Get2(1990702886),
					      StringTable.Get2(1990702876),
						  StringTable.Get2(1990686010),
						  StringTable.Get2(1990685973),
						  StringTable.Get2(1990685899),
						  StringTable.Get2(1990718810),
						  StringTable.Get2(1990685946)))
		{
			Initialize();
		}
	}

	//------------------------------------------------------------------------------------------
	private void HarvestButton_OnClick(object sender, System.EventArgs e)
	{
		// The button and particles are removed first, so the icon disappears as soon as it is
		// clicked.
		ReferenceUtil.DestroyAndClear(ref _HarvestButton);
		ReferenceUtil.DestroyAndClear(ref _AnimParticles);

		// If TryOpen returns false, _IsChoosingResource stays false and the next OnUpdate
		// recreates the harvest icon when the resource is ready.
		_IsChoosingResource		= InfoAction.TryOpen(MapViewCache.Instance.FindCellAt(_MapCell.MapLocation));
	}

	//------------------------------------------------------------------------------------------
	private	void ProtectedInvoke()
	{
		// Timer callbacks skip the rebuild once the view is disposed.
		if (!_isDisposed) Initialize();
	}

	//------------------------------------------------------------------------------------------
	private	void SpyCoolDown()
	{
		if (!_isDisposed) Initialize();
	}

	//------------------------------------------------------------------------------------------
	private	void AttackCoolDownNo()
	{
		if (!_isDisposed) Initialize();
	}

	//------------------------------------------------------------------------------------------
	private	void AttackCoolDownPrevent()
	{
		if (!_isDisposed) Initialize();
	}

	//------------------------------------------------------------------------------------------
	private	void ChooseButton_OnClick(object sender, System.EventArgs e)
	{
		// The context object links the list dialog and the network request. The dialog opens at
		// once, before any reply arrives.
		var context = new CellDialogContext();
		context.owner = this;
		Mineria.Audio.AudioManager.PlaySound(StringTable.Get2(1990715142));
		context.dialog = ItemListDialog.Show();
		context.dialog.SetCaption(Localization.Get(StringTable.Get2(1990629455)));
		context.dialog.SetHeader(Localization.Get(StringTable.Get2(1990629472)));
		// Picking an item closes the dialog through the FactionView overload.
		context.dialog.RegisterHandler(new ItemListDialog.ItemSelectedHandler(context.HandleResult));
		var request = new ChannelRequest();
		var data = new ChannelRequestType();
		data.X = _MapCell.X;
		data.Y = _MapCell.Y;
		data.ContinentIndex = _MapCell.Continent.Index;
		// Asks the server about this cell by its coordinates and continent. The reply is handled
		// on the main thread by the response overload of HandleResult.
		request.Send(data).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.HandleResult));
	}

	//------------------------------------------------------------------------------------------
	private sealed partial class CellDialogContext
	{
		/// <summary>
		/// The dialog that is open and the view that opened it.
		/// </summary>
		internal ItemListDialog		dialog;
		internal MapCellView		owner;

		// A pick closes the list.
		internal void HandleResult(FactionView view)
		{
			dialog.CloseDialog();
		}

		// The reply refreshes the cell and, while the list is open, fills it with the owner's map items.
		internal void HandleResult(ChannelResponseType response, Message channel)
		{
			// The list is filled only when the reply succeeded with both a cell and an owner, and
			// the dialog has not been disposed in the meantime.
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Cell != null && response.Owner != null && !dialog.IsDisposed)
			{
				MapViewCache.Instance.UpdateCellState(response.Cell, 1);
				var items = new Mineria.Data.ObservableList<InventoryItem>();
				// Only amulets flagged as map actions are offered in the list.
				items.AddRange(System.Linq.Enumerable.Where(response.Owner.Amulets, item => item.IsMapAction));
				dialog.SetItems(items);
			}
		}
	}
}

/*
 * Builds and refreshes a building dialog in one of four modes: info, upgrade, repair, or repair of
 * every damaged defense. The static factories pass a mode, a city, an optional building and a
 * dismiss layer to UIDialog.CreateDialog, and _InitializeDialog takes that same set of arguments.
 * _InitializeDialog subscribes to the city's and the building's PropertyChanged events and calls
 * DisplayDetail. DisplayDetail creates row widgets under the detail background, records them in
 * m_detail, stacks them and resizes the dialog. Later health or resource changes go to
 * _HandleHealthChange, which rewrites the existing rows in place, and _DestroyDialog unsubscribes
 * and destroys the rows.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;
using CityMode = PlayerCity.CityMode;

public sealed partial class StructureDialog : UIDialog
{
	#region public enum

	/// <summary>
	/// Chooses which rows DisplayDetail builds and how _SetInfoDataRow formats values. RepairAll is
	/// the only mode whose factory passes no building.
	/// </summary>
	public enum DialogMode
	{
		/// <summary>
		/// Current stats, plus an extra row chosen by building kind.
		/// </summary>
		Info,
		/// <summary>
		/// Shows what the next level adds, then the upgrade cost and requirement.
		/// </summary>
		Upgrade,
		/// <summary>
		/// Health and healing cost of the single building.
		/// </summary>
		Repair,
		/// <summary>
		/// Health and healing cost summed over every damaged defense in the city, with a count per
		/// kind.
		/// </summary>
		RepairAll,
	}

	#endregion  //public enum

	#region private

	/// <summary>
	/// Set once in _InitializeDialog. _SetInfoDataRow reads it too, so Upgrade also changes how
	/// bars and labels render.
	/// </summary>
	private DialogMode m_mode;

	/// <summary>
	/// Source of resource availability, troop counts, building space and level records. It is
	/// subscribed in init and released in _DestroyDialog.
	/// </summary>
	private PlayerCity m_city;

	/// <summary>
	/// Null in RepairAll. Every path that dereferences it runs only when a building was given: the
	/// non-RepairAll display modes, the info button, and handlers bound by rows that need a
	/// building.
	/// </summary>
	private Building m_building;

	/// <summary>
	/// Parent of every detail row. DisplayDetail sets its height to 140 plus the rows' heights.
	/// </summary>
	private UISprite m_detailBG;

	/// <summary>
	/// Rows in display order. DisplayDetail stacks them by index, and ClearDetail destroys their
	/// game objects.
	/// </summary>
	private List<UIWidget> m_detail;

	private sealed partial class RepairRowContext
	{
		/// <summary>
		/// Gem price shown on the instant-repair button, rounded up from the fractional gem cost.
		/// </summary>
		internal long RepairCost;
		internal StructureDialog dialog;
	}

	private sealed partial class UpgradeRowContext
	{
		/// <summary>
		/// Gem price shown on the instant-upgrade button, taken from the building's next-level gem
		/// cost.
		/// </summary>
		internal long UpgradeCost;
		internal StructureDialog dialog;
	}

	#endregion  //private

	#region Init

	/// <summary>
	/// Does no setup; all state is assigned in _InitializeDialog.
	/// </summary>
	public StructureDialog()
	{

	}

	/// <summary>
	/// Sets the dialog behaviour, stores the mode, city and building, and hooks change events. It
	/// then optionally shows the info button and builds the detail rows. m_detail must be created
	/// before DisplayDetail runs, and DisplayDetail must run last because it reads every field set
	/// above.
	/// </summary>
	protected void _InitializeDialog(DialogMode mode, PlayerCity city, Building building, int lightDismissLayer)
	{
		_animation = UIDialog.AnimationType.None;
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;

		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		// Only a positive layer overrides the base value. Zero or a negative number keeps whatever
		// _lightDismissLayer already holds.
		if (lightDismissLayer > 0)
		{
			_lightDismissLayer = lightDismissLayer;
		}

		m_mode = mode;

		m_city = city;
		// The city holds this delegate until _DestroyDialog removes it. Events that arrive after
		// disposal are dropped by the _isDisposed checks in the handlers.
		m_city.PropertyChanged += OnCityPropertyChanged;

		// RepairAll passes null, so only the city is watched in that mode.
		if (building != null)
		{
			m_building = building;
			m_building.PropertyChanged += OnBuildingPropertyChanged;
		}

		m_detailBG = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
		m_detail = new List<UIWidget>();

		// The info button appears only for categories 0, 2 and 6, and only when the kind is not
		// 56, 57 or 10. In Info mode those three kinds get _MakeLabelInfoRow, which already prints
		// the same description the button would open.
		if (m_building != null)
		{
			switch (m_building.Info.Category)
			{
				case 0:
				case 2:
				case 6:
					if (m_building.BuildingKind != 56L
						&& m_building.BuildingKind != 57L
						&& m_building.BuildingKind != 10L)
					{
						ShowInfoButton();
					}
					break;
			}
		}
		// Runs after every field above is assigned, because it reads the mode, city, building and
		// background sprite.
		DisplayDetail();
	}

	/// <summary>
	/// Activates the info button found by name and routes its click to ShowBuildingDescription.
	/// Assigning onClick replaces any handler set before, so calling this twice does not stack
	/// clicks.
	/// </summary>
	private void ShowInfoButton()
	{
		var btnInfo = DialogObject.GetChild(StringTable.Get2(1990662994));
		btnInfo.SetActive(true);
		btnInfo.GetEventListener().onClick = ShowBuildingDescription;
	}

	#endregion  //Init

	#region Dispose

	/// <summary>
	/// Unsubscribes both handlers before dropping the references, then destroys the rows. The null
	/// checks let this run after an init that received no building.
	/// </summary>
	protected override void _DestroyDialog()
	{
		if (m_city != null)
		{
			m_city.PropertyChanged -= OnCityPropertyChanged;
			m_city = null;
		}

		if (m_building != null)
		{
			m_building.PropertyChanged -= OnBuildingPropertyChanged;
			m_building = null;
		}

		ClearDetail();
	}

	#endregion  //Dispose

	#region Event

	/// <summary>
	/// Ignores events after disposal. Any change event whose property names include the watched
	/// city property triggers the same in-place refresh as a building change.
	/// </summary>
	private void OnCityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (_isDisposed)
		{
			return;
		}
		// Wraps the event args so one or more property names can be tested in a single Contains
		// call.
		var name = new PropertyNameCollection(e);
		if (name.Contains(StringTable.Get2(1990663012)))
		{
			_HandleHealthChange();
		}
	}

	/// <summary>
	/// Refreshes when either of the two watched building properties changes. The second name is
	/// also the name of the health data row that _HandleHealthChange rewrites.
	/// </summary>
	private void OnBuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (_isDisposed)
		{
			return;
		}

		var name = new PropertyNameCollection(e);
		if (name.Contains(StringTable.Get2(1990662922), StringTable.Get2(1990662932)))
		{
			_HandleHealthChange();
		}
	}

	#endregion

	#region Display

	/// <summary>
	/// Unity's Object.Destroy takes effect at the end of the frame. The list empties at once, but
	/// the old widgets stay in the hierarchy until then.
	/// </summary>
	private void ClearDetail()
	{
		for (int i = 0; i < m_detail.Count; i++)
		{
			UnityEngine.Object.Destroy(m_detail[i].gameObject);
		}
		m_detail.Clear();
	}

	/// <summary>
	/// Rebuilds the whole detail area. It destroys any old rows, creates the rows for the current
	/// mode, stacks them and repositions the dialog. Every mode except RepairAll reads m_building.
	/// </summary>
	private void DisplayDetail()
	{
		ClearDetail();

		switch (m_mode)
		{
			case DialogMode.Info:
				// Header formatted with the building's name and current level.
				m_detailBG.GetChild<UILabel>(StringTable.Get2(1990719329)).text = string.Format(Localization.Get(StringTable.Get2(1990715520)), m_building.Info.Name, m_building.Level);

				m_detail.Add(_MakeHealthRow());

				// Adds one extra row chosen by kind. Kind 9 gets troops, kinds 10, 56 and 57 get a
				// description label, and kind 0 gets loot. Other kinds get only the stats row.
				switch (m_building.BuildingKind)
				{
					case 9L:
						m_detail.Add(_MakeTroopRow());
						break;
					case 10L:
					case 56L:
					case 57L:
						m_detail.Add(_MakeLabelInfoRow());
						break;

					case 0L:
						m_detail.Add(_MakeLootInfoRow());
						break;
				}
				break;

			case DialogMode.Upgrade:
				// Header formatted with the level the upgrade leads to.
				m_detailBG.GetChild<UILabel>(StringTable.Get2(1990719329)).text = string.Format(Localization.Get(StringTable.Get2(1990662945)), m_building.NextLevel);

				m_detail.Add(_MakeHealthRow());

				// Only kind 0 checks ingredients, and the row is added only if some ingredient
				// count rises at the next level.
				if (m_building.BuildingKind == 0L)
				{
					var ingredientRow = _MakeIngredientRow();
					if (ingredientRow != null)
						m_detail.Add(ingredientRow);
				}

				// The cost row is added last, so it sits at the bottom of the stack.
				m_detail.Add(_MakeUpgradeCostRow());
				break;

			case DialogMode.Repair:
				m_detailBG.GetChild<UILabel>(StringTable.Get2(1990719329)).text = string.Format(Localization.Get(StringTable.Get2(1990662852)), m_building.Info.Name, m_building.Level);

				// Health row showing current over maximum health, followed by the healing cost of
				// this one building.
				m_detail.Add(_MakeRepairInfoRow(StringTable.Get2(1990662886), m_building.Health, (float)m_building.Info.Stats.Health));
				m_detail.Add(_MakeCostRow(m_building.GetHealingCost()));
				break;

			// Aggregates every matching building into one health total, one combined cost and a
			// count per kind.
			case DialogMode.RepairAll:
				float healthNow = 0.0f;
				float healthFull = 0.0f;
				ResourceCost cost = new ResourceCost();
				var dicCnt = new Dictionary<long, int>();

				foreach (Building building in m_city.Buildings)
				{
					// Counts a building only when its State is 1, it is a defense, and its health
					// is below its maximum. Full-health defenses add nothing.
					if (building.State == 1L
						&& building.Info.IsDefense
						&& building.Health < building.Info.Stats.Health)
					{
						healthNow += building.Health;
						healthFull += building.Info.Stats.Health;

						// Each resource and the time are summed separately. For example, healing
						// costs of 100 gold with 30 s and 50 gold with 20 s add up to 150 gold and
						// 50 s.
						var repairCost = building.GetHealingCost();
						cost.Crystal += repairCost.Crystal;
						cost.Mithril += repairCost.Mithril;
						cost.Gold += repairCost.Gold;
						cost.Time += repairCost.Time;

						// Counts damaged buildings per kind. Three damaged buildings of kind A and
						// one of kind B give {A: 3, B: 1}, which becomes two grid cells.
						if (dicCnt.ContainsKey(building.BuildingKind))
						{
							dicCnt[building.BuildingKind] += 1;
						}
						else
						{
							dicCnt[building.BuildingKind] = 1;
						}
					}
				}
				m_detailBG.GetChild<UILabel>(StringTable.Get2(1990719329)).text = Localization.Get(StringTable.Get2(1990662810));
				m_detail.Add(_MakeRepairInfoRow(StringTable.Get2(1990662841), healthNow, healthFull));
				// The grid of kinds is skipped when no building matched.
				if (dicCnt.Count > 0)
				{
					m_detail.Add(_MakeAllWallRow(dicCnt));
				}
				m_detail.Add(_MakeCostRow(cost));
				break;
		}

		// The layout starts from a base height of 140. The first row sits at y = -100, and each
		// later row sits below the previous one by that row's height.
		m_detailBG.height = 140;

		var dy = -100;
		for (int i = 0; i < m_detail.Count; i++)
		{
			var pos = m_detail[i].transform.localPosition;
			pos.y = dy;
			m_detail[i].transform.localPosition = pos;

			// For example, rows of height 200 and 150 land at -100 and -300, and the background
			// grows to 140 + 350 = 490.
			dy -= m_detail[i].height;
			m_detailBG.height += m_detail[i].height;
		}

		// The dialog's y becomes minus half the UI height, plus 220, plus the background height.
		// With a UI height of 1280 and a background of 490, that is -640 + 220 + 490 = 70, so
		// taller content moves the dialog up.
		DialogObject.transform.localPosition = new Vector3(0.0f, StorageHelper.GetUiSize().y / -2.0f + 220.0f + m_detailBG.height, DialogObject.transform.localPosition.z);
	}

	/// <summary>
	/// Instantiates the given prefab under the background. The data row it fills is looked up by a
	/// fixed name from the whole DialogObject, the same lookup _HandleHealthChange uses. The bar
	/// fill is health / full, and the difference argument is 0, so no upgrade delta is shown.
	/// </summary>
	private UIWidget _MakeRepairInfoRow(string prefabName, float health, float full)
	{
		var detailRepair = ReferenceUtil.AddChildComponent(prefabName, m_detailBG.gameObject);
		_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990662932)), string.Format(Localization.Get(StringTable.Get2(1990662737)), health.ToString(StringTable.Get2(1990700658)), full.ToString(StringTable.Get2(1990700658))), 0.0f, health / full);
		return detailRepair.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Builds the healing-cost row. It shows the time on one button and the rounded-up gem price on
	/// the other, and lists each resource in the shortage colour when the city lacks it. A new
	/// RepairRowContext per row lets the click handlers carry the gem price this row displays.
	/// </summary>
	private UIWidget _MakeCostRow(ResourceCost cost)
	{
		var context = new RepairRowContext();
		context.dialog = this;
		string numberFormat = StringTable.Get2(1990700658);

		var detailCost = ReferenceUtil.AddChildComponent(StringTable.Get2(1990662666), m_detailBG.gameObject);
		var resources = detailCost.GetChild(StringTable.Get2(1990662691));
		var timeButton = detailCost.GetChild(StringTable.Get2(1990662707));
		var gemButton = detailCost.GetChild(StringTable.Get2(1990663617));

		timeButton.GetChild<UILabel>(StringTable.Get2(1990711633)).text = TimeFormatter.FormatSeconds((float)cost.Time);
		timeButton.GetEventListener().onClick = context.OnRepairClick;

		// Math.Ceiling rounds any fraction up, so a gem cost of 12.2 is shown and stored as 13.
		context.RepairCost = (long)Math.Ceiling(cost.GetGemCost(m_city));
		gemButton.GetChild<UILabel>(StringTable.Get2(1990711633)).text = context.RepairCost.ToString(numberFormat);
		gemButton.GetEventListener().onClick = context.OnInstantRepairClick;

		// Becomes false if any one of the three resources exceeds what the city has available.
		// Only the time button is greyed for that; the gem button stays active.
		bool canAfford = true;

		UILabel label = resources.GetChild<UILabel>(StringTable.Get2(1990697941), StringTable.Get2(1990711633));
		label.text = cost.Crystal.ToString(numberFormat);
		if (cost.Crystal > m_city.CrystalAvailable)
		{
			label.color = DialogRoot.GetShortageColor();
			canAfford = false;
		}

		label = resources.GetChild<UILabel>(StringTable.Get2(1990697981), StringTable.Get2(1990711633));
		label.text = cost.Mithril.ToString(numberFormat);
		if (cost.Mithril > m_city.MithrilAvailable)
		{
			label.color = DialogRoot.GetShortageColor();
			canAfford = false;
		}

		label = resources.GetChild<UILabel>(StringTable.Get2(1990697867), StringTable.Get2(1990711633));
		label.text = cost.Gold.ToString(numberFormat);
		if (cost.Gold > m_city.GoldAvailable)
		{
			label.color = DialogRoot.GetShortageColor();
			canAfford = false;
		}

		timeButton.Grayscale(!canAfford);

		return detailCost.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Fills one data row. It activates the row, optionally sets its icon, sets the progress bar,
	/// and writes the label. The cost argument is the next-level difference, and full is the bar
	/// fraction, clamped so that 0.75 stays 0.75 and 1.3 becomes 1. The row is returned so callers
	/// can collect it for layout.
	/// </summary>
	private GameObject _SetInfoDataRow(GameObject row, string label, float cost, float full, string spriteName = null, string foregroudSpriteName = null)
	{
		row.SetActive(true);

		var labelValue = row.GetChild<UILabel>(StringTable.Get2(1990711633));
		var pbProgressBar = row.GetChild<UISlider>(StringTable.Get2(1990711370));

		if (!string.IsNullOrEmpty(spriteName))
		{
			// Set icon if the object has one and the param is set.
			var iconSprite = row.GetComponent<UISprite>();
			// Looks for the icon on the row itself first and falls back to a named child. If
			// neither has a sprite, the icon is left unchanged.
			if (iconSprite == null)
				iconSprite = row.GetChild<UISprite>(StringTable.Get2(1990712304));
			if (iconSprite != null)
				iconSprite.spriteName = spriteName;
		}

		//set progress bar
		if (pbProgressBar != null)
		{
			pbProgressBar.value = Mathf.Clamp01(full);
			// Swaps the bar's foreground sprite when one is given, for example to a different
			// sprite when troops reach capacity.
			if (!string.IsNullOrEmpty(foregroudSpriteName))
			{
				var pbSprite = pbProgressBar.foregroundWidget.GetComponent<UISprite>();
				if (pbSprite != null)
				{
					pbSprite.spriteName = foregroudSpriteName;
				}
			}

			// In Upgrade the bar's foreground is hidden, so only the background of the bar shows.
			pbProgressBar.foregroundWidget.gameObject.SetActive(!(m_mode == DialogMode.Upgrade));
		}

		if (labelValue != null)
		{
			// A difference is shown only in Upgrade and only when the value rises. A zero or
			// negative difference leaves just the label.
			if (cost > 0.0f && m_mode == DialogMode.Upgrade)
			{
				// We have a difference in values to show (e.g. 1 -> 2, or 4x10 -> 4x12)
				if (Math.Abs(cost - Math.Floor(cost)) < 0.0001f)
				{
					labelValue.text = string.Format(StringTable.Get2(1990711432), label, cost);
				}
				else if (m_building.BuildingKind == 17L)
				{
					labelValue.text = string.Format(StringTable.Get2(1990657022), label, cost);
				}
				else
				{
					labelValue.text = string.Format(StringTable.Get2(1990656923), label, cost);
				}
			}
			else
			{
				labelValue.text = label;
			}
		}
		return row;
	}

	#endregion //Display

	#region Row make

	/// <summary>
	/// Instantiates the stats prefab and fills a data row for each stat that applies to this
	/// building. The rows depend on mode, kind and category. It then stacks the rows and sets the
	/// widget height to fit. Rows that never get filled stay inactive and take no layout space.
	/// </summary>
	private UIWidget _MakeHealthRow()
	{
		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663994), m_detailBG.gameObject);
		var detailWidget = detail.GetComponent<UIWidget>();
		var rows = new List<GameObject>();
		string numberFormat = StringTable.Get2(1990700658);

		var building = m_building.Info;
		var nextLevelBuilding = m_building.NextLevelInfo;

		// In Upgrade the health row is skipped unless the next level has more health. In other
		// modes it always shows current over maximum health.
		if (m_mode != DialogMode.Upgrade || nextLevelBuilding.Stats.Health > building.Stats.Health)
		{
			rows.Add(_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990662932)),
				m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), m_building.Health.ToString(numberFormat), building.Stats.Health.ToString(numberFormat)) : building.Stats.Health.ToString(numberFormat),
				(float)(nextLevelBuilding.Stats.Health - building.Stats.Health),
				m_building.Health / building.Stats.Health));
		}

		switch (m_building.BuildingKind)
		{
			// Capacity and production rate. In other modes the capacity label and bar use
			// EffectiveCapacity, while the Upgrade label and difference use the base Capacity.
			case 0:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					m_building.AccumulatedResource / m_building.EffectiveCapacity,
					StringTable.Get2(1990715392),
					StringTable.Get2(1990715329)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715392)));
				// Replaces the capacity row title's localisation key for this kind only.
				detail.GetChild<UILocalize>(StringTable.Get2(1990660802), StringTable.Get2(1990719329)).key = StringTable.Get2(1990663850);
				// Building-space rows appear only in Info. They compare used space 2 against limit
				// 11 and used space 1 against limit 1, the same pairs that ClickDefenseSpace and
				// ClickResourceSpace report.
				if (m_mode == DialogMode.Info)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663745)),
						string.Format(Localization.Get(StringTable.Get2(1990662737)), m_city.UsedBuildingSpace(2), building.LocationLimitForBuilding(11)),
						(float)(nextLevelBuilding.LocationLimitForBuilding(11) - building.LocationLimitForBuilding(11)),
						(float)m_city.UsedBuildingSpace(2) / (float)building.LocationLimitForBuilding(11)));
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663784)),
						string.Format(Localization.Get(StringTable.Get2(1990662737)), m_city.UsedBuildingSpace(1), building.LocationLimitForBuilding(1)),
						(float)(nextLevelBuilding.LocationLimitForBuilding(1) - building.LocationLimitForBuilding(1)),
						(float)m_city.UsedBuildingSpace(1) / (float)building.LocationLimitForBuilding(1)));

					// Defense space button
					detail.GetChild(StringTable.Get2(1990663745), StringTable.Get2(1990711622)).GetEventListener().onClick = ClickDefenseSpace;

					// Resource space button
					detail.GetChild(StringTable.Get2(1990663784), StringTable.Get2(1990711622)).GetEventListener().onClick = ClickResourceSpace;
				}
				break;
			// Kinds 1 and 2 use the base Capacity in the label and bar; only the icon and bar
			// sprites differ between them.
			case 1:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, building.Capacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					m_building.AccumulatedResource / building.Capacity,
					StringTable.Get2(1990715486),
					StringTable.Get2(1990714386)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715486)));
				break;
			case 2:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, building.Capacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					m_building.AccumulatedResource / building.Capacity,
					StringTable.Get2(1990715495),
					StringTable.Get2(1990714418)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715495)));
				break;
			// Kinds 3, 4 and 18 show Inventory against Capacity, plus SecondaryValue in place of a
			// rate.
			case 3:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.Inventory, building.Capacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					(float)m_building.Inventory / (float)building.Capacity,
					StringTable.Get2(1990715486),
					StringTable.Get2(1990714386)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663835)),
					building.SecondaryValue.ToString(numberFormat),
					(float)(nextLevelBuilding.SecondaryValue - building.SecondaryValue),
					0f,
					StringTable.Get2(1990715486)));
				break;
			case 4:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.Inventory, building.Capacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					(float)m_building.Inventory / (float)building.Capacity,
					StringTable.Get2(1990715495),
					StringTable.Get2(1990714418)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663835)),
					building.SecondaryValue.ToString(numberFormat),
					(float)(nextLevelBuilding.SecondaryValue - building.SecondaryValue),
					0f,
					StringTable.Get2(1990715495)));
				break;
			case 18:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.Inventory, building.Capacity) : building.Capacity.ToString(numberFormat),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					(float)m_building.Inventory / (float)building.Capacity,
					StringTable.Get2(1990715392),
					StringTable.Get2(1990715329)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663835)),
					building.SecondaryValue.ToString(numberFormat),
					(float)(nextLevelBuilding.SecondaryValue - building.SecondaryValue),
					0f,
					StringTable.Get2(1990715392)));
				break;
			// Kinds 58, 59 and 61 pass a capacity difference of 0, so Upgrade shows no capacity
			// delta. Math.Max keeps the bar's divisor at least 1 when EffectiveCapacity is 0.
			case 58:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity) : building.Capacity.ToString(numberFormat),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715486),
					StringTable.Get2(1990714386)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715486)));
				break;
			case 59:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity) : building.Capacity.ToString(numberFormat),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715495),
					StringTable.Get2(1990714418)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715495)));
				break;
			case 61:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990660802)),
					m_mode != DialogMode.Upgrade ? string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity) : building.Capacity.ToString(numberFormat),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715392),
					StringTable.Get2(1990715329)));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663901)),
					string.Format(Localization.Get(StringTable.Get2(1990663907)), building.Rate),
					(float)(nextLevelBuilding.Rate - building.Rate),
					0f,
					StringTable.Get2(1990715392)));
				break;
			// The second row's text depends on the city: a player city in Info mode includes the
			// city's total troop capacity, and any other case shows only SecondaryValue.
			case 7:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664096)),
					string.Format(StringTable.Get2(1990720639), building.Capacity),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					0f));
				detail.GetChild<UILocalize>(StringTable.Get2(1990664096), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656310);
				if (m_city.mode == CityMode.Player && m_mode == DialogMode.Info)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656340)),
						string.Format(StringTable.Get2(1990656238), building.SecondaryValue, TimeFormatter.FormatLocalized(StringTable.Get2(1990663487), new object[] { m_city.TotalTroopCapacity })),
						(float)(nextLevelBuilding.SecondaryValue - building.SecondaryValue),
						0f));
				}
				else
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656340)),
						string.Format(StringTable.Get2(1990709804), building.SecondaryValue),
						(float)(nextLevelBuilding.SecondaryValue - building.SecondaryValue),
						0f));
				}
				detail.GetChild<UILocalize>(StringTable.Get2(1990656340), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656141);
				break;
			// In Upgrade each of range, rate and capacity is shown only if the next level raises
			// it. Range is halved for display, so a stored range of 10 shows 5.
			case 9:
				if (m_mode != DialogMode.Upgrade || nextLevelBuilding.Stats.Range > building.Stats.Range)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663792)),
						string.Format(Localization.Get(StringTable.Get2(1990663683)), (building.Stats.Range / 2).ToString(numberFormat)),
						(float)((nextLevelBuilding.Stats.Range - building.Stats.Range) / 2),
						0f));
					detail.GetChild<UILocalize>(StringTable.Get2(1990663792), StringTable.Get2(1990719329)).key = StringTable.Get2(1990663713);
				}
				if (m_mode != DialogMode.Upgrade || nextLevelBuilding.Rate > building.Rate)
				{
					string rateText = TimeFormatter.FormatLocalized(StringTable.Get2(1990656472), new object[] { building.Rate });
					if (m_mode == DialogMode.Info)
					{
						long maxLevel = m_building.MaxLevel;
						// Scans the levels above the current one up to MaxLevel and stops at the
						// first whose Rate beats the current Rate. With rates 2, 2 and 3 at levels
						// 3, 4 and 5 and the building at level 2, it appends rate 3 at level 5.
						// Levels with no record are skipped.
						for (long level = m_building.Level + 1L; level <= maxLevel; level++)
						{
							var levelInfo = m_city.GetRecord(m_building.BuildingKind, level);
							if (levelInfo != null && levelInfo.Rate > building.Rate)
							{
								rateText += string.Format(StringTable.Get2(1990656496), TimeFormatter.FormatLocalized(StringTable.Get2(1990656408), new object[] { levelInfo.Rate, level }));
								break;
							}
						}
					}
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664096)),
						rateText,
						(float)(nextLevelBuilding.Rate - building.Rate),
						0f));
					detail.GetChild<UILocalize>(StringTable.Get2(1990664096), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656444);
				}
				if (m_mode != DialogMode.Upgrade || nextLevelBuilding.Capacity > building.Capacity)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656340)),
						TimeFormatter.FormatLocalized(StringTable.Get2(1990656377), new object[] { building.Capacity }),
						(float)(nextLevelBuilding.Capacity - building.Capacity),
						0f));
					detail.GetChild<UILocalize>(StringTable.Get2(1990656340), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656287);
				}
				break;
			// SecondaryValue and its difference are divided by 1000 before display, which is why
			// _SetInfoDataRow has a fractional format for kind 17.
			case 17:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664096)),
					string.Format(StringTable.Get2(1990720639), building.Capacity),
					(float)(nextLevelBuilding.Capacity - building.Capacity),
					0f));
				detail.GetChild<UILocalize>(StringTable.Get2(1990664096), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656187);
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656340)),
					string.Format(StringTable.Get2(1990718328), building.SecondaryValue / 1000f),
					(nextLevelBuilding.SecondaryValue - building.SecondaryValue) / 1000f,
					0f));
				detail.GetChild<UILocalize>(StringTable.Get2(1990656340), StringTable.Get2(1990719329)).key = StringTable.Get2(1990656082);
				break;
			// Damage per second uses its own number format. The attack-preference row is added
			// only when PreferenceType is nonzero.
			case 28:
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656116)),
					building.Stats.DPS.ToString(StringTable.Get2(1990656014)),
					nextLevelBuilding.Stats.DPS - building.Stats.DPS,
					0f));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656007)), building.Stats.AttackType_String, 0f, 0f));
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663792)),
					string.Format(Localization.Get(StringTable.Get2(1990656041)), building.Stats.AttackTarget_String, (building.Stats.Range / 2).ToString(numberFormat)),
					(float)((nextLevelBuilding.Stats.Range - building.Stats.Range) / 2),
					0f));
				if (building.Stats.PreferenceType != 0)
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656966)), building.Stats.AttackPreference_String, 0f, 0f));
				break;
			// Army stations show the city's troop count, as a percentage string from the current
			// player when the city is an NPC city.
			default:
				if (m_building.Info.Stats.IsArmyStation)
				{
					if (m_city.mode == CityMode.Npc)
					{
						rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664096)),
							Player.Current.GetPercentTroopCount(m_city.TotalTroopCount), 0f, 0f));
					}
					else
					{
						rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664096)),
							m_city.TotalTroopCount.ToString(numberFormat), 0f, 0f));
					}
					detail.GetChild<UILocalize>(StringTable.Get2(1990664096), StringTable.Get2(1990719329)).key = StringTable.Get2(1990664116);
				}
				break;
		}

		// A second pass by category adds rows on top of the kind rows. Category 2 defenses always
		// add DPS and, in Info, attack type, range and preference. Categories 1 and 2 add
		// experience in Info, with different icons.
		switch (building.Category)
		{
			case 2:
				if (building.IsDefense)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656116)),
						building.Stats.DPS.ToString(StringTable.Get2(1990656014)),
						nextLevelBuilding.Stats.DPS - building.Stats.DPS,
						0f));

					if (m_mode == DialogMode.Info)
					{
						rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656007)), building.Stats.AttackType_String, 0f, 0f));
						rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990663792)),
							string.Format(Localization.Get(StringTable.Get2(1990656041)), building.Stats.AttackTarget_String, (building.Stats.Range / 2).ToString(numberFormat)),
							(float)((nextLevelBuilding.Stats.Range - building.Stats.Range) / 2),
							0f));
						if (building.Stats.PreferenceType != 0)
							rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990656966)), building.Stats.AttackPreference_String, 0f, 0f));
					}
				}
				if (m_mode == DialogMode.Info)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990657001)),
						building.Cost.Experience.ToString(numberFormat),
						(float)(nextLevelBuilding.Cost.Experience - building.Cost.Experience),
						0f,
						StringTable.Get2(1990715581),
						StringTable.Get2(1990715329)));
				}
				break;
			case 1:
				if (m_mode == DialogMode.Info)
				{
					rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990657001)),
						building.Cost.Experience.ToString(numberFormat),
						(float)(nextLevelBuilding.Cost.Experience - building.Cost.Experience),
						0f,
						StringTable.Get2(1990663540),
						StringTable.Get2(1990711396)));
				}
				break;
		}

		// The level-cap row appears in Upgrade when either the current or the next level has a
		// nonzero cap.
		if (m_mode == DialogMode.Upgrade)
		{
			if (building.LevelCap != 0
				|| nextLevelBuilding.LevelCap != 0)
			{
				rows.Add(_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990708984)), building.LevelCap.ToString(numberFormat),
					(float)(nextLevelBuilding.LevelCap - building.LevelCap),
					0f));
			}
		}

		// Rows start at y = -48 and step down 68, or 80 for the two space rows and the resources
		// row. For example, health, defense-space and one more row land at -48, -116 and -196. dy
		// ends at -264, so the height is -12 + 264 = 252.
		var dy = -48;
		for (int i = 0; i < rows.Count; i++)
		{
			var pos = rows[i].transform.localPosition;
			pos.y = dy;
			rows[i].transform.localPosition = pos;

			var rowName = rows[i].name;
			if (rowName == StringTable.Get2(1990663745)
				|| rowName == StringTable.Get2(1990663784)
				|| rowName == StringTable.Get2(1990662691))
			{
				dy -= 80;
			}
			else
			{
				dy -= 68;
			}
		}
		detailWidget.height = -12 - dy;

		return detailWidget;
	}

	/// <summary>
	/// Fills the troop panel. For a player city it shows the current player's troop total against
	/// the city's capacity. The bar switches to the second foreground sprite when the total reaches
	/// or passes capacity. Other cities get a placeholder text and an empty bar.
	/// </summary>
	private UIWidget _MakeTroopRow()
	{
		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664043), m_detailBG.gameObject);
		string numberFormat = StringTable.Get2(1990700658);

		var detailWidget = detail.GetComponent<UIWidget>();
		if (m_city.mode == CityMode.Player)
		{
			_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664076)),
				string.Format(Localization.Get(StringTable.Get2(1990662737)), Player.Current.TotalTroopCount, m_city.TotalTroopCapacity),
				0,
				(float)(Player.Current.TotalTroopCount) / (float)(m_city.TotalTroopCapacity),
				null,
				Player.Current.TotalTroopCount >= m_city.TotalTroopCapacity ? StringTable.Get2(1990711412) : StringTable.Get2(1990714418));
			detail.GetChild<UILabel>(StringTable.Get2(1990663940), StringTable.Get2(1990711633)).text = Player.Current.Report.OwnedArmyUnitCount.ToString(numberFormat);
		}
		else
		{
			_SetInfoDataRow(detail.GetChild(StringTable.Get2(1990664076)),
				Localization.Get(StringTable.Get2(1990714475)),
				0,
				0);
			detail.GetChild<UILabel>(StringTable.Get2(1990663940), StringTable.Get2(1990711633)).text = Localization.Get(StringTable.Get2(1990714475));
		}

		// This check tests Npc while the one above tests Player. A city in neither mode therefore
		// gets the placeholder capacity row but absolute troop and wounded counts.
		if (m_city.mode != CityMode.Npc)
		{
			DialogObject.GetChild<UILabel>(StringTable.Get2(1990664095), StringTable.Get2(1990711633)).text = m_city.TotalTroopCount.ToString(numberFormat);
			DialogObject.GetChild<UILabel>(StringTable.Get2(1990663958), StringTable.Get2(1990711633)).text = m_city.TotalWoundedTroop.ToString(numberFormat);
		}
		else
		{
			DialogObject.GetChild<UILabel>(StringTable.Get2(1990664095), StringTable.Get2(1990711633)).text = Player.Current.GetPercentTroopCount(m_city.TotalTroopCount);
			DialogObject.GetChild<UILabel>(StringTable.Get2(1990663958), StringTable.Get2(1990711633)).text = Localization.Get(StringTable.Get2(1990714475));
		}

		return detailWidget;
	}

	/// <summary>
	/// Shows the building description. The height follows the printed text plus 36, so text printed
	/// 120 units tall gives a 156-unit row.
	/// </summary>
	private UIWidget _MakeLabelInfoRow()
	{
		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663276), m_detailBG.gameObject);
		var title = detail.GetChild<UILabel>(StringTable.Get2(1990719329));
		title.text = m_building.Info.Description;
		var detailWidget = detail.GetComponent<UIWidget>();
		detailWidget.height = (int)title.printedSize.y + 36;

		return detailWidget;
	}

	/// <summary>
	/// Shows the loot per resource. When Loot is null, the labels keep whatever the prefab holds.
	/// </summary>
	private UIWidget _MakeLootInfoRow()
	{
		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663350), m_detailBG.gameObject);
		var row = detail.GetChild(StringTable.Get2(1990662691));
		row.SetActive(true);

		if (m_building.Loot != null)
		{
			row.GetChild<UILabel>(StringTable.Get2(1990697941), StringTable.Get2(1990711633)).text = m_building.Loot.Crystal.ToString(StringTable.Get2(1990700658));
			row.GetChild<UILabel>(StringTable.Get2(1990697981), StringTable.Get2(1990711633)).text = m_building.Loot.Mithril.ToString(StringTable.Get2(1990700658));
			row.GetChild<UILabel>(StringTable.Get2(1990697867), StringTable.Get2(1990711633)).text = m_building.Loot.Gold.ToString(StringTable.Get2(1990700658));
		}

		return detail.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Adds one grid cell per damaged kind, with the icon from that kind's level-1 record and the
	/// count formatted onto it. Two cell children are hidden. Dictionary enumeration order is
	/// unspecified, so the cell order is not fixed.
	/// </summary>
	private UIWidget _MakeAllWallRow(Dictionary<long, int> dicCnt)
	{
		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663646), m_detailBG.gameObject);
		var grid = detail.GetChild<UIGrid>(StringTable.Get2(1990692063));
		foreach (var item in dicCnt)
		{
			var cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663666), grid.gameObject);
			var b = m_city.GetRecord(item.Key, 1L);
			cell.GetComponent<UIPrefabLoader>().Prefab = b.Art.IconPrefab;
			cell.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990718210), item.Value);
			cell.GetChild(StringTable.Get2(1990663568)).SetActive(false);
			cell.GetChild(StringTable.Get2(1990711622)).SetActive(false);
		}
		// Reposition lays out the cells added in this call; without it, new cells would keep their
		// instantiated positions.
		grid.Reposition();
		return detail.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Adds a cell for each ingredient whose count rises at the next level, labelled with the
	/// increase: counts of 2 then 3 give a formatted 1. Entries are matched by index, so the
	/// current level needs at least as many ingredients as the next.
	/// </summary>
	private UIWidget _MakeIngredientRow()
	{
		int i;
		bool haveInfo = false;
		var currentBuildinInfo = m_building.Info;
		var nextBuildinInfo = m_building.NextLevelInfo;

		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663646), m_detailBG.gameObject);
		var grid = detail.GetChild<UIGrid>(StringTable.Get2(1990692063));
		for (i = 0; i < nextBuildinInfo.Ingredients.Length; i++)
		{
			if (nextBuildinInfo.Ingredients[i].Count > currentBuildinInfo.Ingredients[i].Count)
			{
				var row = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663666), grid.gameObject);
				var countText = string.Format(StringTable.Get2(1990663493), nextBuildinInfo.Ingredients[i].Count - currentBuildinInfo.Ingredients[i].Count);
				// Ingredient ids 11 and 1 get fixed icons and buttons that open the defense-space
				// and resource-space messages. Any other id borrows the icon from that id's
				// level-1 record and hides the extra children.
				switch (nextBuildinInfo.Ingredients[i].IngredientId)
				{
					case 11:
						row.GetComponent<UIPrefabLoader>().Prefab = StringTable.Get2(1990663586);
						row.GetChild<UILabel>(StringTable.Get2(1990700645)).text = countText;
						row.GetChild<UISprite>(StringTable.Get2(1990663568)).spriteName = StringTable.Get2(1990715581);
						row.GetChild(StringTable.Get2(1990711622)).GetEventListener().onClick = ClickDefenseSpace;
						break;
					case 1:
						row.GetComponent<UIPrefabLoader>().Prefab = StringTable.Get2(1990663504);
						row.GetChild<UILabel>(StringTable.Get2(1990700645)).text = countText;
						row.GetChild<UISprite>(StringTable.Get2(1990663568)).spriteName = StringTable.Get2(1990663540);
						row.GetChild(StringTable.Get2(1990711622)).GetEventListener().onClick = ClickResourceSpace;
						break;
					default:
						var resourceInfo = m_city.GetRecord((long)nextBuildinInfo.Ingredients[i].IngredientId, 1L);
						row.GetComponent<UIPrefabLoader>().Prefab = resourceInfo.Art.IconPrefab;
						row.GetChild<UILabel>(StringTable.Get2(1990700645)).text = countText;
						row.GetChild(StringTable.Get2(1990663568)).SetActive(false);
						row.GetChild(StringTable.Get2(1990711622)).SetActive(false);
						break;
				}
				haveInfo = true;
			}
		}
		grid.Reposition();

		// With no increases the prefab is destroyed and null returned, and DisplayDetail then
		// skips the row.
		if (haveInfo)
		{
			return detail.GetComponent<UIWidget>();
		}

		ReferenceUtil.DestroyAndClear(ref detail);
		return null;
	}

	/// <summary>
	/// Builds the upgrade-cost row from the next level's cost. It works like _MakeCostRow, but
	/// first checks the building requirement and swaps the resource list for a requirement panel
	/// when the requirement is not met.
	/// </summary>
	private UIWidget _MakeUpgradeCostRow()
	{
		var context = new UpgradeRowContext();
		context.dialog = this;
		var nextBuildinInfo = m_building.NextLevelInfo;
		var cost = nextBuildinInfo.Cost;
		string numberFormat = StringTable.Get2(1990700658);

		var detail = ReferenceUtil.AddChildComponent(StringTable.Get2(1990663182), m_detailBG.gameObject);
		var resources = detail.GetChild(StringTable.Get2(1990662691));
		var timeButton = detail.GetChild(StringTable.Get2(1990662707));
		var gemButton = detail.GetChild(StringTable.Get2(1990663617));

		timeButton.GetChild<UILabel>(StringTable.Get2(1990711633)).text = TimeFormatter.FormatSeconds((float)cost.Time);
		timeButton.GetEventListener().onClick = context.OnUpgradeClick;

		context.UpgradeCost = m_building.GetNextLevelGemCost();
		gemButton.GetChild<UILabel>(StringTable.Get2(1990711633)).text = context.UpgradeCost.ToString(numberFormat);
		gemButton.GetEventListener().onClick = context.OnInstantUpgradeClick;

		bool canAfford = true;
		bool requirementMet = true;
		// The resource amounts are shown and checked against availability only when the
		// requirement is met.
		if (m_city.MeetsRequirement(cost.RequiredKind, cost.RequiredLevel))
		{
			UILabel label = resources.GetChild<UILabel>(StringTable.Get2(1990697941), StringTable.Get2(1990711633));
			label.text = cost.Crystal.ToString(numberFormat);
			if (cost.Crystal > m_city.CrystalAvailable)
			{
				label.color = DialogRoot.GetShortageColor();
				canAfford = false;
			}

			label = resources.GetChild<UILabel>(StringTable.Get2(1990697981), StringTable.Get2(1990711633));
			label.text = cost.Mithril.ToString(numberFormat);
			if (cost.Mithril > m_city.MithrilAvailable)
			{
				label.color = DialogRoot.GetShortageColor();
				canAfford = false;
			}

			label = resources.GetChild<UILabel>(StringTable.Get2(1990697867), StringTable.Get2(1990711633));
			label.text = cost.Gold.ToString(numberFormat);
			if (cost.Gold > m_city.GoldAvailable)
			{
				label.color = DialogRoot.GetShortageColor();
				canAfford = false;
			}
		}
		else
		{
			var requirement = detail.GetChild(StringTable.Get2(1990663203));
			requirement.SetActive(true);
			resources.SetActive(false);

			var requirementLabel = requirement.GetChild<UILabel>(StringTable.Get2(1990712296));
			requirementLabel.gameObject.SetActive(true);
			// Names the required building and level. For RequiredKind -1 this text is replaced
			// just below by a fixed message and a level row.
			requirementLabel.text = string.Format(Localization.Get(StringTable.Get2(1990663218)), m_city.GetRecord(cost.RequiredKind, cost.RequiredLevel).Name, cost.RequiredLevel);

			if (cost.RequiredKind == -1L)
			{
				requirementLabel.text = Localization.Get(StringTable.Get2(1990664170));

				var levelRow = requirement.GetChild(StringTable.Get2(1990707992));
				levelRow.SetActive(true);
				levelRow.GetChild<UILabel>(StringTable.Get2(1990711633)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990719297), new object[] { cost.RequiredLevel });
				levelRow.GetChild<UILabel>(StringTable.Get2(1990702876), StringTable.Get2(1990699542)).text = cost.RequiredLevel.ToString();
				levelRow.GetChild(StringTable.Get2(1990711622)).GetEventListener().onClick = ShowLevelRequirementInfo;

				// Moves the level row down and the message up so the two don't overlap in the
				// panel.
				levelRow.transform.localPosition = new Vector3(0f, -30f, 0f);
				requirementLabel.transform.localPosition = new Vector3(0f, 40f, 0f);
			}

			// An unmet requirement greys out both buttons, whatever resources the city has.
			canAfford = false;
			requirementMet = false;
		}

		// The time button is grey when resources are short or the requirement is unmet. The gem
		// button is grey only for an unmet requirement, so gems stay usable when resources are
		// short.
		timeButton.Grayscale(!canAfford);
		gemButton.Grayscale(!requirementMet);

		return detail.GetComponent<UIWidget>();
	}

	#endregion

	#region refresh message

	/// <summary>
	/// Rewrites labels and bars of rows that already exist, found by name from DialogObject,
	/// without rebuilding or re-laying-out the dialog. Only the health row and the kinds in the
	/// switch are refreshed. The label formats follow _MakeHealthRow.
	/// </summary>
	private void _HandleHealthChange()
	{
		// RepairAll has no building and no per-building rows to refresh.
		if (m_building == null)
		{
			return;
		}
		// Current and next-level info feed the Upgrade label and the difference, as in
		// _MakeHealthRow.
		var cBuilding = m_building.Info;
		var nBuilding = m_building.NextLevelInfo;
		string numberFormat = StringTable.Get2(1990700658);

		_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990662932)),
			m_mode == DialogMode.Upgrade ? cBuilding.Stats.Health.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), m_building.Health.ToString(numberFormat), m_building.Info.Stats.Health.ToString(numberFormat)),
			(float)(nBuilding.Stats.Health - cBuilding.Stats.Health),
			m_building.Health / cBuilding.Stats.Health);

		// Refreshes accumulated resources for kinds 0, 1, 2, 58, 59 and 61, troop values for kind
		// 9 in Info mode, and troop counts for army stations.
		switch (m_building.BuildingKind)
		{
			case 0:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity),
					(float)(nBuilding.Capacity - cBuilding.Capacity),
					m_building.AccumulatedResource / m_building.EffectiveCapacity,
					StringTable.Get2(1990715392),
					StringTable.Get2(1990715329));
				break;
			case 1:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, cBuilding.Capacity),
					(float)(nBuilding.Capacity - cBuilding.Capacity),
					m_building.AccumulatedResource / cBuilding.Capacity,
					StringTable.Get2(1990715486),
					StringTable.Get2(1990714386));
				break;
			case 2:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, cBuilding.Capacity),
					(float)(nBuilding.Capacity - cBuilding.Capacity),
					m_building.AccumulatedResource / cBuilding.Capacity,
					StringTable.Get2(1990715495),
					StringTable.Get2(1990714418));
				break;
			case 58:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715486),
					StringTable.Get2(1990714386));
				break;
			case 59:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715495),
					StringTable.Get2(1990714418));
				break;
			case 61:
				_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990660802)),
					m_mode == DialogMode.Upgrade ? cBuilding.Capacity.ToString(numberFormat) : string.Format(Localization.Get(StringTable.Get2(1990662737)), (int)m_building.AccumulatedResource, m_building.EffectiveCapacity),
					0f,
					m_building.AccumulatedResource / Math.Max(1L, m_building.EffectiveCapacity),
					StringTable.Get2(1990715392),
					StringTable.Get2(1990715329));
				break;
			// Refreshes the troop panel built by _MakeTroopRow, which exists only in Info mode.
			case 9:
				if (m_mode == DialogMode.Info)
				{
					if (m_city.mode == CityMode.Player)
					{
						_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990664076)),
						string.Format(Localization.Get(StringTable.Get2(1990662737)), Player.Current.TotalTroopCount, m_city.TotalTroopCapacity),
						0,
						(float)(Player.Current.TotalTroopCount) / (float)(m_city.TotalTroopCapacity),
						null,
						Player.Current.TotalTroopCount >= m_city.TotalTroopCapacity ? StringTable.Get2(1990711412) : StringTable.Get2(1990714418));
					}
					else
					{
						_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990664076)),
						m_city.TotalTroopCapacity.ToString(numberFormat),
						0,
						0);
					}

					if (m_city.mode != CityMode.Npc)
						DialogObject.GetChild<UILabel>(StringTable.Get2(1990664095), StringTable.Get2(1990711633)).text = m_city.TotalTroopCount.ToString(numberFormat);
					else
						DialogObject.GetChild<UILabel>(StringTable.Get2(1990664095), StringTable.Get2(1990711633)).text = Player.Current.GetPercentTroopCount(m_city.TotalTroopCount);
				}
				break;
			default:
				if (m_building.Info.Stats.IsArmyStation)
				{
					if (m_city.mode == CityMode.Npc)
						_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990664096)),
							Player.Current.GetPercentTroopCount(m_city.TotalTroopCount), 0, 0);
					else
						_SetInfoDataRow(DialogObject.GetChild(StringTable.Get2(1990664096)),
							m_city.TotalTroopCount.ToString(numberFormat), 0, 0);
					DialogObject.GetChild<UILocalize>(StringTable.Get2(1990664096), StringTable.Get2(1990719329)).key = StringTable.Get2(1990664116);
				}
				break;
		}
	}
	#endregion //refresh message

	#region static create

	/// <summary>
	/// The four factories load the same dialog prefab and differ only in mode and in whether a
	/// building is passed.
	/// </summary>
	public static StructureDialog Info(PlayerCity city, Building building, int lightDismissLayer)
	{
		return UIDialog.CreateDialog<StructureDialog>(DialogRoot.GetForegroundContainer(), StringTable.Get2(1990660994), DialogMode.Info, city, building, lightDismissLayer);
	}
	public static StructureDialog Upgrade(PlayerCity city, Building building, int lightDismissLayer)
	{
		return UIDialog.CreateDialog<StructureDialog>(DialogRoot.GetForegroundContainer(), StringTable.Get2(1990660994), DialogMode.Upgrade, city, building, lightDismissLayer);
	}
	public static StructureDialog Repair(PlayerCity city, Building building, int lightDismissLayer)
	{
		return UIDialog.CreateDialog<StructureDialog>(DialogRoot.GetForegroundContainer(), StringTable.Get2(1990660994), DialogMode.Repair, city, building, lightDismissLayer);
	}
	/// <summary>
	/// Passes null for the building, which makes m_building null and limits _HandleHealthChange to
	/// an early return.
	/// </summary>
	public static StructureDialog RepairAll(PlayerCity city, int lightDismissLayer)
	{
		return UIDialog.CreateDialog<StructureDialog>(DialogRoot.GetForegroundContainer(), StringTable.Get2(1990660994), DialogMode.RepairAll, city, null, lightDismissLayer);
	}

	#endregion //static create

	#region local click

	/// <summary>
	/// Bound only by ShowInfoButton, which runs only when a building exists.
	/// </summary>
	private void ShowBuildingDescription(GameObject o)
	{
		MessageDialog2.CreateMessage(m_building.Info.Name, m_building.Info.Description);
	}

	/// <summary>
	/// Static because the message uses only localised text and no dialog state.
	/// </summary>
	private static void ShowLevelRequirementInfo(GameObject o)
	{
		MessageDialog2.CreateMessage(Localization.Get(StringTable.Get2(1990717692)), Localization.Get(StringTable.Get2(1990719194)));
	}

	/// <summary>
	/// Builds the message from a header and three lines, each wrapped in the same line format. The
	/// lines are the limit for 11, the city's used space 2, and DefenseBuildingSpace.
	/// </summary>
	private void ClickDefenseSpace(GameObject o)
	{
		var msg = Localization.Get(StringTable.Get2(1990663430));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663487)), m_building.Info.LocationLimitForBuilding(11)));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663377)), m_city.UsedBuildingSpace(2)));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663410)), m_city.DefenseBuildingSpace));
		MessageBox.Show(msg);
	}

	/// <summary>
	/// Same layout as ClickDefenseSpace, using limit 1, used space 1 and ResourceBuildingSpace.
	/// </summary>
	private void ClickResourceSpace(GameObject o)
	{
		var msg = Localization.Get(StringTable.Get2(1990663336));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663487)), m_building.Info.LocationLimitForBuilding(1)));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663377)), m_city.UsedBuildingSpace(1)));
		msg += string.Format(StringTable.Get2(1990663459), string.Format(Localization.Get(StringTable.Get2(1990663410)), m_city.ResourceBuildingSpace));
		MessageBox.Show(msg);
	}

	#endregion
}

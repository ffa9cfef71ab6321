/*
 * Keeps the Unity scene objects for one Building in a PlayerCity in step with that building's
 * data. The constructor subscribes to the building's property changes and change handler, then
 * RefreshBuilding loads the main view prefab, level badge, scaffold and markers and picks per-kind
 * parts. Later property changes from the building or city are sent to narrower refreshers for
 * position, health, progress, buttons, inventory and working state, and most of those end in
 * RefreshWidgets and UpdatePosition. The three action buttons share one buttonLoader and one
 * actionButton, and the four overlay widgets replace each other through ClearComponents. Disposal
 * destroys the scene objects and unsubscribes from the building and city.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using Mineria.Audio;
using SH.GUI.Control;

/// <summary>
/// One view per Building. viewOffset is the main prefab's local position after scaling, captured in
/// RefreshBuilding, and UpdatePosition adds it to the tile coordinates on every move.
/// </summary>
public sealed class BuildingView : DisposableObject { private Building building; private Vector3 viewOffset;

/// <summary>
/// view is the loaded main prefab, or the CreateViewObject placeholder when ShouldHideView is true.
/// workingOffset is the scaffold prefab's own local position, added to the tile coordinates like
/// viewOffset.
/// </summary>
private GameObject view; private Vector3 workingOffset;
/// <summary>
/// Scaffold prefab, loaded only while State is 0 or 2, and chosen by the footprint value
/// Info.fax.gvm.
/// </summary>
private GameObject workingView;
/// <summary>
/// Loaded by RefreshSpyMarker only when the city is under spy and the building is kind 0.
/// UpdatePosition puts it on the view's position.
/// </summary>
private GameObject spyMarker;
/// <summary>
/// UpdatePosition places this at the tile coordinates with height 0, and DisposeBuilding destroys
/// it with the view.
/// </summary>
private GameObject groundMarker;

/// <summary>
/// Child of view that shows the level number. UpdateNextLevelIcon toggles one of its children.
/// </summary>
private GameObject levelBadge;

/// <summary>
/// parentTransform is the shared parent of all scene objects this view creates. The city
/// subscription is added only for certain kinds in RefreshBuilding.
/// </summary>
private Transform parentTransform; private PlayerCity city;

/// <summary>
/// The collection this view belongs to. OnHarvested walks it to mark every view of the same kind as
/// full.
/// </summary>
private ICollection<BuildingView> allViews;

/// <summary>
/// Taken from a different child per kind in RefreshBuilding. UpdateWeaponDirection aims it, and
/// RefreshWorkingState enables it for kinds 1 and 2.
/// </summary>
private Animator animator;
/// <summary>
/// Frame selector whose Index is driven by inventory fill (kinds 3, 4, 18), working state (kind 7)
/// or damage (kind 31).
/// </summary>
private UISpriteArray spriteArray;

/// <summary>
/// Children shown while working (ShowWorkingObjects) or while idle (ShowIdleObjects). The list is
/// refilled on every rebuild.
/// </summary>
private List<GameObject> workingObjects;

/// <summary>
/// The repair, heal and harvest refreshers all write these two fields. Setting buttonLoader.Prefab
/// to a path loads that asset into LoadedObject, and comparing Prefab with the wanted path tells
/// which button is current.
/// </summary>
private UI3DButton actionButton;
private UIPrefabLoader buttonLoader;

/// <summary>
/// While true, RefreshHarvestButton does nothing. OnHarvested sets it when nothing could be stored,
/// and OnCityPropertyChanged clears it once the matching storage no longer reports full.
/// </summary>
private bool storageFull;

/// <summary>
/// The four overlay widgets. Each time one is created it is passed to ClearComponents, which
/// destroys the other three.
/// </summary>
private ChoicePanel choicePanel;
private SliderWidget progressWidget;
private NameLabel inactiveLabel;

private SliderLabel healthLabel;

/// <summary>
/// Exists only while the building is selected. DisposeBuilding leaves it alone, so a selection
/// survives RefreshBuilding.
/// </summary>
private SelectionRingView selectionRing;

public BuildingView(Building spBuildingManager, PlayerCity player, Transform parent, ICollection<BuildingView> allBuildings) 
{
    // The building subscriptions are made before the first build so that no change is missed.
    // _DisposeInternal removes both of them.
    building = spBuildingManager;
    building.PropertyChanged += OnBuildingPropertyChanged;
    building.AddChangeHandler(OnHarvested);
    city = player;
    parentTransform = parent;
    allViews = allBuildings;
	// The list must exist before RefreshBuilding, which clears it and fills it per kind.
	workingObjects = new List<GameObject>();
    RefreshBuilding();
}

/// <summary>
/// Lets OnHarvested compare kinds across sibling views.
/// </summary>
public Building GetBuilding()
{
    return building;
}

/// <summary>
/// Destroys every overlay widget except the one passed, compared by reference. Passing null
/// destroys all four. For example, ClearComponents(progressWidget) right after a new SliderWidget
/// is made leaves only that slider alive.
/// </summary>
protected void ClearComponents(DisposableObject disposable)
{
    if (choicePanel != disposable)
    {
        ReferenceUtil.DestroyAndClear(ref choicePanel);
    }

    if (progressWidget != disposable)
    {
        ReferenceUtil.DestroyAndClear(ref progressWidget);
    }

    if (inactiveLabel != disposable)
    {
        ReferenceUtil.DestroyAndClear(ref inactiveLabel);
    }

    if (healthLabel != disposable)
    {
        ReferenceUtil.DestroyAndClear(ref healthLabel);
    }
}

/// <summary>
/// Returns a level badge parented to parent, or null. Whether it shows depends first on
/// constructionInfo.fav: values 0, 1, 2 and 5 always show; 6 shows only when fan is 0 or 9;
/// anything else returns null. For example, fav 6 with fan 3 gives no badge.
/// </summary>
public static GameObject CreateLevelBadge(Transform parent, RecordRange constructionInfo, long nivel)
{
    GameObject asset = null;

    bool showNivel = false;
    int num = constructionInfo.fav;
    switch (num)
    {
        case 0:
        case 1:
        case 2:
        case 5:
            showNivel = true;
            break;
        case 6:
            switch (constructionInfo.fan)
            {
                case 0:
                case 9:
                    showNivel = true;
                    break;
                default:
                    break;
            }
            break;
        default:
            break;
    }

    if (showNivel)
    {
        // A fan of 56 or 57 suppresses the badge even when fav allowed it. A fan of 10 picks
        // between two prefabs by level, with level 12 as the switch point, and does not depend on
        // the footprint.
        num = constructionInfo.fan;
        if (num == 56 || num == 57)
		{
			showNivel = false;
		}
		else if (num == 10)
		{
			asset = ReferenceUtil.LoadPrefab((nivel >= 12L) ? StringTable.Get2(1990628135) : StringTable.Get2(1990628127));
		}
    }

    if (showNivel)
	{
        // If fan did not choose a prefab, the footprint value picks it: 4, 6 and 8/10 each have a
        // prefab. Any other footprint value leaves asset null, and the method returns null.
        if (asset == null)
        {
            num = constructionInfo.fax.gvm;
            switch (num)
            {
                case 4:
                    asset = ReferenceUtil.LoadPrefab("PixBase_Archer4");
                    break;
                case 6:
                    asset = ReferenceUtil.LoadPrefab(StringTable.Get2(1990628127));
                    break;
                case 8:
                case 10:
                    asset = ReferenceUtil.LoadPrefab(StringTable.Get2(1990628135));
                    break;
            }
        }

        if (asset != null)
        {
            // Setting transform.parent keeps the world transform. So the badge is scaled by BaseViewScale in
            // the grandparent's space, then moved under the view without taking on the view's
            // ViewScale a second time.
            asset.transform.parent = parent.parent;
            asset.transform.localScale *= GameConfig.Current.BaseViewScale;
		    asset.transform.localPosition *= GameConfig.Current.BaseViewScale;

            asset.transform.parent = parent;		
		    // Writes the level as a plain decimal, for example 7 becomes "7", into the badge's
		    // TextMesh child.
		    asset.GetChild<TextMesh>(StringTable.Get2(1990702876)).text = nivel.ToString();
        }
	}

    return asset;
}

public static GameObject CreateViewObject(Transform parent, int type)
{
    GameObject assetBase = null;

    int num = type;
    switch (num)
    {
        case 4:
            assetBase = ReferenceUtil.LoadPrefab("PixBase_Archer5");
            break;
        case 6:
            assetBase = ReferenceUtil.LoadPrefab("PixBase_Archer7");
            break;
        case 8:
        case 10:
            assetBase = ReferenceUtil.LoadPrefab("PixBase_Archer9");
            break;
    }

    if (assetBase != null)
    {
        // The object is parented first, so here the BaseViewScale scale applies in the parent's space,
        // unlike the level badge.
        assetBase.transform.parent = parent;
        assetBase.transform.localScale *= GameConfig.Current.BaseViewScale;
		assetBase.transform.localPosition *= GameConfig.Current.BaseViewScale;
    }
	return assetBase;
}

/// <summary>
/// True exactly while a selection ring exists, that is, between SetSelected(true) and
/// SetSelected(false).
/// </summary>
public bool HasWorldLabel()
{
    return selectionRing != null;
}

/// <summary>
/// Creates or removes the selection ring. Repeated calls with the same flag do nothing, because
/// each branch also checks whether the ring already exists.
/// </summary>
public void SetSelected(bool preview)
{
    if (preview && selectionRing == null)
    {
        selectionRing = SelectionRingView.Create(building.Info.fax.gvm, view.transform.parent);
        // The ring shows whether the city accepts the current placement, and its grid shows only
        // while the building is moving.
        selectionRing.SetValid(city.IsPlacementValid(building));
		selectionRing.SetGridVisible(building.IsMoving);
		// Kind 60 always gets highlight level 0. Other kinds use half of Info.fax.gvh.
		selectionRing.SetHighlightLevel((building.BuildingKind != 60L) ? (building.Info.fax.gvh / 2) : 0);
		// The view sits at the tile origin plus viewOffset, so subtracting viewOffset puts the
		// ring at the tile origin, on the ground plane.
		selectionRing.GetRingObject().transform.localPosition = new Vector3(view.transform.localPosition.x - viewOffset.x, 0f, view.transform.localPosition.z - viewOffset.z);
		
		BumpSelection.ilw(view, 0.3f);

        AudioManager.PlaySound(building.Info.fau.gyf);

        if (!ShouldHideView())
        {
            RefreshWidgets();
        }
    }
    else if (!preview && selectionRing != null)
    {
        // On deselect with an invalid placement, ApplyPendingPosition runs before the ring is
        // destroyed, because the ring holds the validity flag.
        if (!selectionRing.GetValid())
        {
            building.ApplyPendingPosition();
        }

        ReferenceUtil.DestroyAndClear(ref selectionRing);

        if (!ShouldHideView())
        {
            RefreshWidgets();
        }
    }
}

/// <summary>
/// Asset name that RefreshBuilding loads as the main view.
/// </summary>
public string GetPrefabName()
{
    return building.Info.fau.gyc;
}

/// <summary>
/// True only in Spy mode for a damaged building. Every property handler returns early when it is
/// true, and RefreshBuilding builds the placeholder instead.
/// </summary>
public bool ShouldHideView()
{
    return city.mode == PlayerCity.CityMode.Spy && building.IsDamaged;
}

// Private methods

private void RefreshBuilding()
{
    // The city subscription is removed first, because the kind switch below adds it again. Without
    // this step each rebuild would add another handler.
    if (city != null)
    {
        city.PropertyChanged -= this.OnCityPropertyChanged;
    }

    // Clears every earlier scene object and overlay widget before loading new ones.
    DisposeBuilding();
  
    if (!ShouldHideView())
    {
        // GameObject base building
		view = ReferenceUtil.LoadPrefab(GetPrefabName());
        // Scaling happens after parenting, so the prefab's own local position is scaled too. For
        // example, a prefab at (0.5, 0, 0.5) with ViewScale 2 gives viewOffset (1, 0, 1), and at X
        // 3 the view lands at 3 * TileSize + 1.
        view.transform.parent = parentTransform;
    
        view.transform.localScale *= building.Info.ViewScale;
		view.transform.localPosition *= building.Info.ViewScale;

        viewOffset = view.transform.localPosition;
       
		// In Spy mode the badge appears only if the spied building exposes its level.
		if (city.mode != PlayerCity.CityMode.Spy || building.IsLevelInfoAvailableToSpy)
		{
	        levelBadge = BuildingView.CreateLevelBadge(view.transform, building.Info, building.Level);		
		}

        // Cleared here because each kind below adds its own children, and a rebuild must not keep
        // the previous ones.
        workingObjects.Clear();

        // Kinds 0, 1, 2 and 17 in this range, and 58, 59 and 61 in the second range, are the ones
        // that listen to city changes. OnCityPropertyChanged uses that to lift storageFull.
        long num = building.BuildingKind;
        if (num >= 0L && num <= 31L)
        {
            // The range check above keeps the cast to int exact.
            switch ((int)num)
            {
                case 0:
                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    if (city != null)
                    {
                        city.PropertyChanged += this.OnCityPropertyChanged;
                    }
                    break;
                case 1:
                    animator = view.GetChild<Animator>("anim");

                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    if (city != null)
                    {
                        city.PropertyChanged += this.OnCityPropertyChanged;
                    }
                    break;
                case 2:
                    animator = view.GetChild<Animator>("anim_arrow");

                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    if (city != null)
                    {
                        city.PropertyChanged += this.OnCityPropertyChanged;
                    }
                    break;
                case 3:
                case 4:
                case 18:
                    spriteArray = view.GetComponentInChildren<UISpriteArray>();
                    break;
                case 7:
                case 10:
                    spriteArray = view.GetComponent<UISpriteArray>();
                    workingObjects.Add(view.GetChild("sprite_working_header"));
                    break;
                case 9:
                    workingObjects.Add(view.GetChild("ArchersTraining_O1"));
                    workingObjects.Add(view.GetChild("ArchersTraining_X1"));
                    break;
                case 11:
                case 13:
                case 15:
                {
                    buttonLoader = view.GetComponent<UIPrefabLoader>();

                    // Kinds 11, 13 and 15 find their animator by tag and switch it on.
                    // UpdateWeaponDirection later fires it for kinds 11 and 13.
                    this.animator = view.FindChildComponentByTag<Animator>("TimelyFX_OilExplode4");
                    this.animator.enabled = true;
                    break;
                }
                case 12:
                case 14:
                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    break;
                case 17:
                    spriteArray = view.GetComponent<UISpriteArray>();
                    workingObjects.Add(view.GetChild("sprite_working_header"));

                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    if (city != null)
                    {
                        city.PropertyChanged += this.OnCityPropertyChanged;
                    }
                    break;
                case 31:
                    buttonLoader = view.GetComponent<UIPrefabLoader>();
                    spriteArray = view.GetComponentInChildren<UISpriteArray>();
                    break;
            }
        }
        
		// Second range of kinds. Kinds 56 and 57 collect three basket children, which
		// RefreshWorkingState shows while idle.
		if (num >= 56L && num <= 61L)
		{
		    switch ((int)num)
		    {
		        case 58:
		        case 59:
		        case 61:
		            buttonLoader = view.GetComponent<UIPrefabLoader>();
		            if (city != null)
		            {
		                city.PropertyChanged += this.OnCityPropertyChanged;
		            }
		            break;

                case 56:
		        case 57:
		        {
		            workingObjects.Add(view.GetChild("ResourceCrystalBasket"));
		            workingObjects.Add(view.GetChild("ResourceMithrilBasket"));
		            workingObjects.Add(view.GetChild("ResourceGoldBasket"));
                    break;
		        }
		        default:
		            break;
		    }
		}

        // Any earlier scaffold has its Fire child switched off and gets a ShrinkAndDestroy
        // component, then the reference is dropped so this view no longer moves it.
        if (workingView != null)
        {
            workingView.FindChildByName("Fire").SetActive(false);
            workingView.AddComponent<ShrinkAndDestroy>();
            workingView = null;
        }

        // States 0 and 2 get a scaffold chosen by the footprint value. It is parented like the
        // view, and its own local position becomes workingOffset.
        if (building.State == 0L || building.State == 2L)
        {
            switch (building.Info.fax.gvm)
            {
                case 8:
                case 10:
                    workingView = ReferenceUtil.LoadPrefab("PixWorking_Archer2");
                    break;
                case 6:
                    workingView = ReferenceUtil.LoadPrefab("PixWorking_Archer0");
                    break;
                case 2:
                case 4:
                    workingView = ReferenceUtil.LoadPrefab("PixWorking_Archer1");
                    break;
            }

            workingView.transform.parent = parentTransform;
            workingOffset = workingView.transform.localPosition;

            // At level 0 only the scaffold is visible. At higher levels the old building stays
            // visible and the scaffold's header sprite is hidden.
            if (building.Level == 0L)
            {
                view.SetActive(false);
            }
            else
            {
                workingView.FindChildByName("sprite_working_header").SetActive(false);
            }
        }

        // These run after the kind switch because they read animator, spriteArray, buttonLoader
        // and workingObjects. UpdateInventory ends in RefreshWidgets, which calls UpdatePosition
        // and so places everything at the tile.
        this.RefreshOverlay();
        this.RefreshSpyMarker();
        this.UpdateInventory();
        this.RefreshHarvestButton();
        this.RefreshHealButton();
        this.RefreshRepairButton();
        this.RefreshWorkingState();
        UpdateNextLevelIcon();		
    }
    else
    {
        // Hidden path: only the placeholder is created. It is placed without animation, and no
        // widgets or buttons are built.
        view = CreateViewObject(parentTransform, building.Info.fax.gvm);

        UpdatePosition(false);
    }
}

/// <summary>
/// Shows the badge's in-progress icon while IsNextLevelReady is true. Nothing happens when no badge
/// was created.
/// </summary>
private void UpdateNextLevelIcon() 
{
    if (levelBadge != null)
    {
        levelBadge.GetChild("icon_nextlevel_in_progress").SetActive(building.IsNextLevelReady);
    }
}

private void RefreshOverlay() 
{
}

private void RefreshSpyMarker()
{
    // The old marker is destroyed first, so repeated calls never leave more than one.
    // UpdatePosition sets its position afterwards.
    ReferenceUtil.DestroyAndClear(ref spyMarker);

    if (city.IsUnderSpy && building.BuildingKind == 0L)
    {
        spyMarker = ReferenceUtil.LoadPrefab("PixBasePlus");
        spyMarker.transform.parent = parentTransform;
    }
}

/// <summary>
/// Drives the animator only when it exists and is active. Info.fau.gyg chooses the mode: -1 passes
/// the signed direction. 0 always passes a negative magnitude and mirrors x scale: direction 0.7
/// gives Direction -0.7 and a negative x scale, while -0.7 gives -0.7 and a positive scale.
/// </summary>
private void UpdateWeaponDirection()
{
    if (animator != null && animator.gameObject.activeInHierarchy)
    {
        switch (building.Info.fau.gyg)
        {
            case -1:
                this.animator.SetFloat("Direction", this.building.WeaponDirection);
                break;
            case 0:
                this.animator.SetFloat("Direction", Math.Abs(this.building.WeaponDirection) * -1f);
                animator.transform.localScale = new Vector3(Math.Abs(animator.transform.localScale.x) * (this.building.WeaponDirection < 0f ? 1 : -1), animator.transform.localScale.y, animator.transform.localScale.z);
                break;
            case 1:
                // Mode 1 is the reverse: a positive magnitude, with x scale negative when the
                // direction is negative. Math.Abs on the current scale makes the result depend
                // only on the direction, so repeated calls do not flip it back.
                this.animator.SetFloat("Direction", Math.Abs(this.building.WeaponDirection));
                animator.transform.localScale = new Vector3(Math.Abs(animator.transform.localScale.x) * (this.building.WeaponDirection < 0f ? -1 : 1), animator.transform.localScale.y, animator.transform.localScale.z);
                break;
        }

        long num = building.BuildingKind;
        // Kinds 11 and 13 also fire on each direction change. Kind 12 only turns.
        if (num >= 11L && num <= 13L)
        {
            switch ((int)num)
            {
                case 11:
                case 13:
                    this.animator.SetTrigger("Fire");
                    break;
            }
        }
    }
}

/// <summary>
/// The caller has already moved the object to its target. This puts it back at startPos and tweens
/// it to the target over 0.1 seconds.
/// </summary>
private void AnimateMove(Vector3 startPos, GameObject level)
{
    Vector3 finalPos = level.transform.localPosition;
    level.transform.localPosition = startPos;

    TweenPosition tweenPosition = TweenPosition.Begin(level, 0.1f, finalPos);
    tweenPosition.from = startPos;
}

private void UpdatePosition(bool showAnimation)
{
    Vector3 vector;

    // Building X maps to local x, and building Y maps to local z. Each one is multiplied by
    // TileSize.
    float num = this.building.X * CoordinateConverter.TileSize;
    float num2 = this.building.Y * CoordinateConverter.TileSize;

    // Each object keeps its old local position before the jump, so AnimateMove can slide from
    // there when showAnimation is true.
    if (workingView != null)
    {
        vector = workingView.transform.localPosition;
        workingView.transform.localPosition = new Vector3(num + this.workingOffset.x, this.workingOffset.y, num2 + this.workingOffset.z);

        if (showAnimation)
        {
            this.AnimateMove(vector, workingView);
        }
    }

    if (view != null)
    {
        vector = view.transform.localPosition;
        view.transform.localPosition = new Vector3(num + this.viewOffset.x, this.viewOffset.y, num2 + this.viewOffset.z);

        if (showAnimation)
        {
            this.AnimateMove(vector, view);
        }

        // The spy and ground markers are moved only inside the view branch, so they stay put while
        // view is null.
        if (spyMarker != null)
        {
            vector = spyMarker.transform.localPosition;
            spyMarker.transform.localPosition = view.transform.localPosition;

            if (showAnimation)
            {
                this.AnimateMove(vector, spyMarker);
            }
        }

        if (groundMarker != null)
        {
            vector = groundMarker.transform.localPosition;
            groundMarker.transform.localPosition = new Vector3(num, 0f, num2);

            if (showAnimation)
            {
                this.AnimateMove(vector, groundMarker);
            }
        }
    }

    if (choicePanel != null)
    {
        vector = choicePanel.GetPanel().transform.localPosition;
        // Puts the panel at the footprint centre, then pulls it 5 units back along its forward
        // axis. For example, footprint value 3 with TileSize 1 gives an offset of (3 + 1) / 2 = 2
        // on both axes.
        choicePanel.GetPanel().transform.localPosition = new Vector3(num + (building.Info.fax.gvm + 1) * CoordinateConverter.TileSize / 2f, 0f, num2 + (building.Info.fax.gvm + 1) * CoordinateConverter.TileSize / 2f);
        choicePanel.GetPanel().transform.localPosition = choicePanel.GetPanel().transform.localPosition - (choicePanel.GetPanel().transform.forward * 5f);

        if (showAnimation)
        {
            this.AnimateMove(vector, choicePanel.GetPanel());
        }
    }

    if (progressWidget != null)
    {
        vector = progressWidget.GetRoot().transform.localPosition;
        // The slider uses footprint + 0.5 instead of + 1, so it sits slightly nearer the origin
        // than the choice panel.
        progressWidget.GetRoot().transform.localPosition = new Vector3(num + (building.Info.fax.gvm + 0.5f) * CoordinateConverter.TileSize / 2f, 0f, num2 + (building.Info.fax.gvm + 0.5f) * CoordinateConverter.TileSize / 2f);
        progressWidget.GetRoot().transform.localPosition = progressWidget.GetRoot().transform.localPosition - (progressWidget.GetRoot().transform.forward * 5f);

        // Kind 10 below level 12 is dropped 0.35 units. Level 12 is also where CreateLevelBadge
        // switches that kind's badge prefab.
        if (building.BuildingKind == 10L && building.Level < 12L)
        {
            progressWidget.GetRoot().transform.localPosition = progressWidget.GetRoot().transform.localPosition - Vector3.up * 0.35f;
        }

        if (showAnimation)
        {
            this.AnimateMove(vector, progressWidget.GetRoot());
        }
    }

    if (selectionRing != null)
    {
        vector = selectionRing.GetRingObject().transform.localPosition;
        // The ring moves to the tile origin but keeps its current height. Validity and grid
        // visibility are checked again on every move.
        selectionRing.GetRingObject().transform.localPosition = new Vector3(num, selectionRing.GetRingObject().transform.position.y, num2);
        selectionRing.SetValid(city.IsPlacementValid(building));
        selectionRing.SetGridVisible(building.IsMoving);

        if (showAnimation)
        {
            this.AnimateMove(vector, selectionRing.GetRingObject());
            // When animated, an invalid spot plays "PlaceBuilding_Build" and a valid one plays
            // "PlaceBuilding_Done".
            AudioManager.PlaySound((!selectionRing.GetValid()) ? "PlaceBuilding_Build" : "PlaceBuilding_Done");
        }
    }
}

private void UpdateHealth()
{
    // Only updates the bar value while the existing bar's building is still damaged. Otherwise
    // RefreshWidgets decides again, which creates the bar on first damage and removes it once
    // health is full.
    if (healthLabel != null && building.Health < building.Info.fax.Health)
    {
        healthLabel.GetSlider().Value = building.Health / building.Info.fax.Health;
    }
    else
    {
        RefreshWidgets();
    }
}

/// <summary>
/// Recomputes the countdown for the current state. The fraction passed is done time over total
/// time. For example, 30 seconds left of 120 gives 1 - 30/120 = 0.75.
/// </summary>
private void UpdateProgress()
{
    if (progressWidget != null)
    {
        long state = building.State;
        if (state >= 0L && state <= 2L)
        {
            switch ((int) state)
            {
                case 0:
                    // State 0 uses the next level's time fat.efh as the total, or TimeToDestroy
                    // while the building is being destroyed.
                    progressWidget.GetSlider().EnableCountdown((float) (1.0 - ((double) building.BuildingTime.TotalSeconds / ((!building.IsDestroying) ? building.NextLevelInfo.fat.efh : building.TimeToDestroy))), 1f, (float) building.BuildingTime.TotalSeconds);
                    progressWidget.SetLabelText(TimeFormatter.FormatDuration(building.BuildingTime));
                    break;
                case 1:
                    if (building.IsWorking)
                    {
                        long num = building.BuildingKind;
                        if (num == 10L)
                        {
                            // State 1 shows progress only while working. Kind 10 follows the
                            // current research, and nothing changes when no research is active.
                            Technology technologyInResearch = Player.Current.TechnologyInResearch;
                            if (technologyInResearch != null)
                            {
                                progressWidget.GetSlider().EnableCountdown(technologyInResearch.ResearchProgress, 1f, (float) technologyInResearch.ResearchTime.TotalSeconds);
                                progressWidget.SetLabelText(TimeFormatter.FormatDuration(technologyInResearch.ResearchTime));
                            }
                        }
                        else if (num == 7L || num == 17L)
                        {
                            // For kinds 7 and 17 the total is the first queued troop's unit time
                            // times TroopTimeCostRatio. For example, 60 times 0.5 gives 30, and 10
                            // seconds left gives 1 - 10/30 ≈ 0.67. This reads troops[0], so the
                            // queue must not be empty.
                            progressWidget.GetSlider().EnableCountdown(1f - (float)(building.CurrentUnitTrainingTime.TotalSeconds / (city.GetCell(building.troops[0].Type, 0).eyr.efh * building.TroopTimeCostRatio)), 1f, (float)building.CurrentUnitTrainingTime.TotalSeconds);
                            progressWidget.SetLabelText(TimeFormatter.FormatDuration(building.CurrentUnitTrainingTime));
                        }
                    }
                    break;
                case 2:
                    // State 2 measures against the span from LastHarvest to UpgradeReady.
                    progressWidget.GetSlider().EnableCountdown((float) (1.0 - ((double) building.BuildingTime.TotalSeconds / (building.UpgradeReady - building.LastHarvest).TotalSeconds)), 1f, (float) building.BuildingTime.TotalSeconds);
                    progressWidget.SetLabelText(TimeFormatter.FormatDuration(building.BuildingTime));
                    break;
            }
        }
    }
}

private void ShowHealthBar()
{
    if (healthLabel == null)
    {
        // The new label is assigned inside the call, so ClearComponents keeps it and destroys the
        // other widgets.
        this.ClearComponents(healthLabel = new SliderLabel(view, building.Info.fax.gvm));
    } 

    healthLabel.GetSlider().Value = building.Health / building.Info.fax.Health;
}

/// <summary>
/// Chooses which overlay widget to show. Subtracting -1 maps states -1, 0, 1 and 2 onto cases 0 to
/// 3, and states outside that range change no widget.
/// </summary>
private void RefreshWidgets()
{
    long state = building.State;
    if (state >= -1L && state <= 2L)
    {
        switch ((int) (state - -1L))
        {
            // State -1 shows the choice panel. Its OnChoice callback can remove the building.
            case 0:
                if (choicePanel == null)
                {
                    choicePanel = new ChoicePanel(parentTransform);
                    choicePanel.Subscribe(OnChoice);
                    this.ClearComponents(choicePanel);
                }
                break;
            // States 0 and 2 share the progress slider. State 0 gets the construction bar and
            // state 2 the upgrade bar, and UpdateProgress then applies the state-specific total.
            case 1:
            case 3:
                if (progressWidget == null)
                {
                    progressWidget = new SliderWidget((building.State != 0L) ? "timer_bar_upgrade_progress" : "timer_bar_construction_progress", parentTransform);
                    this.ClearComponents(progressWidget);
                }
                progressWidget.GetSlider().EnableCountdown((float) (1.0 - ((double) building.BuildingTime.TotalSeconds / building.NextLevelInfo.fat.efh)), 1f, (float) building.BuildingTime.TotalSeconds);
                UpdateProgress();
                break;
            // State 1 while damaged: buildings with fav 3 never get a health bar. In other modes
            // defenses are skipped, and in Spy mode the bar needs IsHealthAvailableToSpy.
            case 2:
                if (building.Health < building.Info.fax.Health)
                {
                    if (building.Info.fav != 3)
                    {
                        PlayerCity.CityMode state2 = city.mode;
                        if (state2 != PlayerCity.CityMode.Spy)
                        {
                            if (!building.Info.IsDefense)
                            {
                                ShowHealthBar();
                            }
                        }
                        else if (building.IsHealthAvailableToSpy)
                        {
                            ShowHealthBar();
                        }
                    }
                }
                else
                {
                    // State 1 at full health: kinds 7, 10 and 17 show an inactive label or a
                    // queue/research slider. Every other kind drops all widgets.
                    long num = building.BuildingKind;
                    switch (num)
                    {
                        case 7:
                            if (!building.IsWorking)
                            {
                                if (inactiveLabel == null)
                                {
                                    inactiveLabel = new NameLabel(view.transform);
                                    inactiveLabel.boh(Localization.Get("msg_info_inactive_building"));
                                    // The label is placed in the view's local space, 3.3 units up
                                    // and just in front, with no rotation and scaled to 0.08.
                                    inactiveLabel.boh().transform.localPosition = new Vector3(0f, 3.3f, -0.1f);
                                    inactiveLabel.boh().transform.localRotation = Quaternion.identity;
                                    inactiveLabel.boh().transform.localScale = Vector3.one * 0.08f;
                                    this.ClearComponents(inactiveLabel);
                                }
                            }
                            else if (building.troops.Count > 0)
                            {
                                if (progressWidget == null)
                                {
                                    progressWidget = new SliderWidget("icon_queue", parentTransform);
                                    this.ClearComponents(progressWidget);
                                }

                                progressWidget.GetSlider().EnableCountdown(1f - (float) (building.CurrentUnitTrainingTime.TotalSeconds / (city.GetCell(building.troops[0].Type, 0).eyr.efh * building.TroopTimeCostRatio)), 1f, (float) building.CurrentUnitTrainingTime.TotalSeconds);
                                UpdateProgress();
                            }
                            break;
                        case 10:
                            if (!building.IsWorking)
                            {
                                if (inactiveLabel == null)
                                {
                                    inactiveLabel = new NameLabel(view.transform);
                                    inactiveLabel.boh(Localization.Get(StringTable.Get2(1990667365)));
                                    // Kind 10 lifts its label higher, to 3.5 instead of 3.2, above
                                    // level 10.
                                    inactiveLabel.boh().transform.localPosition = new Vector3(0f, (building.Level > 10L) ? 3.5f : 3.2f, -0.1f);
                                    inactiveLabel.boh().transform.localRotation = Quaternion.identity;
                                    inactiveLabel.boh().transform.localScale = Vector3.one * 0.08f;
                                    this.ClearComponents(inactiveLabel);
                                }
                            }
                            else
                            {
                                Technology technologyInResearch = Player.Current.TechnologyInResearch;
                                if (technologyInResearch != null)
                                {
                                    if (progressWidget == null)
                                    {
                                        progressWidget = new SliderWidget("icon_world_queue", parentTransform);
                                        this.ClearComponents(progressWidget);
                                    }
                                    progressWidget.GetSlider().EnableCountdown(technologyInResearch.ResearchProgress, 1f, (float) technologyInResearch.ResearchTime.TotalSeconds);
                                    UpdateProgress();
                                }
                                else
                                {
                                    // Working with no research in progress leaves no overlay
                                    // widget.
                                    this.ClearComponents(null);
                                }
                            }
                            break;
                        case 17:
                            if (building.IsWorking)
                            {
                                if (building.troops.Count > 0)
                                {
                                    if (progressWidget == null)
                                    {
                                        progressWidget = new SliderWidget("icon_queue_2", parentTransform);
                                        this.ClearComponents(progressWidget);
                                    }

                                    progressWidget.GetSlider().EnableCountdown(1f - (float) (building.CurrentUnitTrainingTime.TotalSeconds / (city.GetCell(building.troops[0].Type, 0).eyr.efh * building.TroopTimeCostRatio)), 1f, (float) building.CurrentUnitTrainingTime.TotalSeconds);
                                    UpdateProgress();
                                    // The heal button depends on IsWorking, so it is refreshed in
                                    // both branches for kind 17.
                                    RefreshHealButton();
                                }
                            }
                            else
                            {
                                this.ClearComponents(null);
                                RefreshHealButton();
                            }
                            break;
                        default:
                            this.ClearComponents(null);
                            break;
                    }
                }
                break;
        }
    }

    // Kind 31 shows frame 1 while damaged and frame 0 at full health.
    if (building.BuildingKind == 31L && spriteArray != null)
    {
        spriteArray.Index = (building.Health < building.Info.fax.Health) ? 1 : 0;
    }

    // Runs last so any widget created above is placed at the building at once.
    UpdatePosition(false);
}

private void RefreshRepairButton()
{
    // Applies only to defenses in Own mode that have a loader. Otherwise the button is left as it
    // is.
    if (building.Info.IsDefense && city.mode == PlayerCity.CityMode.Own && buttonLoader != null)
    {
        if (building.State == 1L && building.Health < building.Info.fax.Health)
        {
            string path = "sprite_button_upgrade_defense";
            // Comparing Prefab avoids reloading the same button on every call.
            if (buttonLoader.Prefab != path)
            {
                ReferenceUtil.DestroyAndClear(ref actionButton);
                buttonLoader.Prefab = path;
                if (buttonLoader.LoadedObject != null)
                {
                    // Rescales the loaded object by 0.45 divided by the loader's x scale. For
                    // example, a loader x scale of 0.9 halves it.
                    buttonLoader.LoadedObject.transform.localScale *= 0.45f / buttonLoader.transform.localScale.x;
                    actionButton = new UI3DButton(buttonLoader.LoadedObject, 95);
                    actionButton.OnClick += OnRepairClick;
                }
            }
        }
        else
        {
            ReferenceUtil.DestroyAndClear(ref actionButton);
            buttonLoader.Prefab = null;
        }
    }
}

private void RefreshHealButton()
{
    // Only for kind 17 in state 1. The heal button appears when the city has wounded troops and
    // the building is idle.
    if (building.State == 1L && building.BuildingKind == 17L && buttonLoader != null)
    {
        if (city.TotalWoundedTroop > 0L && !building.IsWorking)
        {
            string path = "sprite_button_heal";
            if (buttonLoader.Prefab != path)
            {
                ReferenceUtil.DestroyAndClear(ref actionButton);
                buttonLoader.Prefab = path;
                if (buttonLoader.LoadedObject != null)
                {
                    actionButton = new UI3DButton(buttonLoader.LoadedObject, 95);
                    actionButton.OnClick += OnHealClick;
                }
            }
        }
        else
        {
            ReferenceUtil.DestroyAndClear(ref actionButton);
            buttonLoader.Prefab = null;
        }
    }
}

private void RefreshHarvestButton()
{
    // The IsDisposed check matters because this also runs deferred, through
    // RefreshHarvestButtonLater.
    if (!building.IsUpgrading && !building.IsPending && !this.IsDisposed)
    {
        long num = building.BuildingKind;
        // Six kinds harvest, in pairs: 1 and 58, 2 and 59, 0 and 61. Each pair reads its own
        // storage.
        if (num == 1L || num == 2L || num == 58L || num == 59L || num == 61L || num == 0L)
        {
            if (buttonLoader != null && !storageFull)
            {
                // The button exists only in Own or Tutorial mode. In other modes it is left
                // untouched.
                if (building.Parent.mode == PlayerCity.CityMode.Own || building.Parent.mode == PlayerCity.CityMode.Tutorial)
                {
                    // GameConfig.Passed, given LastHarvest and the level, decides whether a
                    // harvest is ready. When it is not, the button is removed.
                    if (GameConfig.Current.Passed(building.LastHarvest, (int) building.Level))
                    {
                        string path = null;

                        switch (num)
                        {
                            case 58:
                            case 1:
                                // With no storage left, the button turns into the full-storage
                                // sprite instead of the harvest sprite.
                                path = ((building.Parent.CrystalStorageAvailable <= 0L) ? "sprite_button_full_storage_resource" : "sprite_button_harvest_crystals");
                                break;
                            case 59:
                            case 2:
                                path = ((building.Parent.MithrilStorageAvailable <= 0L) ? "sprite_button_full_storage_resource" : "sprite_button_harvest_mithril");
                                break;
                            case 61:
                            case 0:
                                path = ((building.Parent.GoldStorageAvailable <= 0L) ? "sprite_button_full_storage_resource" : "sprite_button_harvest_gold");
                                break;
                        }

                        if (buttonLoader.Prefab != path)
                        {
                            ReferenceUtil.DestroyAndClear(ref actionButton);
                            buttonLoader.Prefab = path;
                            if (buttonLoader.LoadedObject != null)
                            {
                                actionButton = new UI3DButton(buttonLoader.LoadedObject, 95);
                                actionButton.OnClick += this.OnHarvestClick;
                            }
                        }
                    }
                    else
                    {
                        ReferenceUtil.DestroyAndClear(ref actionButton);
                        buttonLoader.Prefab = null;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Applies the IsWorking flag in a way that suits each kind. Kinds not listed are left alone.
/// </summary>
private void RefreshWorkingState()
{
    long num = building.BuildingKind;
    switch (num)
    {
        case 1:
        case 2:
            if (animator != null)
            {
                animator.enabled = building.IsWorking;
            }
            break;
        case 7:
            if (spriteArray != null)
            {
                // Kind 7 shows frame 1 while working and frame 0 while idle.
                spriteArray.Index = !building.IsWorking ? 0 : 1;
            }
            ShowWorkingObjects();
            RefreshWidgets();
            break;
        case 9:
            ShowWorkingObjects();
            break;
        case 10:
        case 17:
            ShowWorkingObjects();
            RefreshWidgets();
            break;
        case 56:
        case 57:
            // Kinds 56 and 57 are reversed: their baskets show while the building is not working.
            ShowIdleObjects();
            break;
    }
}

private void ShowWorkingObjects()
{
    for (int i = 0; i < this.workingObjects.Count; i++)
    {
        this.workingObjects[i].SetActive(building.IsWorking);
    }
}

private void ShowIdleObjects()
{
    for (int i = 0; i < this.workingObjects.Count; i++)
    {
        this.workingObjects[i].SetActive(!building.IsWorking);
    }
}

/// <summary>
/// For kinds 3, 4 and 18, maps the fill ratio Inventory/fap to a frame: under 0.12 gives -1, under
/// 0.45 gives 0, under 0.78 gives 1, under 1 gives 2, and anything else gives 3. For example, 50 of
/// 100 gives frame 1.
/// </summary>
private void UpdateInventory()
{
    long num = building.BuildingKind;
    if (num >= 3L && num <= 4L || num == 18L)
    {
        // A capacity of 0 skips the division.
        if (building.Info.fap > 0L && spriteArray != null)
        {
            float num2 = (float) building.Inventory / (float) building.Info.fap;
            if (num2 < 0.12f)
            {
                spriteArray.Index = -1;
            }
            else if (num2 < 0.45f)
            {
                spriteArray.Index = 0;
            }
            else if (num2 < 0.78f)
            {
                spriteArray.Index = 1;
            }
            else if (num2 < 1f)
            {
                spriteArray.Index = 2;
            }
            else
            {
                spriteArray.Index = 3;
            }
        }
    }
    // Widgets are refreshed for every kind, even when the frame did not change.
    RefreshWidgets();
}

private void OnCityPropertyChanged(object sender, PropertyChangedEventArgs args)
{
    // Ignored while the view is hidden, like the building handler.
    if (ShouldHideView())
    {
        return;
    }

    // The named properties can all come from one event, so each check runs on its own.
    PropertyNameCollection collection = new PropertyNameCollection(args);

    if (collection.Contains("ViewScale"))
    {
        RefreshSpyMarker();
        UpdatePosition(false);
    }

    if (collection.Contains("IsMoving"))
    {
        RefreshOverlay();
        UpdatePosition(false);
    }

    if (collection.Contains("IsPending"))
    {
        RefreshHealButton();
    }

    long num = building.BuildingKind;

    // storageFull is cleared only when the event names the matching storage property and that
    // storage now reports not full. Then the harvest button is rebuilt.
    switch (num)
    {
        case 58:
        case 1:
            if (storageFull && collection.Contains(StringTable.Get2(1990675411)))
            {
                storageFull = building.Parent.IsCrystalStorageFull;
                if (!storageFull)
                {
                    RefreshHarvestButton();
                }
            }
            break;
        case 59:
        case 2:
            if (storageFull && collection.Contains("Resource"))
            {
                storageFull = building.Parent.IsMithrilStorageFull;
                if (!storageFull)
                {
                    RefreshHarvestButton();
                }
            }
            break;
        case 61:
        case 0:
            if (storageFull && collection.Contains(StringTable.Get2(1990675403)))
            {
                storageFull = building.Parent.IsGoldStorageFull;
                if (!storageFull)
                {
                    RefreshHarvestButton();
                }
            }
            break;
    }
}

/// <summary>
/// Walks the whole hierarchy depth-first and sets the sorting layer on every renderer it finds.
/// </summary>
private void SetGameObjectLayerName(Transform aTransform, string aLayerName)
{
    if (aTransform.renderer != null)
    {
        aTransform.renderer.sortingLayerName = aLayerName;
    }

    for (int i = 0; i < aTransform.childCount; i++)
    {
        this.SetGameObjectLayerName(aTransform.GetChild(i), aLayerName);
    }
}

private void OnBuildingPropertyChanged(object sender, PropertyChangedEventArgs args)
{
    if (ShouldHideView())
    {
        return;
    }

    // Checked in order. One event can start several refreshes, for example a position update and a
    // rebuild.
    PropertyNameCollection collection = new PropertyNameCollection(args);

    // A change to X or Y moves everything with the slide animation.
    if (collection.Contains("X", "Y"))
    {
        UpdatePosition(true);
    }

    if (collection.Contains("Hash"))
    {
        // Sorting layer follows IsMoving: "WorldGUI" while moving, otherwise a platform layer,
        // with a different one for kind 31. The grid shows while the placement is invalid or the
        // building is moving.
        if (building.BuildingKind == 31L)
        {
            this.SetGameObjectLayerName(view.transform, !building.IsMoving ? StringTable.Get2(1990719969) : "WorldGUI");
        }
        else
        {
            this.SetGameObjectLayerName(view.transform, !building.IsMoving ? "Plataform" : "WorldGUI");
        }
        if (selectionRing != null && building != null)
        {
            selectionRing.SetGridVisible(!selectionRing.GetValid() || building.IsMoving);
        }
    }
  
    if (collection.Contains("IsNextLevelReady"))
    {
        UpdateNextLevelIcon();
    }

    if (collection.Contains(StringTable.Get2(1990662932)))
    {
        UpdateHealth();
        RefreshRepairButton();
    }

    if (collection.Contains(StringTable.Get2(1990702876), "ViewScale"))
    {
        // A full rebuild, as in the constructor. The first property name also plays the upgrade
        // sound.
        RefreshBuilding();

        if (collection.Contains(StringTable.Get2(1990702876)))
        {
            AudioManager.PlaySound("Upgrade");
        }
    }
  
    if (collection.Contains("BuildingTime", "State", "HasResourcePendingToCollect"))
    {
        UpdateProgress();
    }

    // A change to Info rebuilds the harvest button only.
    if (collection.Contains("Info"))
	{
        RefreshHarvestButton();
	}

    if (collection.Contains(StringTable.Get2(1990662194)))
    {
        RefreshWorkingState();

        // When the building stops working, kind 10 plays the laboratory sound and kinds 7 and 17
        // play the quarter sound.
        if (!building.IsWorking)
        {
            long num = building.BuildingKind;
            switch (num)
            {
                case 10:
                    AudioManager.PlaySound("Laboratory");
                    break;
                case 7:
                case 17:
                    AudioManager.PlaySound("Quarter");
                    break;
            }
        }
    }

    if (collection.Contains("Inventory"))
    {
        UpdateInventory();
    }

    if (collection.Contains("WeaponDirection"))
    {
        UpdateWeaponDirection();
    }
}

/// <summary>
/// Reacts to a building change notification. Fullness of the kind's storage is read first, then
/// accumulated resource decides between the harvest effects and a warning.
/// </summary>
private void OnHarvested(object sender, EventArgs args)
{
    if (ShouldHideView())
    {
        return;
    }

    long num = building.BuildingKind;

    bool full = false;
    switch (num) 
    {
        case 58:
        case 1:
            full = building.Parent.IsCrystalStorageFull;
            break;
        case 59:
        case 2:
            full = building.Parent.IsMithrilStorageFull;
            break;
        case 61:
        case 0:
            full = building.Parent.IsGoldStorageFull;
            break;
    }            

    if (building.AccumulatedResource > 1f)
    {
        GameObject gameObject = null;
        string message = "MessageYieldHarvested";

        // The amount is truncated to int and capped by the storage still free. For example, 150.9
        // accumulated with 100 free gives 100.
        int value = (int) building.AccumulatedResource;

        num = building.BuildingKind;
        switch (num)
        {
            case 58:
            case 1:
                value = (int) Mathf.Min(building.Parent.CrystalStorageAvailable, value);
                if (!full)
                {
                    // The effect prefab scales with the amount against EffectiveCapacity: under 1%
                    // gives the empty effect, under 20% the normal one, and otherwise the full
                    // one. For example, capacity 1000 and value 150 gives the normal prefab.
                    gameObject = ((building.EffectiveCapacity * 0.01f <= (float) value) ? ((building.EffectiveCapacity * 0.2f <= (float) value) ? ReferenceUtil.LoadPrefab("PixResourceCrystalsFull") : ReferenceUtil.LoadPrefab("PixResourceCrystals")) : ReferenceUtil.LoadPrefab("PixResourceCrystalsEmpty"));
                }
                AudioManager.PlaySound("Interface");
                message = "MessageCrystalHarvested";
                break;
            case 59:
            case 2:
                value = (int) Mathf.Min(building.Parent.MithrilStorageAvailable, value);
                if (!full)
                {
                    gameObject = ((building.EffectiveCapacity * 0.01f <= (float) value) ? ((building.EffectiveCapacity * 0.2f <= (float) value) ? ReferenceUtil.LoadPrefab("PixResourceMithrilFull") : ReferenceUtil.LoadPrefab("PixResourceMithril")) : ReferenceUtil.LoadPrefab("PixResourceMithrilEmpty"));
                }
                AudioManager.PlaySound("Interface1");
                message = "MessageMithrilHarvested";
                break;
            case 61:
            case 0:
                value = (int) Mathf.Min(building.Parent.GoldStorageAvailable, value);
                if (!full)
                {
                    gameObject = ReferenceUtil.LoadPrefab("PixResourceCoin");
                }
                AudioManager.PlaySound("Interface");
                message = "MessageYieldHarvested";
                break;
        }

        if (gameObject != null)
        {
            gameObject.renderer.sortingLayerName = "WorldGUI";
            gameObject.transform.parent = view.transform.parent;
            // The effect is placed 2 units above the view in world space, minus DialogRoot.kis(),
            // under the view's parent.
            gameObject.transform.localPosition = view.transform.TransformPoint(new Vector3(0f, 2f, 0f)) - DialogRoot.kis();
        }

        if (value > 0)
        {
            // The format "+#;-#;0" puts a plus sign on positive amounts, so 150 is shown as
            // "+150".
            FloatingText.Show(message, value.ToString("+#;-#;0"), view.transform, new Vector3(0f, 3f, -1f), new Vector3(0f, 4f, -1f), Vector3.zero, Vector3.one * 0.2f, 1f);
        }
        else
        {
            MessageBox.brv(Localization.Get("dialog_warning_building_full"));
            ReferenceUtil.DestroyAndClear(ref actionButton);

            storageFull = true;
            buttonLoader.Prefab = null;

            // Nothing fit, so every other view with the same BuildingKind loses its button and is
            // marked full too. Kinds 1 and 58 count as different kinds here.
            foreach (BuildingView other in this.allViews)
            {
                if (other.GetBuilding().BuildingKind == this.GetBuilding().BuildingKind && other != this)
                {
                    ReferenceUtil.DestroyAndClear(ref other.actionButton);
                    other.buttonLoader.Prefab = null;
                    other.storageFull = true;
                }
            }
        }

        // The harvest button is rebuilt through UpdateManager.BeginInvoke, not by a direct call.
        UpdateManager.BeginInvoke(new Action(RefreshHarvestButtonLater));
    }
    else
    {
        // With 1 or less accumulated, the warning appears only if storage was already full. The
        // notification sound plays either way.
        if (full)
        {
            MessageBox.brv(Localization.Get("dialog_warning_building_full"));
            ReferenceUtil.DestroyAndClear(ref actionButton);

            storageFull = true;
            buttonLoader.Prefab = null;
        }
        AudioManager.PlaySound("Notification");
    }
}

/// <summary>
/// Destroys the view's scene objects and all overlay widgets, but not the selection ring or the
/// event subscriptions. RefreshBuilding depends on that.
/// </summary>
private void DisposeBuilding()
{
    ReferenceUtil.DestroyAndClear(ref view);
    ReferenceUtil.DestroyAndClear(ref workingView);
    ReferenceUtil.DestroyAndClear(ref actionButton);
    ReferenceUtil.DestroyAndClear(ref spyMarker);
    ReferenceUtil.DestroyAndClear(ref groundMarker);
    ReferenceUtil.DestroyAndClear(ref levelBadge);

    this.ClearComponents(null);
}

protected override void _DisposeInternal()
{
    // Destroys everything DisposeBuilding does plus the ring, then removes both building handlers
    // and the city handler so the released building and city no longer call into this view.
    DisposeBuilding();

    ReferenceUtil.DestroyAndClear(ref selectionRing);
   
    if (building != null)
    {
        building.PropertyChanged -= this.OnBuildingPropertyChanged;
        building.RemoveChangeHandler(this.OnHarvested);
        building = null;
    }

    if (city != null)
    {
        city.PropertyChanged -= this.OnCityPropertyChanged;
        city = null;
    }

    parentTransform = null;

    allViews = null;
}

/// <summary>
/// Does nothing once the panel is gone. A call with reset needs a valid ring, and a call without
/// reset always tries the removal.
/// </summary>
private void OnChoice(bool reset)
{
    if (choicePanel != null)
    {
        if (selectionRing != null && selectionRing.GetValid() || !reset)
        {
            if (city.TryRemoveBuilding(Player.Current, building, reset))
            {
                // The panel is destroyed only when TryRemoveBuilding succeeds, so a failed attempt
                // can be retried.
                ReferenceUtil.DestroyAndClear(ref choicePanel);
            }
        }
        else
        {
            MessageBox.brv(ServerErrorCode.ERROR_BUILDING_INVALID_POSITION);
        }
    }
}

private void OnRepairClick(object sender, EventArgs args)
{
    // Light-dismiss dialogs are cleared before the building dialog opens on its repair page.
    UIDialog.ClearLightDismissDialogs();

    BuildingDialog uiDialog = BuildingDialog.CreateBuildingDialog(city, building, false);
    uiDialog.SetCurrentDialog(StructureDialog.Repair(city, building, uiDialog.LightDismissLayer));
}

private void OnHealClick(object sender, EventArgs args)
{
    BuildingActions.eek(city, building);
}

private void OnHarvestClick(object sender, EventArgs args)
{
    // The button is removed before the city harvests, so it cannot be clicked again.
    // RefreshHarvestButton builds the next one.
    ReferenceUtil.DestroyAndClear(ref actionButton);
    buttonLoader.Prefab = null;

    city.HarvestBuilding(building);
}

/// <summary>
/// Parameterless wrapper, so the deferred refresh can be passed as an Action.
/// </summary>
private void RefreshHarvestButtonLater()
{
    this.RefreshHarvestButton();
} }

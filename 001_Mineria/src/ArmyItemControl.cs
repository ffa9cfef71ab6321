/*
 * Shows one army as a row in a list: its name, icon, unread marker and unit count, plus either its
 * location or, while it marches, a countdown and progress bar. SetArmy subscribes to the army's
 * PropertyChanged, so any change redraws the row through UpdateUi. UpdateManager also calls
 * OnUpdate at the GameObjectItem interval, but the march display advances only while isTracking is
 * set. UpdateUi sets isTracking when it sees a march, and UpdateMarchProgress clears it and
 * redraws once the march ends. A click selects the army, marks the player's own army read, opens
 * the map action dialog unless the army is camping, and then notifies listeners.
 */
using System;
using Mineria.GUI;
using Mineria.Data;
using SH.Model;
using SH.Scene;
using GameHost.GUI.Dialog;
using UnityEngine;

public sealed class ArmyItemControl : UIControl, IUpdatable
{
    private Army army;

    private UISprite unreadMarker;

    private UILabel nameLabel;

    private UILabel locationLabel;

    private UILabel marchingCountLabel;

    private UILabel idleCountLabel;

    private UIProgressBar progressBar;

    private UIPrefabLoader iconLoader;

    /// <summary>
    /// Gates the per-tick work, so rows for idle armies return from OnUpdate at once.
    /// </summary>
    private bool isTracking = false;

    private DisposableEvent clickEvent = new DisposableEvent();

    public ArmyItemControl(GameObject parent) : base(StringTable.Get2(1990711445), parent)
    {
        this.iconLoader = this.UIObject.GetComponent<UIPrefabLoader>();
        this.nameLabel = this.UIObject.GetChild<UILabel>(StringTable.Get2(1990702797));
        this.locationLabel = this.UIObject.GetChild<UILabel>(StringTable.Get2(1990711622));
        this.marchingCountLabel = this.UIObject.GetChild<UILabel>(StringTable.Get2(1990711486));
        this.idleCountLabel = this.UIObject.GetChild<UILabel>(StringTable.Get2(1990711761));
        this.progressBar = this.UIObject.GetChild<UIProgressBar>(StringTable.Get2(1990711370));
        this.unreadMarker = this.UIObject.GetChild<UISprite>(StringTable.Get2(1990711385));
        // When the parent is a scroll view, dragging this row scrolls that view.
        UIScrollView scrollView = parent.GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            this.UIObject.GetComponent<UIDragScrollView>().scrollView = scrollView;
        }
        this.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnClicked);
        this.isTracking = false;
        // This registration is undone in _DisposeInternal, and the two calls must stay paired.
        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.GameObjectItem);
    }

    public void AddClickListener(Callback<ArmyItemControl> A_1)
    {
        this.clickEvent.Register(A_1);
    }

    public void RemoveClickListener(Callback<ArmyItemControl> A_1)
    {
        this.clickEvent.Unregister(A_1);
    }

    public Army GetArmy()
    {
        return this.army;
    }

    /// <summary>
    /// The old army is unsubscribed before it is replaced, so its later changes no longer redraw
    /// this row. Passing null detaches the row, and UpdateUi then leaves the widgets as they are.
    /// </summary>
    public void SetArmy(Army A_1)
    {
        if (this.army != null)
        {
            this.army.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnArmyPropertyChanged);
        }
        this.army = A_1;
        if (this.army != null)
        {
            this.army.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnArmyPropertyChanged);
        }
        this.UpdateUi();
    }

    public void OnUpdate()
    {
        this.UpdateMarchProgress();
    }

    /// <summary>
    /// Listeners are cleared first, then the army's event is detached and the update callback
    /// removed, all before base disposal.
    /// </summary>
    protected override void _DisposeInternal()
    {
        this.clickEvent.Dispose();
        this.SetArmy(null);
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.GameObjectItem);
        base._DisposeInternal();
    }

    private void UpdateUi()
    {
        if (this.army != null)
        {
            this.nameLabel.text = this.army.Name;
            this.iconLoader.Prefab = this.army.ArmyIcon;
            // The marker shows while the army is unread or its harvest is ready.
            this.unreadMarker.gameObject.SetActive(!this.army.IsRead || this.army.IsHarvestReady);
            if (this.army.IsMarching)
            {
                this.progressBar.gameObject.SetActive(true);
                // The unit count is visible only for the current player's armies.
                this.marchingCountLabel.gameObject.SetActive((this.army.IsOwnedBy(Player.Current)));
                this.marchingCountLabel.text = String.Format((StringTable.Get2(1990711789)), (this.army.TotalUnitCount));
                this.idleCountLabel.gameObject.SetActive(false);
                // The bar sprite depends on ownership and on State being anything other than 1.
                if (this.army.IsOwnedBy(Player.Current) && this.army.State != 1)
                {
                    (this.progressBar.GetChild<UISprite>(StringTable.Get2(1990711379))).spriteName = StringTable.Get2(1990711396);
                }
                else
                {
                    (this.progressBar.GetChild<UISprite>(StringTable.Get2(1990711379))).spriteName = StringTable.Get2(1990711412);
                }
                this.isTracking = true;
                this.UpdateMarchProgress();
                // Returning here skips the location text, because during a march
                // UpdateMarchProgress owns that label.
                return;
            }
            this.progressBar.gameObject.SetActive(false);
            this.marchingCountLabel.gameObject.SetActive(false);
            this.idleCountLabel.gameObject.SetActive((this.army.IsOwnedBy(Player.Current)));
            this.idleCountLabel.text = String.Format((StringTable.Get2(1990711789)), (this.army.TotalUnitCount));

            MapPoint currentMapPoint = this.army.CurrentMapPoint;
            // Coordinates are cast to integers before formatting, and the colour marks whether the
            // map point is on the player's home continent.
            this.locationLabel.text = String.Format(Localization.Get((StringTable.Get2(1990711298))), currentMapPoint.locator.Name, (Int32)currentMapPoint.X, (Int32)currentMapPoint.Y);
            this.locationLabel.color = ((currentMapPoint.locator.ID != Player.Current.Continent.ID) ? (DialogRoot.GetForeignContinentColor()) : (DialogRoot.GetHomeContinentColor()));
        }
    }

    private void UpdateMarchProgress()
    {
        if (this.army == null)
        {
            return;
        }
        if (!this.isTracking)
        {
            return;
        }
        if (this.army.IsMarching)
        {
            MapPoint currentMapPoint = this.army.CurrentMapPoint;
            // The remaining time is cut to whole seconds before it is formatted.
            this.locationLabel.text = TimeFormatter.FormatSecondsStyled((Single)((Int32)(this.army.RemainingTime)), TimeFormatter.TimeFormatStyle.Exmp_Time_HHmmss);
            this.locationLabel.color = ((currentMapPoint.locator.ID != Player.Current.Continent.ID) ? (DialogRoot.GetForeignContinentColor()) : (DialogRoot.GetHomeContinentColor()));
            // The bar shows the elapsed fraction: with RemainingTime 30 and TotalTime 120 it is 1
            // - 0.25 = 0.75.
            this.progressBar.value = 1f - this.army.RemainingTime / this.army.TotalTime;
            return;
        }
        // Once the march has ended, tracking stops and UpdateUi redraws the idle layout a single
        // time.
        this.isTracking = false;
        this.UpdateUi();
    }

    private void OnArmyPropertyChanged(object A_1, System.ComponentModel.PropertyChangedEventArgs A_2)
    {
        this.UpdateUi();
    }

    /// <summary>
    /// The handler dereferences army without a null check, so it relies on SetArmy having set one;
    /// listeners are invoked last, after the selection and the dialog.
    /// </summary>
    private void OnClicked(GameObject A_1)
    {
        Army army = this.army;
        MainScene.SelectArmy(army);
        if (army.IsOwnedBy(Player.Current))
        {
            army.MarkAsRead();
        }
        if (!army.IsCamping)
        {
            MapActionDialog.Show(army);
        }
        this.clickEvent.Invoke(this);
    }
}

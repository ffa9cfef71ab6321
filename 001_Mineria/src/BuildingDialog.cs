/*
 * Light-dismiss popup for a building selected in a city: a fixed set of action buttons, shown
 * according to availability, plus at most one sub-dialog held in currentDialog. _InitializeDialog
 * subscribes to the building's PropertyChanged and can defer opening the sub-dialog through
 * UpdateManager until after creation finishes. When certain properties change, the dialog closes
 * itself and, if the building still exists and is still selected, creates a replacement on the
 * same layer. _DestroyDialog closes the sub-dialog, unsubscribes from the building and destroys
 * the buttons.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed class BuildingDialog : DialogBase2
{
    private ActionButton[] actionButtons;

    private Building building;

    private PlayerCity city;

    private UIDialog currentDialog;

    public Building GetBuilding()
    {
        return this.building;
    }

    public PlayerCity GetCity()
    {
        return this.city;
    }

    public UIDialog GetCurrentDialog()
    {
        return this.currentDialog;
    }

    /// <summary>
    /// Closing the previous sub-dialog first keeps at most one open. If this dialog is already
    /// disposed, the new sub-dialog is closed at once instead of being kept.
    /// </summary>
    public void SetCurrentDialog(UIDialog A_1)
    {
        if (this.currentDialog != null)
        {
            this.currentDialog.CloseDialog();
            this.currentDialog = null;
        }
        this.currentDialog = A_1;
        if (base._isDisposed && this.currentDialog != null)
        {
            this.currentDialog.CloseDialog();
            this.currentDialog = null;
        }
        if (this.currentDialog != null)
        {
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds((DialogRoot.GetRootObject().transform), this.currentDialog.DialogObject.transform);
            Vector3 vector = StorageHelper.GetUiSize();
            // If the sub-dialog's top edge comes within 70 units of the top of the UI, it is moved
            // down by the overlap. For example, with a UI height of 1000 the limit is 430, so a
            // top edge at 500 moves the sub-dialog down 70. A child of this dialog is then tweened
            // to y -120 over 0.2 seconds.
            if (bounds.max.y > vector.y / 2f - 70f)
            {
                this.currentDialog.DialogObject.transform.localPosition -= Vector3.up * (bounds.max.y - vector.y / 2f + 70f);
                TweenPosition.Begin((DialogObject.GetChild((StringTable.Get2(1990660476)))), 0.2f, new Vector3(0f, -120f, 0f));
            }
        }
    }

    /// <summary>
    /// Building kinds other than 7 and 17 always get the construction dialog; for those two kinds,
    /// a working building in city mode 0 gets the working dialog instead.
    /// </summary>
    public void ShowDialogForState()
    {
        if (base.IsDisposed)
        {
            return;
        }
        long kind = this.building.BuildingKind;
        if (kind != 7 && kind != 17)
        {
            this.SetCurrentDialog(ConstructionDialog.Show(this.building, this._lightDismissLayer));
            return;
        }
        UIDialog uIDialog;
        if (this.building.IsWorking && this.city.mode == 0)
        {
            uIDialog = BuildingActions.ShowWorkingDialog(this.city, this.building);
        }
        else
        {
            uIDialog = ConstructionDialog.Show(this.building, this._lightDismissLayer);
        }
        this.SetCurrentDialog(uIDialog);
    }

    public void RefreshPanels()
    {
        this.LayoutButtons();
    }

    protected void _InitializeDialog(PlayerCity city, Building building, bool showSubDialog, int lightDismissLayer)
    {
        base._animation = UIDialog.AnimationType.None;
        base._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        base._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        base._lightDismissLayer = lightDismissLayer;
        this.city = city;
        this.building = building;
        this.building.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnBuildingPropertyChanged);
        GameObject dialogObject = this.GetContentObject();
        // This array order is the order in which SyncControlLayout arranges the buttons, and each
        // button receives this dialog as its owner.
        this.actionButtons = new ActionButton[]
        {
            new DetailsButton(dialogObject, this),
            new ContinentActionButton(dialogObject, this),
            new UpgradeButton(dialogObject, this),
            new SpeedUpButton(dialogObject, this),
            new CollectButton(dialogObject, this),
            new FortifyAction(dialogObject, this),
            new TrainButton(dialogObject, this),
            new ResearchButton(dialogObject, this),
            new BoostButton(dialogObject, this),
            new GuildHelpButton(dialogObject, this),
            new GuildStatusIconControl(dialogObject, this),
            new RepairButton(dialogObject, this),
            new MoveButton(dialogObject, this),
            new DemolishButton(dialogObject, this),
        };
        this.LayoutButtons();
        if (showSubDialog)
        {
            // Deferring the call lets dialog creation finish before the sub-dialog opens.
            Mineria.Utils.UpdateManager.BeginInvoke(new Action(this.DeferredShowDialog));
        }
    }

    private void OnBuildingPropertyChanged(object A_1, System.ComponentModel.PropertyChangedEventArgs A_2)
    {
        Mineria.Data.PropertyNameCollection propertyNameCollection = new Mineria.Data.PropertyNameCollection(A_2);
        // Only changes to either of the two table-named properties rebuild the dialog.
        if (propertyNameCollection.Contains(StringTable.Get2(1990711486), StringTable.Get2(1990662194)))
        {
            // The layer is read before CloseDialog so that the replacement opens on the same
            // layer.
            int layer = base.LightDismissLayer;
            base.CloseDialog();
            if (!this.building.IsDestroyed && this.city.SelectedBuilding == this.building)
            {
                BuildingDialog.CreateBuildingDialog(this.city, this.building, true, layer);
            }
        }
    }

    protected override void _DestroyDialog()
    {
        this.SetCurrentDialog(null);
        if (this.building != null)
        {
            this.building.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnBuildingPropertyChanged);
        }
        // DestroyAndClear also sets each array slot to null.
        for (int i = 0; i < this.actionButtons.Length; i++)
        {
            ReferenceUtil.DestroyAndClear(ref this.actionButtons[i]);
        }
        base._DestroyDialog();
    }

    /// <summary>
    /// Unavailable actions are hidden first, so the layout that follows works with only the buttons
    /// now active.
    /// </summary>
    private void LayoutButtons()
    {
        ActionButton[] array = this.actionButtons;
        for (int i = 0; i < array.Length; i++)
        {
            ActionButton button = array[i];
            button.UIObject.SetActive(button.IsActionAvailable());
        }
        base.SyncControlLayout((this.actionButtons), 240, 120, 240, 240, -20, 360);
    }

    /// <summary>
    /// The shorter overloads default showSubDialog to true and the layer to 0, and CreateDialog
    /// receives the arguments in the same order as _InitializeDialog's parameters.
    /// </summary>
    public static BuildingDialog CreateBuildingDialog(PlayerCity A_0, Building A_1)
    {
        return BuildingDialog.CreateBuildingDialog(A_0, A_1, true);
    }

    public static BuildingDialog CreateBuildingDialog(PlayerCity A_0, Building A_1, bool A_2)
    {
        return BuildingDialog.CreateBuildingDialog(A_0, A_1, A_2, 0);
    }

    public static BuildingDialog CreateBuildingDialog(PlayerCity A_0, Building A_1, bool A_2, Int32 A_3)
    {
        return UIDialog.CreateDialog<BuildingDialog>(DialogRoot.GetRootObject(), StringTable.Get2(1990663106), A_0, A_1, A_2, A_3);
    }

    private void DeferredShowDialog()
    {
        this.ShowDialogForState();
    }
}

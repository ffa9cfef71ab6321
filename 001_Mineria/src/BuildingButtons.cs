using UnityEngine;

/// <summary>
/// Shows the building's details.
/// </summary>
public sealed class DetailsButton : ActionButton
{
    public DetailsButton(GameObject parent, BuildingDialog owner) : base("DetailsButton", parent, owner) { }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(StructureDialog.Info(ResolveTarget(), GetModel(), ownerScreen.LightDismissLayer));
    }
}

/// <summary>
/// Opens the upgrade view of a finished building below its kind's last level.
/// </summary>
public sealed class UpgradeButton : ActionButton
{
    public UpgradeButton(GameObject parent, BuildingDialog owner) : base("UpgradeButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().State == 1L && GetModel().Level < ResolveTarget().GetTier(GetModel().BuildingKind);
    }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(StructureDialog.Upgrade(ResolveTarget(), GetModel(), ownerScreen.LightDismissLayer));
    }
}

/// <summary>
/// Finishes a running heal with gems.
/// </summary>
public sealed class SpeedUpButton : ActionButton
{
    public SpeedUpButton(GameObject parent, BuildingDialog owner) : base("SpeedUpButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().IsHealing;
    }

    protected override void OnAction()
    {
        ResolveTarget().TryCollectBuilding(Player.Current, GetModel());
    }
}

/// <summary>
/// Finishes a running upgrade with gems.
/// </summary>
public sealed class CollectButton : ActionButton
{
    public CollectButton(GameObject parent, BuildingDialog owner) : base("CollectButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().IsUpgrading;
    }

    protected override void OnAction()
    {
        ResolveTarget().TryCollectBuilding(Player.Current, GetModel());
    }
}

/// <summary>
/// Opens troop training in a finished training building (category 2).
/// </summary>
public sealed class TrainButton : ActionButton
{
    public TrainButton(GameObject parent, BuildingDialog owner) : base("TrainButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().State == 1L && GetModel().Info.Category == 2;
    }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(TroopTrainingDialog.Show(ResolveTarget(), GetModel(), GetModel().troops, ownerScreen.LightDismissLayer));
    }
}

/// <summary>
/// Opens research in a finished academy (kind 10).
/// </summary>
public sealed class ResearchButton : ActionButton
{
    public ResearchButton(GameObject parent, BuildingDialog owner) : base("ResearchButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().State == 1L && GetModel().BuildingKind == 10L;
    }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(ResearchPickerDialog.Show(GetModel()));
    }
}

/// <summary>
/// Offers gems to speed up a building at work.
/// </summary>
public sealed class BoostButton : ActionButton
{
    public BoostButton(GameObject parent, BuildingDialog owner) : base("BoostButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().IsWorking;
    }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(GemPurchaseDialog.Create(new Rect(), GetModel()));
    }
}

/// <summary>
/// Opens the repair view of a damaged building.
/// </summary>
public sealed class RepairButton : ActionButton
{
    public RepairButton(GameObject parent, BuildingDialog owner) : base("RepairButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().State == 1L && GetModel().IsDamaged;
    }

    protected override void OnAction()
    {
        ownerScreen.SetCurrentDialog(StructureDialog.Repair(ResolveTarget(), GetModel(), ownerScreen.LightDismissLayer));
    }
}

/// <summary>
/// Lets the player drag the building to another place.
/// </summary>
public sealed class MoveButton : ActionButton
{
    public MoveButton(GameObject parent, BuildingDialog owner) : base("MoveButton", parent, owner) { }

    protected override void OnAction()
    {
        GetModel().IsMoving = true;
        ownerScreen.CloseDialog();
    }
}

/// <summary>
/// Takes down a building other than the city hall, with a builder, over its demolition time.
/// </summary>
public sealed class DemolishButton : ActionButton
{
    public DemolishButton(GameObject parent, BuildingDialog owner) : base("DemolishButton", parent, owner) { }

    protected override bool CheckAvailability()
    {
        return GetModel() != null && GetModel().State == 1L && GetModel().BuildingKind != 0L;
    }

    protected override void OnAction()
    {
        ResolveTarget().StartDemolition(GetModel());
    }
}

using Mineria.GUI;

/// <summary>
/// The view a building's action button opens: its details.
/// </summary>
public static class BuildingActionDialog
{
    public static UIDialog Create(Building building, int lightDismissLayer)
    {
        return StructureDialog.Info(building.Parent, building, lightDismissLayer);
    }
}

using Mineria.GUI;

/// <summary>
/// The building dialog's default view: the building's details.
/// </summary>
public static class ConstructionDialog
{
    public static UIDialog Show(Building building, int lightDismissLayer)
    {
        return StructureDialog.Info(building.Parent, building, lightDismissLayer);
    }
}

using Mineria.GUI;

/// <summary>
/// The queue views of the troop buildings: training in a barracks (kind 7), healing in a
/// hospital (kind 17).
/// </summary>
public static class BuildingActions
{
    public static UIDialog ShowWorkingDialog(PlayerCity city, Building building)
    {
        return building.BuildingKind == 17L ? (UIDialog)eek(city, building) : TroopTrainingDialog.Show(city, building, building.troops, 0);
    }

    /// <summary>
    /// The hospital's healing view: the city's wounded and the queue being healed.
    /// </summary>
    public static TroopHealingDialog eek(PlayerCity city, Building building)
    {
        return TroopHealingDialog.Create(city, building, building.troops, city.woundedTroops, 0);
    }
}

/// <summary>
/// Building-dialog button that is available only when the model exists and allows guild help, its
/// State is 0, and the city is in Normal mode. Pressing it requests help stamped with the current
/// server time, then refreshes the dialog's panels.
/// </summary>
public sealed class GuildHelpButton : ActionButton {
    public GuildHelpButton(UnityEngine.GameObject buttonObject, BuildingDialog dialog) : base(StringTable.Get2(1990711285), buttonObject, dialog) {
    }
    protected override bool CheckAvailability() {
        return GetModel() != null && GetModel().IsGuildHelpAvailable && GetModel().State == 0L && ResolveTarget().mode == PlayerCity.CityMode.Normal;
    }
    protected override void OnAction() {
        GetModel().RequestGuildHelpForBuilding(ServerClock.GetNow());
        ownerScreen.RefreshPanels();
    }
}

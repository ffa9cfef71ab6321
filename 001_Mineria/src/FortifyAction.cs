/*
 * Adds a building action that opens a repair dialog. The action is offered only when a model
 * exists, State is 1, the building is a defense, the city mode is FREE, and Health is below the
 * fax.Health maximum.
 */
using UnityEngine;
using SH.Model;

public sealed class FortifyAction : ActionButton {
    public FortifyAction(GameObject btn, BuildingDialog pro) : base(StringTable.Get2(1990711255), btn, pro) {}
    protected override bool CheckAvailability() {
      return GetModel() != null &&
          GetModel().State == 1 &&
          GetModel().Info.IsDefense &&
          ResolveTarget().mode == PlayerCity.CityMode.FREE &&
          GetModel().Health < GetModel().Info.fax.Health;
    }
    protected override void OnAction() {
      ownerScreen.SetCurrentDialog(StructureDialog.Repair(ResolveTarget(), GetModel(), ownerScreen.LightDismissLayer));
    }
}

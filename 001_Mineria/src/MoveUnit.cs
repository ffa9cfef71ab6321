/// <summary>
/// A worker going to a harvesting building (kinds 7 and 17) while it works.
/// </summary>
public sealed class MoveUnit : CityBuildingControl
{
	public MoveUnit(PlayerCity city, Building building, Building secondBuilding, bool option) : base(city, building, secondBuilding, 0, option)
	{
	}

	protected override bool IsBusy()
	{
		return this.btc != null && this.btc.IsWorking && (this.btc.BuildingKind == 7 || this.btc.BuildingKind == 17);
	}
}

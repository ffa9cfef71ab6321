using Mineria.Data;

/// <summary>
/// A monster of one of the city's troop types that runs from the map's edge to the defence
/// building and is gone once it arrives.
/// </summary>
public sealed class RaiderUnit : ArmyEntity2
{
	public RaiderUnit(PlayerCity city, int type, Building target) : base(city, type)
	{
		int edge = city.ViewOffsetX - 6;
		this.currentPosition = new Fix64Point(edge, UnityEngine.Random.Range(-edge, edge + 1));
		this.TryRepath(target);
	}

	public override bool CanMove()
	{
		this.UpdateMovement();
		return this.Action == UnitState.Walk;
	}
}

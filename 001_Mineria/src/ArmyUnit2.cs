using Mineria.Data;

/// <summary>
/// A troop shown in the city: it appears at a start point and marches to the defence building,
/// where it is gone. Direction is the facing it starts with.
/// </summary>
public sealed class ArmyUnit2 : ArmyEntity2
{
	public ArmyUnit2(PlayerCity city, int type, Point start, Building target, int direction) : base(city, type)
	{
		this.Direction = direction;
		this.currentPosition = new Fix64Point(start.X, start.Y);
		this.TryRepath(target);
	}

	public int Direction { get; private set; }

	public override bool CanMove()
	{
		this.UpdateMovement();
		return this.Action == UnitState.Walk;
	}
}

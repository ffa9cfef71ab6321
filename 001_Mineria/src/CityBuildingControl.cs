using Mineria.Data;

/// <summary>
/// A worker in the city view. It leaves its home building, walks to btc, stays there while IsBusy
/// holds and walks home again; back home it stops moving and its home is free again. Restart
/// sends it to another building.
/// </summary>
public abstract class CityBuildingControl : ArmyEntity2
{
	protected Building home;

	protected Building btc;

	protected bool playSound;

	private bool returning;

	protected CityBuildingControl(PlayerCity city, Building building, Building secondBuilding, int unit, bool option) : base(city, unit)
	{
		this.home = building;
		this.playSound = option;
		if (this.home != null)
		{
			Point start = this.home.FindSpawnPoint();
			this.currentPosition = new Fix64Point(start.X, start.Y);
			this.home.IsWorking = true;
		}
		this.Restart(secondBuilding);
	}

	protected abstract bool IsBusy();

	/// <summary>
	/// True while the worker is on its way home or waiting at home, so it can take a new job.
	/// </summary>
	public bool IsAvailable
	{
		get { return this.returning || this.btc == null; }
	}

	public void Restart(Building building)
	{
		this.btc = building;
		this.returning = false;
		this.TryRepath(building);
	}

	public override bool CanMove()
	{
		this.UpdateMovement();
		if (this.Action != UnitState.Walk)
		{
			if (!this.returning)
			{
				if (this.btc != null && this.IsBusy())
				{
					return true;
				}
				this.returning = true;
				this.TryRepath(this.home);
				return this.Action == UnitState.Walk;
			}
			if (this.home != null)
			{
				this.home.IsWorking = false;
			}
			return false;
		}
		return true;
	}
}

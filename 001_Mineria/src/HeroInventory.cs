using SH.Model;

/// <summary>
/// The troops of a player's army, with the player's troop catalog to show them.
/// </summary>
public sealed class HeroInventory
{
	public HeroInventory(Army army, Player player)
	{
		this.Army = army;
		this.Player = player;
	}

	public Army Army { get; private set; }

	public Player Player { get; private set; }
}

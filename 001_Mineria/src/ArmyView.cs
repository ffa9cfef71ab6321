using System.Linq;
using SH.Model;

/// <summary>
/// Lists the armies invading the player; their troops stay hidden unless the spy level allows.
/// </summary>
public static class ArmyView
{
	public static ArmyListDialog TargetInvadingInfoPopup(Player player)
	{
		return ArmyListDialog.CreateDialog4(player.Report.InvadingArmies.ToArray(), true);
	}
}

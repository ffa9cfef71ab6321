/*
 * Routes the reply to each kind of march through OnMarchResult, which the nested contexts call
 * with their owning dialog. Attack, combined-attack and gather replies start the route at the main
 * city and pass their troops. Move, recall, scout and reinforce replies start at their Origin and
 * pass null, so on success they only refresh the army view and the report.
 */
using UnityEngine;
using SH.Model;

public sealed partial class TroopSelectionDialog
{
	/// <summary>
	/// As TroopAttackContext: the route marks go whatever the outcome; on success the marching army
	/// is shown and, for troops sent from the city, the gold is charged and the troops leave it.
	/// </summary>
	private static void OnMarchResult(TroopSelectionDialog owner, Vector2 origin, Troop[] troops, MarchResult result)
	{
		TroopSelectionDialog.ClearRoute(origin, owner.targetCell.CenterMapLocation);
		if (Mineria.Network.BaseResponse.SUCCESS(result))
		{
			MapViewCache.Instance.RefreshArmyContinent(result.fdl);
			Player.Current.Report.hwj(result.fdl);
			if (troops != null)
			{
				// Gold comes off the main city, while the troops below leave owner.sourceCity.
				// goldCost is read when the reply arrives, not when the march was sent.
				Player.Current.MainCity.Gold -= owner.goldCost;
				for (int i = 0; i < troops.Length; i++)
				{
					// Troops are taken out one at a time; an empty array leaves the list as it is,
					// but the gold is still charged.
					Troop.RemoveTroop(owner.sourceCity.troops, troops[i], true);
				}
			}
		}
	}

	private sealed partial class ArmyAttackContext
	{
		internal void OnAttackResult(MarchResult result, Message message) { OnMarchResult(Owner, Player.Current.MainCity.MapLocation, Troops, result); }
	}

	private sealed partial class CombinedAttackContext
	{
		internal void OnAttackResult(MarchResult result, Message message) { OnMarchResult(Owner, Player.Current.MainCity.MapLocation, Troops, result); }
	}

	private sealed partial class GatherContext
	{
		internal void OnGatherResult(MarchResult result, Message message) { OnMarchResult(Owner, Player.Current.MainCity.MapLocation, Troops, result); }
	}

	private sealed partial class MoveArmyContext
	{
		internal void OnMoveResult(MarchResult result, Message message) { OnMarchResult(Owner, Origin, null, result); }
	}

	private sealed partial class RecallContext
	{
		internal void OnRecallResult(MarchResult result, Message message) { OnMarchResult(Owner, Origin, null, result); }
	}

	private sealed partial class ScoutContext
	{
		internal void OnScoutResult(MarchResult result, Message message) { OnMarchResult(Owner, Origin, null, result); }
	}

	private sealed partial class ReinforceContext
	{
		internal void OnReinforceResult(MarchResult result, Message message) { OnMarchResult(Owner, Origin, null, result); }
	}
}

/*
 * When the player agrees to pay gems, each context works out which crystal, mithril and gold are
 * still missing against the building's parent and buys exactly that amount for the requesting
 * player. It then starts its own action again, at the current server time and with the original
 * request's arguments: a heal, a level upgrade or a technology upgrade.
 */
using System;
using SH.Model;

public sealed partial class Building
{
	private sealed partial class HealingContext
	{
		/// <summary>
		/// The player paid gems for the missing resources: they are bought, then the heal runs
		/// again.
		/// </summary>
		internal void OnGemsConfirmed()
		{
			// The shortfall is computed when the player confirms, from the parent's stock at that
			// moment, so only what is still missing is bought.
			ResourceLoot missing = HealingCost.GetMissingResources(building.Parent);
			building.Parent.BuyResources(healingRequest.player, missing.Crystal, missing.Mithril, missing.Gold);
			// The heal starts only after the purchase, and showPrompt is passed on unchanged from
			// the request.
			building.StartHealing(healingRequest.player, ServerClock.Now(), healingRequest.showPrompt);
		}
	}

	private sealed partial class LevelUpContext
	{
		internal void OnGemsConfirmed()
		{
			ResourceLoot missing = levelInfo.Cost.GetMissingResources(building.Parent);
			building.Parent.BuyResources(levelRequest.player, missing.Crystal, missing.Mithril, missing.Gold);
			building.StartLevelUpgrade(levelRequest.player, ServerClock.Now(), levelRequest.showPrompt);
		}
	}

	private sealed partial class TechnologyContext
	{
		internal void OnGemsConfirmed()
		{
			ResourceLoot missing = technologyLevel.Cost.GetMissingResources(building.Parent);
			building.Parent.BuyResources(technologyRequest.player, missing.Crystal, missing.Mithril, missing.Gold);
			building.StartTechnologyUpgrade(technologyRequest.player, technologyRequest.technologyIndex, ServerClock.Now());
		}
	}
}

using UnityEngine;

namespace SH.Scene
{
	public sealed partial class MainScene
	{
		private sealed partial class ArmyAlert
		{
			/// <summary>
			/// Shows the army marching on one of the player's own cities on the world map.
			/// </summary>
			internal void ShowOwnCityAttack()
			{
				MainScene.SelectArmy(army);
			}

			/// <summary>
			/// Takes the map to the attacked place.
			/// </summary>
			internal void ShowEnemyAttack()
			{
				MainScene.SendArmyToCoords(army.Target.Continent, new Vector2(army.Target.X, army.Target.Y));
			}
		}
	}
}

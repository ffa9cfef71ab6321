/*
 * An empty sealed scene type whose behavior all comes from BaseScene.
 */
namespace SH.Scene
{
	public sealed class BattleScene : Mineria.GUI.BaseScene
	{
	}
}

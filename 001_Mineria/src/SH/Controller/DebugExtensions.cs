/*
 * An empty component whose Start does nothing, so it has no runtime effect.
 */
using UnityEngine;

namespace SH.Controller
{
	public sealed class DebugExtensions : MonoBehaviour
	{
		void Start()
		{

		}
	}
}

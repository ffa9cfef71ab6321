/*
 * Each frame, moves the controller to the assigned army while that army is marching.
 */
using UnityEngine;

namespace SH.GUI.Control
{
	public class SyncArmyPosition : MonoBehaviour
	{
        #region GamePlay Logic
        public ArmyController Controller { get; set; }
        public Model.Army Army { get; set; }
        #endregion

        // Update is called once per frame
        void Update()
		{
            if (Controller != null && Army != null)
            {
                // When marching stops, null is passed once and syncing ends.
                if (!Army.IsMarching)
                {
                    Army = null;
                }
                Controller.MoveToArmy(Army);
            }
        }
	}
}

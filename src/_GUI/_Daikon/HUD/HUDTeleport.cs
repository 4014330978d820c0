/*
 * Mouse-event handler for a HUD control that ignores its arguments and triggers the input
 * dispatcher's teleport.
 */
using UnityEngine;
using Assets;
using Assets._Controllable;
using Assets._Manager;

namespace _GUI._Daikon.HUD {
	public class HUDTeleport : HUDElement {

		public HUDTeleport() {
		
		}

		public void Teleport(dfControl  control, dfMouseEventArgs mouseEvent){
			PlayerManager.InputDispatcher.Teleport();
		}


	}
}

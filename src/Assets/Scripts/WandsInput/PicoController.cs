/*
 * Sets this object's rotation each frame to the controller orientation the SDK reports.
 */
using UnityEngine;

namespace Assets.Scripts.WandsInput {
	
	public class PicoController : MonoBehaviour {

		void Update() {
			transform.rotation = Pvr_UnitySDKAPI.Controller.ControllerQua;
		}
	}
}

/*
 * Makes the attached camera render a depth texture, once at start.
 */
using UnityEngine;

[ RequireComponent (typeof (Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		Set();
	}
	void Set () {
		// Any mode already set is kept; only None becomes Depth.
		if(GetComponent<Camera>().depthTextureMode == DepthTextureMode.None){
		   GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
		}
	}	
}

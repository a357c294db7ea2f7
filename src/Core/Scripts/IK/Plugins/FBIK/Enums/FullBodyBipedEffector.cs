/*
 * Enumerates the nine effectors of a full-body biped.
 */
using UnityEngine;

namespace RootMotion.FinalIK {
	// The effectors of FBIK.
	[System.Serializable]
	public enum FullBodyBipedEffector {
		/// <summary>
		/// The following members count up from zero, so RightFoot is 8.
		/// </summary>
		Body = 0,
		LeftShoulder,
		RightShoulder,
		LeftThigh,
		RightThigh,
		LeftHand,
		RightHand,
		LeftFoot,
		RightFoot
	}
}

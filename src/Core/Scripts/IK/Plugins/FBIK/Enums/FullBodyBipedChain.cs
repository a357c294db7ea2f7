using UnityEngine;

namespace RootMotion.FinalIK {
	// The limb chains of the FBIK.
	[System.Serializable]
	public enum FullBodyBipedChain {
		/// <summary>
		/// Members take implicit values 0 to 3; reordering them changes the stored value of
		/// serialized fields.
		/// </summary>
		LeftArm,
		RightArm,
		LeftLeg,
		RightLeg,
	}
}

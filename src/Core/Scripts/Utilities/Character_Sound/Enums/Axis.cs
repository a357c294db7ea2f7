using UnityEngine;

namespace RootMotion {	
	// The axes of a right-handed coordinate system.
	[System.Serializable]
	public enum Axis {
		/// <summary>
		/// X, Y and Z are 0, 1 and 2, matching Vector3's index order.
		/// </summary>
		X,
		Y,
		Z,
	}
}

// Stand-in for Final IK (RootMotion.FinalIK): the IK components as inert holders of the settings the code writes (no solving).
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverVR
    {
        public class Arm
        {
            public Transform target;
            public float positionWeight = 1f;
            public float rotationWeight = 1f;
        }

        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public float IKPositionWeight = 1f;

        public void SetIKPositionWeight(float weight)
        {
            IKPositionWeight = Mathf.Clamp01(weight);
        }

        public void Reset()
        {
        }
    }

    public class VRIK : MonoBehaviour
    {
        public IKSolverVR solver = new IKSolverVR();
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
    }

    public class FBBIKHeadEffector : MonoBehaviour
    {
    }
}

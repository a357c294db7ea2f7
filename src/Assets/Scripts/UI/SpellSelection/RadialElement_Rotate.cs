/*
 * Spins its transform at a fixed rate and can snap back to a stored rotation and stop.
 */
using UnityEngine;

namespace Assets.Scripts.UI.SpellSelection
{
    public class RadialElement_Rotate : MonoBehaviour
    {
        public Vector3 degreesPerSecond = new Vector3(0.0f, 90.0f, 0.0f);
        public Quaternion m_resetRotation;

        // Update is called once per frame
        void Update()
        {
            // The rate is in degrees per second, so the default of 90 about Y gives a quarter turn
            // each second.
            transform.Rotate(degreesPerSecond * Time.deltaTime);
        }

        public void Reset()
        {
            transform.localRotation = m_resetRotation;
            // Disabling stops Update, so the rotation holds until the component is enabled again.
            enabled = false;
        }
    }
}

/*
 * Plays a named clip at the button's position and set volume when the gaze enters; leaving the
 * button does nothing.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Button
{
    public class ButtonSoundPlayer : WandsButtonHighlighter
    {
        [SerializeField]
        private string m_clipName;
        [SerializeField]
        private float m_volume = 1f;

        public override void LookEnter()
        {
            SoundManager.Instance.PlayLocalSoundAtPoint(m_clipName, m_volume, transform.position);
        }

        public override void LookExit()
        {
            
        }
    }
}

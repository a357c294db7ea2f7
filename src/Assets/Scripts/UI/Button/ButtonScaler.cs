/*
 * Gaze highlighter that tweens the object's local scale up to a highlight factor when looked at
 * and back to a default factor when the gaze leaves.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = System.Collections.Hashtable;

namespace Assets.Scripts.UI.Button
{
    public class ButtonScaler : WandsButtonHighlighter
    {
        [SerializeField]
        private float m_highlightScale = 1.3f;
        [SerializeField]
        private float m_defaultScale = 1f;

        public override void LookEnter()
        {
            ScaleComponent(m_highlightScale);
        }

        public override void LookExit()
        {
            ScaleComponent(m_defaultScale);
        }

        /// <summary>
        /// The target is a uniform Vector3.one times the multiplier, so any non-uniform authored
        /// scale is replaced; easeOutBack overshoots slightly during the 0.5 s tween.
        /// </summary>
        public void ScaleComponent(float scaleMultiplier)
        {
            iTween.ScaleTo(gameObject, iTween.Hash(
                "scale", Vector3.one * scaleMultiplier,
                "islocal", true,
                "easetype", "easeOutBack",
                "time", 0.5f));
        }
    }
}

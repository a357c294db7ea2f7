/*
 * Shows a frame-rate counter in a UI Text only when the connection type is Debug; otherwise the
 * object destroys itself in Start. Update counts frames, and each time real time passes the next
 * period boundary it turns that count into frames per second.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    public class WandFPS : MonoBehaviour
    {
        [SerializeField] private bool m_perFrameUpdate;
        [SerializeField] private Text m_text;

        private int m_fpsAccumulator;
        private int m_currentFps;
        private float m_fpsNextPeriod;
        
        [SerializeField] private float m_fpsMeasurePeriod = 0.5f;
        private string m_display = "{0} FPS";
    
        private void Start()
        {
            if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
            {
                Destroy(gameObject);
                return;
            }
            m_fpsNextPeriod = Time.realtimeSinceStartup + m_fpsMeasurePeriod;
        }
    
        private void Update()
        {
            if (m_text == null)
            {
                return;
            }

            if (m_perFrameUpdate)
            {
                // Per-frame mode shrinks the period to the last frame's duration, so the reading
                // follows single frames.
                m_fpsMeasurePeriod = Time.deltaTime;
            }
            
            m_fpsAccumulator++;
            if (Time.realtimeSinceStartup > m_fpsNextPeriod)
            {
                // For example, 30 frames over 0.5 s gives 60, and 1 frame over a 0.02 s delta
                // gives 50; the cast truncates any fraction.
                m_currentFps = (int) (m_fpsAccumulator / m_fpsMeasurePeriod);
                m_fpsAccumulator = 0;
                // Stepping from the previous boundary rather than from the current time keeps the
                // periods evenly spaced.
                m_fpsNextPeriod += m_fpsMeasurePeriod;
            }
            m_text.text = string.Format(m_display, m_currentFps);
        }
    }
}

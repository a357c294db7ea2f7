/*
 * Fills in-world TextMeshPro labels with the device ID, account ID and a debug message, but only
 * when `NetworkMain` reports the `Debug` connection type. With any other connection type, the
 * labels are blanked. Each method skips a label that is not assigned.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.GameModes;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;

public class UI_WorkshopDebug : MonoSingleton<UI_WorkshopDebug>
{
    #region Inspector Variables

    [Header("Info")]
    [SerializeField]
    private TextMeshPro m_deviceId;
    [SerializeField]
    private TextMeshPro m_accountId;
    [SerializeField]
    private TextMeshPro m_debug;

    #endregion

    #region Monobehaviour Functions

    private void Start()
    {
        // The device label is filled once here and left blank for connection types other than
        // `Debug`.
        if (m_deviceId != null)
            m_deviceId.text = NetworkMain.IsExpectedConnectionType(ConnectionType.Debug) ? "Device ID: " + GameControl.DeviceID : string.Empty;

        if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
        {
            DebugAccountID(string.Empty);
            WriteDebugMessage(string.Empty);
        }
    }
    #endregion

    #region Public Access

    /// <summary>
    /// Text is written only when it is not already empty. A null or empty `id` leaves just the
    /// "Account ID: " prefix; `WriteDebugMessage` follows the same pattern.
    /// </summary>
    public void DebugAccountID(string id)
    {
        if (m_accountId == null)
            return;

        if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
        {
            if (!string.IsNullOrEmpty(m_accountId.text))
                m_accountId.text = string.Empty;

            return;
        }

        m_accountId.text = string.IsNullOrEmpty(id) ? "Account ID: " : "Account ID: " + id;
    }

    public void WriteDebugMessage(string msg)
    {
        if (m_debug == null)
            return;

        if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
        {
            if (!string.IsNullOrEmpty(m_debug.text))
                m_debug.text = string.Empty;

            return;
        }
        m_debug.text = string.IsNullOrEmpty(msg) ? "Debug: " : "Debug: " + msg;
    }
    #endregion

    #region Private Access
    #endregion
}

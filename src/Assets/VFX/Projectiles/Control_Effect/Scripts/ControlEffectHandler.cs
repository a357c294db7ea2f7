/*
 * Keeps the LineRenderers found under this object and copies one array of points into all of them.
 * An empty or null array leaves the lines unchanged.
 */
using UnityEngine;

public class ControlEffectHandler : Photon.PunBehaviour {

    private LineRenderer[] m_lineRenderers;

    /// <summary>
    /// The child search runs on first access only. LineRenderers added later are not picked up.
    /// </summary>
    private LineRenderer[] Lines {
        get {
            if (m_lineRenderers == null) {
                m_lineRenderers = GetComponentsInChildren<LineRenderer>();
            }

            return m_lineRenderers;
        }
    }

    public void SetLinesActive(bool enable) {
        foreach (var line in Lines) {
            line.gameObject.SetActive(enable);
        }
    }

    public void UpdateLines(Vector3[] linePositions) {
        if (linePositions == null || linePositions.Length == 0) {
            return;
        }

        // SetLines is called directly here, not sent as an RPC, so only this client's lines
        // change.
        SetLines(linePositions);
    }

    #region Photon Remote Procedure Calls
    [PunRPC]
    private void SetLines(Vector3[] linePositions) {
        foreach (var line in Lines) {
            // The vertex count is set first, so that indices 0..Length-1 are valid for
            // SetPosition.
            line.SetVertexCount(linePositions.Length);

            for (int i = 0; i < linePositions.Length; i++) {
                line.SetPosition(i, linePositions[i]);
            }
        }
    }
    #endregion
}

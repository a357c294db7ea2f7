/*
 * Shows a player's HP and mana as two floating bars in front of their view. The bars appear when a
 * value drops and hide after m_closeDelay seconds. Every per-bar array is indexed 0 for HP and 1
 * for mana, and the shown value lives in each bar material's "_Fill". Update compares that fill
 * with the wielder's current fraction: a drop reveals the bar and moves the fill, an open idle bar
 * counts toward closing, and a rise is copied straight in. Scene events toggle a pulsing
 * sudden-death tint on the mana bar and close both bars at match end.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI {
    public class StatsHandler : MonoBehaviour {
        public Player.PlayerControl m_player;
        public Color m_manaAccentColor;
        public Color m_manaAccentColorOriginal;
        public Color[] m_hpStartColors;
        public float m_closeDelay = 1f;
        /// <summary>
        /// Two entries are expected; Start and CloseAll loop a fixed two times.
        /// </summary>
        public GameObject[] m_bars = new GameObject[2];

        private Material[] m_fillMaterials = new Material[2];
        /// <summary>
        /// True while a bar is open and counting toward being hidden.
        /// </summary>
        private bool[] m_awaitClose = new bool[2];
        /// <summary>
        /// Fill the current lerp began from; when the material no longer holds this value,
        /// UpdateFillValue restarts.
        /// </summary>
        private float[] m_startFill = new float[2];
        /// <summary>
        /// Lerp progress, advanced by five times the frame time.
        /// </summary>
        private float[] m_currentValue = new float[2];
        /// <summary>
        /// Seconds a bar has been waiting since DoneDeal last reset it.
        /// </summary>
        private float[] m_hideTime = new float[2];
        private bool m_suddenDeath = false;

        private float PlayerHP { get => m_player.Wielder.HpFill; }
        private float PlayerMana { get => m_player.Wielder.ManaFill; }
        private bool IsActive { get => m_bars[0].activeSelf || m_bars[1].activeSelf; }

        private void OnEnable() {
            if (SceneControl.Instance != null) {
                SceneControl.Instance.OnMatchReset += OnReset;
                SceneControl.Instance.OnSuddenDeath += OnSuddenDeath;
                SceneControl.Instance.OnMatchEnd += CloseAll;
            }
        }

        private void OnDisable() {
            if (SceneControl.Instance != null) {
                SceneControl.Instance.OnMatchReset -= OnReset;
                SceneControl.Instance.OnSuddenDeath -= OnSuddenDeath;
                SceneControl.Instance.OnMatchEnd -= CloseAll;
            }
        }

        private void Start() {
            for (int i = 0; i < 2; i++) {
                m_startFill[i] = 0;
                m_currentValue[i] = 0;
                m_hideTime[i] = 0;
                m_awaitClose[i] = false;
                m_fillMaterials[i] = m_bars[i].GetComponent<Renderer>().material;
                SetActive(i, false);
            }
        }

        [UsedImplicitly]
        public void Update() {
            if (!gameObject.activeSelf || SceneControl.Instance?.GameOver == true) {
                return;
            }

            if (m_suddenDeath) {
                // PingPong with length 0.5 keeps t between 0 and 0.5. The tint therefore swings
                // from the accent color halfway toward the original color and back, once per
                // second.
                Color dInterColor = Color.LerpUnclamped(m_manaAccentColor, m_manaAccentColorOriginal, Mathf.PingPong(Time.time, .5f));
                m_fillMaterials[1].SetColor("_Color", dInterColor);
            }

            for (int i = 0; i < m_bars.Length; i++) {
                // A bar that was hidden is first snapped to the current value by DoneDeal before
                // UpdateFillValue runs. A rise on a bar not waiting to close is copied directly,
                // with no animation and without showing the bar.
                if (m_fillMaterials[i].GetFloat("_Fill") > (i == 0 ? PlayerHP : PlayerMana)) {
                    if (!m_bars[i].activeSelf) {
                        SetActive(i, true);
                        DoneDeal(i);
                    }

                    UpdateFillValue(i);
                } else if (m_awaitClose[i]) {
                    AwaitClose(i);
                } else if (m_fillMaterials[i].GetFloat("_Fill") < (i == 0 ? PlayerHP : PlayerMana)) {
                    SetFillValue(i);
                }
            }
        }

        private void OnSuddenDeath() {
            SetSuddenDeathActive(true);
        }

        private void OnReset() {
            SetSuddenDeathActive(false);
        }

        private void SetSuddenDeathActive(bool enable) {
            if (!gameObject.activeSelf) {
                return;
            }

            m_suddenDeath = enable;
            if (enable) {
                // Keeps the surface and base colors and fades only the accent; the mana bar is
                // shown as well.
                SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColor, m_fillMaterials[1].GetColor("_BaseColor"));
                SetActive(1, true);
                DoneDeal(1);
            } else {
                SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColorOriginal, m_fillMaterials[1].GetColor("_BaseColor"));
            }
        }

        public void CloseAll() {
            if (!gameObject.activeSelf) {
                return;
            }
            for (int i = 0; i < 2; i++) {
                m_awaitClose[i] = false;
                SetActive(i, false);
            }
        }

        /// <summary>
        /// m_hpStartColors must hold three entries, read in order as surface, accent and base.
        /// </summary>
        public void SetColor(int index) {
            SetColor(index, m_hpStartColors[0], m_hpStartColors[1], m_hpStartColors[2]);
        }

        public void SetColor(int index, Color surfaceColor, Color accentColor, Color baseColor) {
            if (!gameObject.activeSelf) {
                return;
            }

            // The fade runs only offline or for the local player's own bar.
            if (!NetworkUtils.ConnectedToGame || m_player.Wielder.Owner.isLocal) {
                StartCoroutine(ChangeColor(index, surfaceColor, accentColor, baseColor));
            }
        }

        private IEnumerator ChangeColor(int index, Color surfaceColor, Color accentColor, Color baseColor) {
            Color startSurface = m_fillMaterials[index].GetColor("_SurfaceColor");
            Color startAccent = m_fillMaterials[index].GetColor("_Color");
            Color startBase = m_fillMaterials[index].GetColor("_BaseColor");

            float currentTime = 0;
            while (currentTime < 1) {
                // Doubling the frame time makes the fade last about half a second; Color.Lerp
                // clamps the last step if it passes 1.
                currentTime += Time.deltaTime * 2f;
                m_fillMaterials[index].SetColor("_SurfaceColor", Color.Lerp(startSurface, surfaceColor, currentTime));
                m_fillMaterials[index].SetColor("_Color", Color.Lerp(startAccent, accentColor, currentTime));
                m_fillMaterials[index].SetColor("_BaseColor", Color.Lerp(startBase, baseColor, currentTime));
                yield return null;
            }

            // This adds a single frame's time toward closing the bar.
            AwaitClose(index);
        }

        private void SetFillValue(int matIndex) {
            if (matIndex < m_fillMaterials.Length) {
                m_fillMaterials[matIndex].SetFloat("_Fill", matIndex == 0 ? PlayerHP : PlayerMana);
            }
        }

        /// <summary>
        /// DoneDeal writes the current value to _Fill before the start fill is recorded.
        /// </summary>
        private void SetStartValues(int i) {
            SetActive(i, true);
            DoneDeal(i);
            m_startFill[i] = m_fillMaterials[i].GetFloat("_Fill");
            m_currentValue[i] = 0;
        }

        private void UpdateFillValue(int i) {
            if (m_startFill[i] != m_fillMaterials[i].GetFloat("_Fill")) {
                // Whenever the material's fill differs from the recorded start, the bar is
                // reopened, its close timer is reset and progress restarts at zero.
                SetStartValues(i);
            }

            m_currentValue[i] += Time.deltaTime * 5f;
            m_fillMaterials[i].SetFloat("_Fill", Mathf.Lerp(m_startFill[i], i == 0 ? PlayerHP : PlayerMana, m_currentValue[i]));

            // Within 0.001 of the target counts as arrived and restarts the close countdown.
            if (Mathf.Abs(m_fillMaterials[i].GetFloat("_Fill") - (i == 0 ? PlayerHP : PlayerMana)) < 0.001f) {
                DoneDeal(i);
            }
        }

        private void SetActive(int barIndex, bool enable) {
            if (enable) {
                // Repositions before showing, so the bar appears at the current view.
                UpdatePositionAndRotation();
            }
            m_bars[barIndex].SetActive(enable);
        }

        public void ShowStat(int i) {
            if (!gameObject.activeSelf) {
                return;
            }
            m_bars[i].SetActive(true);
            // Snaps the shown bar to the current value and starts its close countdown.
            DoneDeal(i);
        }

        /// <summary>
        /// Snaps the fill to the current value, zeroes the hide timer and marks the bar as waiting
        /// to close.
        /// </summary>
        private void DoneDeal(int i) {
            if (i < m_fillMaterials.Length) {
                m_fillMaterials[i].SetFloat("_Fill", i == 0 ? PlayerHP : PlayerMana);
            }
            m_hideTime[i] = 0;
            m_awaitClose[i] = true;
        }

        private void AwaitClose(int i) {
            m_hideTime[i] += Time.deltaTime;
            // With m_closeDelay 1, the bar hides once its accumulated frame times reach one
            // second. Until then it follows the view and copies in any rise.
            if (m_hideTime[i] >= m_closeDelay) {
                m_awaitClose[i] = false;
                SetActive(i, false);
            } else if (m_fillMaterials[i].GetFloat("_Fill") < (i == 0 ? PlayerHP : PlayerMana)) {
                UpdatePositionAndRotation();
                SetFillValue(i);
            } else {
                UpdatePositionAndRotation();
            }
        }

        private void UpdatePositionAndRotation() {
            if (!gameObject.activeSelf || m_player == null || m_player.CameraPivotTransform == null) {
                return;
            }
            // LookRotation of the vector from the camera pivot to this object turns the handler's
            // forward axis away from the camera.
            transform.position = m_player.Aim.GetForwardPoint(1, 1.35f, true);
            transform.rotation = Quaternion.LookRotation(-(m_player.CameraPivotTransform.position - transform.position).normalized);

        }
    }
}

/*
 * Animates two bar materials from the wielder's fill values: index 0 tracks HP and index 1 tracks
 * mana, through the shader's "_Fill" float. Each frame `Update` compares each bar with its target.
 * A falling value eases down through `UpdateFillValue` until it is within 0.001, and `DoneDeal`
 * then snaps it. A rising value jumps straight to the target. `SetColor` runs a half-second colour
 * blend as a coroutine and then nudges the fill again. Sudden death pulses the mana bar's accent
 * colour until a match reset restores it. When connected, only the local owner's instance stays
 * active and changes anything.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Wand;

namespace Assets.Scripts.UI
{
    public class WandStatsHandler : MonoBehaviour
    {
        [SerializeField]
        private WandUI m_wandUI;

        [SerializeField]
        public GameObject[] m_bars = new GameObject[2];
        [SerializeField]
        private Color m_manaAccentColor;
        [SerializeField]
        private Color m_manaAccentColorOriginal;
        [SerializeField]
        private Color[] m_hpStartColors;

        private Material[] m_fillMaterials;
        private bool[] m_awaitClose;
        /// <summary>
        /// `m_startFill` and `m_currentValue` hold each bar's lerp origin and progress for
        /// `UpdateFillValue`.
        /// </summary>
        private float[] m_startFill;
        private float[] m_currentValue;
        private float[] m_hideTime;
        private bool m_suddenDeath = false;

        private float PlayerHP => m_wandUI.Wielder.HpFill;

        private float PlayerMana => m_wandUI.Wielder.ManaFill;

        private void OnEnable()
        {
            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchReset += OnReset;
                SceneControl.Instance.OnSuddenDeath += OnSuddenDeath;
            }
        }

        private void OnDisable()
        {
            if (SceneControl.Instance != null)
            {
                SceneControl.Instance.OnMatchReset -= OnReset;
                SceneControl.Instance.OnSuddenDeath -= OnSuddenDeath;
            }
        }

        void Start()
        {
            m_fillMaterials = new Material[2];
            m_awaitClose = new bool[2];
            m_startFill = new float[2];
            m_currentValue = new float[2];
            m_hideTime = new float[2];

            for (int i = 0; i < 2; ++i)
            {
                m_startFill[i] = 0;
                m_currentValue[i] = 0;
                m_hideTime[i] = 0;
                m_awaitClose[i] = false;
                // `.material` gives each bar its own material instance, so changing colour or fill
                // on one wand does not touch others that share the asset.
                m_fillMaterials[i] = m_bars[i].GetComponent<Renderer>().material;
            }

            // A wand owned by a remote player hides its stats object at once.
            if (NetworkUtils.ConnectedToGame && m_wandUI != null && m_wandUI.photonView != null && m_wandUI.photonView.owner != null && !m_wandUI.photonView.owner.isLocal)
            {
                gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (SceneControl.Instance?.GameOver == true)
            {
                return;
            }

            if (m_suddenDeath)
            {
                // `PingPong(Time.time, .5f)` runs 0 to 0.5 and back once a second. The colour
                // therefore swings from the sudden-death accent halfway to the original accent,
                // and back.
                var color = Color.LerpUnclamped(m_manaAccentColor, m_manaAccentColorOriginal, Mathf.PingPong(Time.time, .5f));
                m_fillMaterials[1].SetColor("_Color", color);
            }

            for (int i = 0; i < m_bars.Length; ++i)
            {
                // Drops animate gradually, rises snap at once, and equal values leave the bar
                // alone.
                if (m_fillMaterials[i].GetFloat("_Fill") > (i == 0 ? PlayerHP : PlayerMana))
                {
                    UpdateFillValue(i);
                }
                else if (m_fillMaterials[i].GetFloat("_Fill") < (i == 0 ? PlayerHP : PlayerMana))
                {
                    SetFillValue(i);
                }
            }
        }

        public void SetActive(bool active)
        {
            foreach (GameObject go in m_bars)
            {
                go.SetActive(active);
            }
        }

        private void OnSuddenDeath()
        {
            SetSuddenDeathActive(true);
        }

        private void OnReset()
        {
            SetSuddenDeathActive(false);
        }

        private void SetSuddenDeathActive(bool enable)
        {
            if (m_wandUI == null)
                return;

            if (NetworkUtils.ConnectedToGame && !m_wandUI.photonView.owner.isLocal)
            {
                return;
            }

            m_suddenDeath = enable;

            if (m_suddenDeath)
            {
                // Only the accent changes; the current surface and base colours are passed back
                // unchanged.
                SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColor, m_fillMaterials[1].GetColor("_BaseColor"));
            }
            else
            {
                SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColorOriginal, m_fillMaterials[1].GetColor("_BaseColor"));
            }
        }

        public void SetColor(int index)
        {
            SetColor(index, m_hpStartColors[0], m_hpStartColors[1], m_hpStartColors[2]);
        }

        public void SetColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
        {
            if (PunSingleton<SceneControl>.Instance.GameOver)
            {
                return;
            }

            if (NetworkUtils.ConnectedToGame && !m_wandUI.photonView.owner.isLocal)
            {
                return;
            }

            if (gameObject.activeSelf)
            {
                // Unity cannot start a coroutine on an inactive object, so the blend is skipped
                // while hidden.
                StartCoroutine(ChangeColor(index, surfaceColor, accentColor, baseColor));
            }
        }

        private IEnumerator ChangeColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
        {
            Color startSurface = m_fillMaterials[index].GetColor("_SurfaceColor");
            Color startAccent = m_fillMaterials[index].GetColor("_Color");
            Color startBase = m_fillMaterials[index].GetColor("_BaseColor");
            float currentTime = 0f;

            while (currentTime < 1f)
            {
                // Progress rises by twice the frame time, so the blend ends after about 0.5 s.
                // `Color.Lerp` clamps any overshoot past 1 to the target colour.
                currentTime += Time.deltaTime * 2;
                m_fillMaterials[index].SetColor("_SurfaceColor", Color.Lerp(startSurface, surfaceColor, currentTime));
                m_fillMaterials[index].SetColor("_Color", Color.Lerp(startAccent, accentColor, currentTime));
                m_fillMaterials[index].SetColor("_BaseColor", Color.Lerp(startBase, baseColor, currentTime));
                yield return null;
            }

            // Nudges the fill toward its target after the colours settle.
            UpdateFillValue(index);
        }

        private void SetFillValue(int matIndex)
        {
            if (matIndex < m_fillMaterials.Length)
            {
                m_fillMaterials[matIndex].SetFloat("_Fill", matIndex == 0 ? PlayerHP : PlayerMana);
            }
        }

        private void SetStartValues(int i)
        {
            m_startFill[i] = m_fillMaterials[i].GetFloat("_Fill");
            m_currentValue[i] = 0;
        }

        private void UpdateFillValue(int i)
        {
            if (m_wandUI == null)
                return;

            if (!NetworkUtils.ConnectedToGame || m_wandUI.photonView.owner.isLocal)
            {
                // Because the previous frame wrote a new "_Fill", the start is normally reset each
                // frame. Each step then covers 5×deltaTime of the remaining gap, which gives an
                // easing curve. Example: fill 1.0, target 0.5, dt 0.02 gives 0.95, then 0.905, and
                // so on.
                if (m_startFill[i] != m_fillMaterials[i].GetFloat("_Fill"))
                {
                    SetStartValues(i);
                }

                m_currentValue[i] += Time.deltaTime * 5;
                m_fillMaterials[i].SetFloat("_Fill", Mathf.Lerp(m_startFill[i], i == 0 ? PlayerHP : PlayerMana, m_currentValue[i]));

                // The easing only approaches the target, so a 0.001 tolerance ends it and
                // `DoneDeal` writes the exact value.
                if (Mathf.Abs(m_fillMaterials[i].GetFloat("_Fill") - (i == 0 ? PlayerHP : PlayerMana)) < 0.001f)
                {
                    DoneDeal(i);
                }
            }
        }

        private void DoneDeal(int i)
        {
            if (m_wandUI == null)
                return;

            if (!NetworkUtils.ConnectedToGame || m_wandUI.photonView.owner.isLocal)
            {
                if (i < m_fillMaterials.Length)
                {
                    m_fillMaterials[i].SetFloat("_Fill", i == 0 ? PlayerHP : PlayerMana);
                }

                // When the wand UI is not active, resets this bar's hide timer and flags it as
                // awaiting close.
                if (!m_wandUI.IsActive)
                {
                    m_hideTime[i] = 0;
                    m_awaitClose[i] = true;
                }
            }
        }
    }
}

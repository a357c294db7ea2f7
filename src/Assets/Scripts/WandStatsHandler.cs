/*
 * Animates a health bar (index 0) and a mana bar (index 1) by moving each bar material's "_Fill"
 * and color properties toward the wielder's HpFill and ManaFill. Each frame, Update compares the
 * shown fill with the target: increases snap at once, while decreases ease down and finish in
 * DoneDeal. During sudden death the mana accent color pulses, and color changes fade over half a
 * second. All of this happens only for the local owner or when not connected; on other clients the
 * object disables itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WandStatsHandler: MonoBehaviour {

    #region Custom Editor Variables
    [SerializeField]
    private WandUI m_wandUI;
    [SerializeField]
    private Color m_manaAccentColor;
    [SerializeField]
    private Color m_manaAccentColorOriginal;

    [SerializeField]
    private Color[] m_hpStartColors;
    #endregion

    /// <summary>
    /// Set through SetSuddenDeathActive. While it is true, Update overrides the mana bar's accent
    /// color every frame.
    /// </summary>
    private bool m_suddenDeath;

    #region Unity Editor Variables
    [SerializeField] float m_closeDelay = 1f;
    [SerializeField] GameObject[] m_bars = new GameObject[2];
    #endregion

    #region Private Variables
    /// <summary>
    /// Holds the material instance of each bar, taken from its renderer in Start.
    /// </summary>
    private Material[] m_fillMaterials = new Material[2];

    private bool[] m_awaitClose = new bool[2];

    /// <summary>
    /// The fill value the current easing step starts from. It is compared with the material's value
    /// to detect a new step.
    /// </summary>
    private float[] m_startFill = new float[2];
    private float[] m_currentValue = new float[2];
    private float[] m_hideTime = new float[2];
    #endregion

    #region Accessors
    private float PlayerHP
    {
        get
        {
            return m_wandUI.Wielder.HpFill;
        }
    }

    private float PlayerMana
    {
        get
        {
            return m_wandUI.Wielder.ManaFill;
        }
    }

    #endregion

    #region MonoBehavior Overrides
    private void OnEnable()
    {
        SceneControl.onSuddenDeath += OnSuddenDeath;
    }

    private void OnDisable()
    {
        SceneControl.onSuddenDeath -= OnSuddenDeath;
    }

    private void Start()
    {
        for (int i = 0; i < 2; i++)
        {
            m_startFill[i] = 0f;
            m_currentValue[i] = 0f;
            m_hideTime[i] = 0f;
            m_awaitClose[i] = false;

            // Renderer.material returns this renderer's own material instance, so setting
            // properties on it affects only this bar.
            m_fillMaterials[i] = m_bars[i].GetComponent<Renderer>().material;
        }
        
        // Remote copies disable themselves, which also stops Update from running on them.
        if (NetworkUtils.ConnectedToGame && !m_wandUI.photonView.owner.isLocal)
            gameObject.SetActive(false);
    }

    private void Update()
    {
        if (m_wandUI == null)
            return;
        if (NetworkUtils.ConnectedToGame && !m_wandUI.photonView.owner.isLocal)
            return;

        if (m_suddenDeath)
        {
            // PingPong over 0.5 swings the factor between 0 and 0.5, so the color moves at most
            // halfway from the accent toward the original and back, once per second.
            Color newColor = Color.LerpUnclamped(m_manaAccentColor, m_manaAccentColorOriginal, Mathf.PingPong(Time.time, 0.5f));
            m_fillMaterials[1].SetColor("_Color", newColor);
        }

        for (int i = 0; i < m_bars.Length; i++)
        {
            // Lower targets ease down through UpdateFillValue, and higher targets are set
            // instantly by SetFillValue. When the values are equal, the bar is left alone.
            if (m_fillMaterials[i].GetFloat("_Fill") > (i == 0 ? PlayerHP : PlayerMana))
                UpdateFillValue(i);
            else if (m_fillMaterials[i].GetFloat("_Fill") < (i == 0 ? PlayerHP : PlayerMana))
                SetFillValue(i);
        }
    }
    #endregion

    #region Sudden Death
    private void OnSuddenDeath()
    {
        SetSuddenDeathActive(true);
    }

    public void SetSuddenDeathActive(bool enable)
    {
        if (m_wandUI == null)
            return;
        if (NetworkUtils.ConnectedToGame && !m_wandUI.photonView.owner.isLocal)
            return;

        m_suddenDeath = enable;
        if (m_suddenDeath)
        {
            // Only the accent color changes; surface and base are passed their current values, so
            // the fade keeps them as they are.
            SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColor, m_fillMaterials[1].GetColor("_BaseColor"));
            m_wandUI.SetBarActive(1);
        }
        else
        {
            SetColor(1, m_fillMaterials[1].GetColor("_SurfaceColor"), m_manaAccentColorOriginal, m_fillMaterials[1].GetColor("_BaseColor"));
        }
    }
    #endregion

    #region Colors
    public void SetColor(int index)
    {
        // m_hpStartColors must hold at least three entries, used in order as surface, accent and
        // base.
        SetColor(index, m_hpStartColors[0], m_hpStartColors[1], m_hpStartColors[2]);
    }

    public void SetColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
    {
        if (m_wandUI == null)
            return;
        if (!NetworkUtils.ConnectedToGame || m_wandUI.photonView.owner.isLocal)
        {
            StartCoroutine(ChangeColor(index, surfaceColor, accentColor, baseColor));
        }
    }

    /// <summary>
    /// Fades all three colors over about half a second, since time grows at twice deltaTime until
    /// it reaches 1. It then runs one easing step of the fill.
    /// </summary>
    private IEnumerator ChangeColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
    {
        Color startSurface = m_fillMaterials[index].GetColor("_SurfaceColor");
        Color startAccent = m_fillMaterials[index].GetColor("_Color");
        Color startBase = m_fillMaterials[index].GetColor("_BaseColor");

        float currentTime = 0f;
        while (currentTime < 1f)
        {
            currentTime += Time.deltaTime * 2f;
            m_fillMaterials[index].SetColor("_SurfaceColor", Color.Lerp(startSurface, surfaceColor, currentTime));
            m_fillMaterials[index].SetColor("_Color", Color.Lerp(startAccent, accentColor, currentTime));
            m_fillMaterials[index].SetColor("_BaseColor", Color.Lerp(startBase, baseColor, currentTime));
            yield return null;
        }

        UpdateFillValue(index);
    }
    #endregion

    #region Stat Bars
    /// <summary>
    /// Instantly sets BarFill value
    /// </summary>
    /// <param name="matIndex">0 = health bar, 1 = mana bar</param>
    public void SetFillValue(int matIndex)
    {
        if (matIndex < m_fillMaterials.Length)
            m_fillMaterials[matIndex].SetFloat("_Fill", matIndex == 0 ? PlayerHP : PlayerMana);
    }

    private void SetStartValues(int i)
    {
        m_wandUI.SetBarActive(i);
        m_startFill[i] = m_fillMaterials[i].GetFloat("_Fill");
        m_currentValue[i] = 0;
    }

    private void UpdateFillValue(int i)
    {
        if (m_wandUI == null)
            return;
        if (!NetworkUtils.ConnectedToGame || m_wandUI.photonView.owner.isLocal)
        {
            // After every frame's write, the stored start value differs from the material, so the
            // start is captured again and the factor restarts at 0. As a result, each frame closes
            // about deltaTime*5 of the remaining gap, roughly 8 percent at 60 fps. Lerp clamps the
            // factor, so a frame of 0.2 seconds or longer jumps straight to the target.
            if (m_startFill[i] != m_fillMaterials[i].GetFloat("_Fill"))
                SetStartValues(i);
            m_currentValue[i] += Time.deltaTime * 5.0f;
            m_fillMaterials[i].SetFloat("_Fill", Mathf.Lerp(m_startFill[i], i == 0 ? PlayerHP : PlayerMana, m_currentValue[i]));
            // Once the fill is within 0.001 of the target, DoneDeal finishes the bar off.
            if (Mathf.Abs(m_fillMaterials[i].GetFloat("_Fill") - (i == 0 ? PlayerHP : PlayerMana)) < 0.001f)
                DoneDeal(i);
        }
    }

    /// <summary>
    /// Snaps the fill to its exact target. When the wand UI is not active, it also resets the bar's
    /// hide timer and marks the bar as waiting to close.
    /// </summary>
    public void DoneDeal(int i)
    {
        if (m_wandUI == null)
            return;
        if (!NetworkUtils.ConnectedToGame || m_wandUI.photonView.owner.isLocal)
        {
            if (i < m_fillMaterials.Length)
                m_fillMaterials[i].SetFloat("_Fill", i == 0 ? PlayerHP : PlayerMana);
            if (!m_wandUI.IsActive)
            {
                m_hideTime[i] = 0f;
                m_awaitClose[i] = true;
            }
        }
    }
    #endregion
}

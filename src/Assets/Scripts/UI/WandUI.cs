/*
 * Drives a wand's radial spell menu. ToggleUI starts a 0.15 s scale-in or scale-out of the
 * selection root, UpdateUI advances it, and EndScale finishes it by calling ShowUI or HideUI.
 * Closing with an element highlighted applies it as a spell, menu or loadout choice. SetupRelic
 * fills spell slots with icons, and LateUpdate pins the menu to the rotation captured on opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WandUI : WandBase
{
    [SerializeField] WandStatsHandler m_wandStats;

    [Header("Warmup")]
    public GameObject m_warmupHolder;
    public TypogenicText m_warmupTimer;

    [SerializeField] RadialElement m_loadoutOption;

    public delegate void UIEvent();
    public static event UIEvent onActivate;

    Transform m_radialRoot;
    Transform m_spellSelectionScaler;

    /// <summary>
    /// Looked up lazily; the first access also caches the spellselection child that the scale
    /// animation drives.
    /// </summary>
    Transform RadialRoot {
        get
        {
            if (m_radialRoot == null)
            {
                m_radialRoot = transform.RetrieveChild("Radial");
                m_spellSelectionScaler = m_radialRoot.RetrieveChild("spellselection");
            }

            return m_radialRoot;
        }
    }

    Quaternion m_trackRotation;
    Vector3 m_trackPosition;

    public RadialElement HighlightedRelic { get; set; }

    public bool m_showText = true;

    bool m_relicsVisible;

    public bool IsActive { get { return m_relicsVisible; } }

    bool m_scaleUI;

    float m_currentScaleTime;

    List<RadialElement> m_spellSelecionElements = new List<RadialElement>();

    Vector3 m_startScale;
    Vector3 m_endScale;

    Transform[] m_allRelicTransforms;

    #region BaseMethods

    void OnEnable()
    {
        SceneControl.onReset += ResetUI;
        SceneControl.onMatchEnd += ResetUI;
    }

    void OnDisable()
    {
        SceneControl.onReset -= ResetUI;
        SceneControl.onMatchEnd -= ResetUI;
    }

    protected override void Start()
    {
        base.Start();

        // Called only to force the lookup, so m_spellSelectionScaler exists before it is scaled to
        // zero.
        RadialRoot.ToString();

        m_spellSelectionScaler.localScale = Vector3.zero;

        UpdateTimer(string.Empty, false);
    }

    /// <summary>
    /// This is not a Unity message, so the owner must call it each frame for the animation to
    /// advance.
    /// </summary>
    public void UpdateUI()
    {
        if (m_scaleUI)
        {
            Wielder.Player.TrackInteractObjects();

            m_currentScaleTime += Time.deltaTime;

            // Progress over 0.15 s, e.g. 0.075 s in gives 0.5 and half scale; clamping lets it
            // reach exactly 1.
            float progression = Mathf.Clamp01(m_currentScaleTime / 0.15f);

            m_spellSelectionScaler.localScale = Vector3.Lerp(m_startScale, m_endScale, progression);

            if (Mathf.Approximately(progression, 1))
            {
                EndScale(m_endScale);
            }
        }
    }

    void LateUpdate()
    {
        if (IsActive)
        {
            // Reapplied after other updates so the menu keeps its opening rotation even if its
            // parent turns.
            RadialRoot.rotation = m_trackRotation;
        }
    }

    public void UpdateTimer(string time, bool enable)
    {
        if (m_warmupHolder == null)
        {
            return;
        }

        // The holder is toggled only on a change; Start passes false to hide it.
        if (m_warmupHolder.activeSelf != enable)
        {
            m_warmupHolder.SetActive(enable);
        }

        if (m_warmupTimer != null)
        {
            m_warmupTimer.Text = time;
        }
    }

    #endregion

    #region SpellRelics

    public void ResetRelics()
    {
        if (m_spellSelecionElements == null || m_spellSelecionElements.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_spellSelecionElements.Count; i++)
        {
            // Option entries are skipped; spell icons go back, hidden, under the shared relic icon
            // parent for SetupRelic to reuse.
            if (m_spellSelecionElements[i] == null || m_spellSelecionElements[i] is RadialElement_Option)
            {
                continue;
            }

            Transform icon = m_spellSelecionElements[i].IconTf;

            if (icon != null)
            {
                icon.SetParent(SceneControl.Instance.RelicIconParent);
                icon.gameObject.SetActive(false);
            }
        }
    }

    public void SetupRelic(SpellBase spell, int index)
    {
        if (m_spellSelecionElements.Count == 0)
        {
            // Filled once, including inactive children, and sorted by radial parent name; spell
            // indices and SelectSpell refer to this order.
            m_spellSelecionElements.AddRange(GetComponentsInChildren<RadialElement>(true));

            m_spellSelecionElements = m_spellSelecionElements.OrderBy(x => x.m_radialParent.name).ToList();
        }

        if (m_allRelicTransforms == null && SceneControl.Instance.RelicIconParent != null)
        {
            // Cached once; the result also includes the icon parent itself.
            m_allRelicTransforms = SceneControl.Instance.RelicIconParent.GetComponentsInChildren<Transform>(true);

            if (m_allRelicTransforms == null || m_allRelicTransforms.Length <= 0)
            {
                return;
            }
        }

        Transform icoParent = null;

        for (int i = 0; m_allRelicTransforms != null && i < m_allRelicTransforms.Length; i++)
        {
            // Matches by name, e.g. spell "Fire Ball" becomes "fireball" and matches the first
            // transform whose name contains it, case-sensitively; no match passes a null icon.
            if (m_allRelicTransforms[i].name.Contains(spell.Name.Replace(" ", string.Empty).ToLower()))
            {
                icoParent = m_allRelicTransforms[i];
                icoParent.gameObject.SetActive(true);
                break;
            }
        }

        // index must be a valid position in the sorted list; an index that holds an option element
        // is ignored.
        if (m_spellSelecionElements[index] is RadialElement_Spell)
        {
            (m_spellSelecionElements[index] as RadialElement_Spell).Initialize(Controller, spell, icoParent);
        }
    }

    #endregion

    #region UI

    void EndScale(Vector3 endScale)
    {
        m_scaleUI = false;

        m_spellSelectionScaler.localScale = endScale;

        // The final scale decides the outcome: zero hides the menu, and any other scale shows it.
        if (endScale == Vector3.zero)
        {
            HideUI();
        }
        else
        {
            ShowUI();
        }
    }

    public void ResetUI()
    {
        SetBarsActive(false);

        ResetBarColor(0);

        // Snaps straight to closed, skipping the animation and any selection handling.
        EndScale(Vector3.zero);
    }

    public void ToggleUI(bool active)
    {
        // Ignored while the end menu, HUD menu or loadout is open.
        if (SceneControl.Instance.HUD.IsEndMenuActive || SceneControl.Instance.HUD.IsMenuActive || MonoSingleton<LoadoutHandler>.Instance.IsActive)
        {
            return;
        }

        if (m_scaleUI)
        {
            // An interrupted animation is settled first; a partly opened menu counts as shown, so
            // it can then be closed.
            EndScale(m_spellSelectionScaler.localScale);
        }

        // Closing an already hidden menu does nothing.
        if (!active && !IsActive)
        {
            return;
        }

        if (active && Wielder.Player != null)
        {
            Wielder.Player.Aim.SetActive(false);
            Wielder.Player.StatsHandler.CloseAll();
            SceneControl.Instance.HUD.DisableNotification(true);

            SoundManager.Instance.PlaySoundAtPoint("ui_open", 0.75f, transform.position);
        }

        if (onActivate != null)
        {
            onActivate();
        }

        SetBarsActive(active);

        // On close this applies the highlighted choice; on open it clears the highlight and makes
        // elements interactable.
        SetUIActive(false, active);

        m_currentScaleTime = 0;

        m_startScale = active ? Vector3.zero : Vector3.one;
        m_endScale = active ? Vector3.one : Vector3.zero;

        // Enabled elements are activated for the animation; the menu is repositioned only when
        // opening.
        SetUIVisible(true, active);

        m_scaleUI = true;
    }

    void ShowUI()
    {
        if (Wielder.Player == null)
        {
            return;
        }

        m_relicsVisible = true;

        Wielder.Player.ResetHighlightedTile();

        SetUIActive(true, true);
    }

    public void HideUI()
    {
        m_relicsVisible = false;

        SetUIVisible(false, false);

        if (Wielder.Player != null && !MonoSingleton<LoadoutHandler>.Instance.IsActive)
        {
            // Aim returns when no spell is active, otherwise as the active spell requests, unless
            // the loadout is open.
            Wielder.Player.Aim.SetActive(Controller.ActiveSpell != null ? Controller.ActiveSpell.ShowAim : true);
        }
    }

    void SetUIVisible(bool value, bool updatePosition)
    {
        if (value && updatePosition)
        {
            UpdatePositionAndRotation();

            // Captures the rotation that LateUpdate holds while the menu is visible.
            SetTrackPosition(RadialRoot.position, RadialRoot.rotation);
        }

        for (int i = 0; i < m_spellSelecionElements.Count; i++)
        {
            if (m_spellSelecionElements[i].IsEnabled)
            {
                m_spellSelecionElements[i].gameObject.SetActive(value);
            }
        }
    }

    void SetUIActive(bool value, bool enableUI)
    {
        // Only closing (value and enableUI both false) applies the highlight; any other call with
        // value false just clears it.
        if (!value && HighlightedRelic != null)
        {
            if (!enableUI)
            {
                if (HighlightedRelic is RadialElement_Option)
                {
                    switch ((HighlightedRelic as RadialElement_Option).m_option)
                    {
                        case RadialElement_Option.RadialOptions.Menu:
                            SceneControl.Instance.HUD.ToggleMenuActive(true);
                            break;
                        case RadialElement_Option.RadialOptions.Loadout:
                            if (HighlightedRelic.IsInteractable && HighlightedRelic.IsEnabled)
                            {
                                MonoSingleton<LoadoutHandler>.Instance.SetWandSelectionActive(true, Wielder.Player);
                            }
                            break;
                    }
                }
                else
                {
                    // Any non-option element selects the spell at its index in the sorted list.
                    Controller.SelectSpell(m_spellSelecionElements.IndexOf(HighlightedRelic));
                }

                SceneControl.Instance.HUD.Menu.WriteInfo(string.Empty);
            }


            HighlightedRelic = null;
        }

        for (int i = 0; i < m_spellSelecionElements.Count; i++)
        {
            RadialElement element = m_spellSelecionElements[i];

            if (!element.IsEnabled)
            {
                continue;
            }

            // Spell slots with no spell assigned stay untouched.
            if (element is RadialElement_Spell && !(element as RadialElement_Spell).Spell)
            {
                continue;
            }

            // Interactable is enableUI or value: (false, true) and (true, true) enable, and
            // (false, false) disables.
            element.SetInteractable(enableUI ? enableUI : value);
        }
    }

    public void SetBarsActive(bool enable)
    {
    }

    public void ResetBarColor(int index)
    {
        // Colours change only for the local owner of a networked wand.
        if (photonView != null && photonView.owner != null && !photonView.owner.isLocal)
        {
            return;
        }

        if (m_wandStats != null && index < m_wandStats.transform.childCount)
        {
            m_wandStats.SetColor(index);
        }

        if (Wielder != null && Wielder.Player != null && Wielder.Player.StatsHandler != null)
        {
            Wielder.Player.StatsHandler.SetColor(index);
        }
    }

    public void SetBarColor(int index, Color surfaceColor, Color accentColor, Color baseColor)
    {
        if (m_wandStats == null)
        {
            return;
        }

        if (m_wandStats != null && index < m_wandStats.transform.childCount)
        {
            m_wandStats.SetColor(index, surfaceColor, accentColor, baseColor);
        }

        if (Wielder != null && Wielder.Player != null && Wielder.Player.StatsHandler != null)
        {
            Wielder.Player.StatsHandler.SetColor(index, surfaceColor, accentColor, baseColor);
        }
    }

    public void SetBarActive(int i)
    {
        // Stats are not shown while the radial menu is visible.
        if (IsActive)
        {
            return;
        }

        if (Wielder != null && Wielder.Player != null && Wielder.Player.StatsHandler != null)
        {
            Wielder.Player.StatsHandler.ShowStat(i);
        }
    }

    public void SetTrackPosition()
    {
    }

    /// <summary>
    /// Only the rotation is stored; the position argument is not kept.
    /// </summary>
    public void SetTrackPosition(Vector3 position, Quaternion rotation)
    {
        m_trackRotation = rotation;
    }

    void UpdatePositionAndRotation()
    {
        if(Wielder.Player == null)
        {
            return;
        }

        PlayerControl player = Wielder.Player;

        // The menu sits along the aim ray, 1.1 units out with IsDaydreamInput or 1.35 otherwise,
        // and 0.08 lower.
        Vector3 basePos = InputManager.Instance.IsDaydreamInput ?
            player.Aim.AimRay.GetPoint(1.1f) + (Vector3.up * -0.08f) :
            player.Aim.AimRay.GetPoint(1.35f) + (Vector3.up * -0.08f);

        RadialRoot.position = basePos;
        // Faces along the camera-to-menu direction, so the menu's forward points away from the
        // viewer.
        RadialRoot.rotation = Quaternion.LookRotation(-(player.CameraRig.position - RadialRoot.position).normalized);
    }
    #endregion
}

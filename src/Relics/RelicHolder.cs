using System;
using UnityEngine;
using UnityEngine.VR.Utilities;

/// <summary>
/// Handles the Relics used for Wand Components
/// </summary>
public class RelicHolder : InteractObject
{
#region CONST_FIELDS & ENUMS

    /// <summary>
    /// Each state for the relic holder<para />
    /// States<para />
    /// Active
    /// Menu
    /// Passive
    /// Occupied
    /// Locked
    /// Disabled
    /// </summary>
    public enum RelicHolderStates
    {
        Active      = 0,
        Menu        = 1,
        Passive     = 2,
        Occupied    = 3,
        Locked      = 4,
        Disabled    = 5,
    }

#endregion

#region CLASS_FIELDS

    [Header("Relic Holder")]

    /// <summary>
    /// The Highlight Select Effect
    /// </summary>
    public GameObject m_highlightObj;

    /// <summary>
    /// This <see cref="RelicHolder"/>'s current state
    /// </summary>
    public RelicHolderStates m_state;

    /// <summary>
    /// Reference to the Spell Name
    /// </summary>
    public TypogenicText m_name;

    #region STATIC

    /// <summary>
    /// Shared by every holder; when set, names show on highlight even if the wand's text display is
    /// off.
    /// </summary>
    public static RelicSlot sm_relicSlot;

    public static LayerMask RelicMask
    {
        get { return 1 << LayerMask.NameToLayer("Relic"); }
    }

    #endregion

    #region PROPERTIES

    public bool IsOccupied
    {
        get { return m_state == RelicHolderStates.Occupied; }
    }

    private PlayerControl m_player;

    /// <summary>
    /// The Wand that this Relic is attached to
    /// </summary>
    private WandController Wand
    {
        get
        {
            if (m_wand == null)
            {
                // Cached on first use.
                m_wand = GetComponentInParent<WandController>();
            }

            return m_wand;
        }
    }
    private WandController m_wand;                      // The holding Wand

    /// <summary>
    /// Gets the Current Active Relic
    /// </summary>
    public Relic Relic
    {
        get
        {
            if (m_relic == null)
            {
                // Cached on first use; DisableRelic may replace it with the first child relic.
                m_relic = GetComponentInChildren<Relic>();
            }
            return m_relic;
        }
    }
    private Relic m_relic;                              // The Relic itself
    
    #endregion

    /// <summary>
    /// Array of relics in this relic holder
    /// </summary>
    public Relic[] m_relics;

    /// <summary>
    /// The Current Spell inside of the Relic
    /// </summary>
    public SpellBase m_spell;

    /// <summary>
    /// The relic slot that will appear when a specific relic is selected
    /// </summary>
    public RelicSlot m_relicSlot;

#endregion

#region ABSTRACT_METHODS


    public override void Start()
    {
        base.Start();
        SetHighlightEffectActive(false);

        switch(m_state)
        {
            case RelicHolderStates.Active:
                {
                    if(m_spell == null)
                    {
                        DisableRelic();
                    }
                    else
                    {
                        // In a room, holders on a remote player's wand skip the highlight reset
                        // below.
                        if (PhotonNetwork.room != null && !Wand.photonView.owner.isLocal)
                        {
                            break;
                        }
                    }

                    SetHighlighted(false);
                }
                break;

            case RelicHolderStates.Menu:
                {
                    if(name.Contains("Wand"))
                    {
                        // Negative True means that all Wand slots are filled and we have to use all the relics
                        // aka don't deactivate the game object
                        int total = 2;

                        // Example: three unlocked wands with one complete loadout gives total 1,
                        // so this slot is hidden.
                        if(GameControl.UnlockedWands.Count > 1)
                        {
                            // reset and recalculate
                            total = 0;

                            for(int i = 0; i < GameControl.UnlockedWands.Count; i++)
                            {
                                if (WandManager.LoadoutIsComplete(i))
                                {
                                    ++total;
                                }
                            }
                        }

                        if (GameControl.UnlockedWands.Count == 1 || total < 2)
                        {
                            gameObject.SetActive(false);
                        }
                    }

                    SetHighlighted(false);
                }
                break;

            case RelicHolderStates.Passive:
                {
                    // Passive hides the relic and clears all child texts, including inactive ones.
                    Relic.SetState(Relic.RelicStates.Invisible);
                
                    var texts = GetComponentsInChildren<TextMesh>(true);

                    foreach (TextMesh mesh in texts)
                    {
                        mesh.text = string.Empty;
                        mesh.gameObject.SetActive(false);
                    }
                }
                break;

            case RelicHolderStates.Occupied:
            case RelicHolderStates.Locked:
                {
                    // Locked shows the relic as Active and Occupied hides it; only texts that are
                    // already active are found and hidden.
                    Relic.SetState((m_state == RelicHolderStates.Locked ? Relic.RelicStates.Active : Relic.RelicStates.Invisible));

                    var texts = GetComponentsInChildren<TextMesh>();

                    foreach (TextMesh mesh in texts)
                    {
                        mesh.gameObject.SetActive(false);
                    }
                }
                break;
        }
    }

#endregion

    protected override void Interact(InputButtons inputBtn)
    {
        // Only the A button acts, and only while interactable; other states ignore it.
        if(inputBtn == InputButtons.A && m_interactable)
        {
            switch(m_state)
            {
                case RelicHolderStates.Active:
                    {
                        Wand.UI.ToggleUI(false);
                    }
                    break;

                case RelicHolderStates.Menu:
                    {
                        Wand.UI.ToggleUI(false);
                        SetHighlighted(false);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Sets the Highlight Effect Active or inActive
    /// </summary>
    /// <param name="active">True or False to enable or disable this effect</param>
    public void SetHighlightEffectActive(bool active)
    {
        if(m_highlightObj != null)
        {
            m_highlightObj.SetActive(active);
        }
    }

    /// <summary>
    /// Sets this relic as occupied by the local loadout
    /// </summary>
    public void Initialize(SpellBase spell, Transform iconTf)
    {
        //If we're missing a spell, disable this relic
        if (spell == null)
        {
            DisableRelic();
            return;
        }

        if (Wand != null && m_name != null)
        {
            m_name.Text = spell.Name;
            // Name visibility follows the wand UI's text setting.
            m_name.gameObject.SetActive(Wand.UI.m_showText);
        }

        m_spell = spell;

        // Teleport spells never receive an icon.
        if(iconTf != null && spell.Type != Spells.Spell_Teleport)
        {
            Relic.AssignIcon(iconTf);
        }
        else
        {
            Relic.SetHighlightEffectActive(false);
        }

        // Forced so the relic state is applied even if m_highlighted is already false.
        SetHighlighted(false, true);
    }

    protected override void SetHighlighted(bool value, bool force, bool reset = false)
    {
        switch(m_state)
        {
            case RelicHolderStates.Active:
                {
                    // Repeated calls with the same value do nothing unless forced.
                    if (!force && m_highlighted == value)
                    {
                        return;
                    }

                    m_highlighted       = value;

                    if (m_spell != null)
                    {
                        Relic.SetState(value ? Relic.RelicStates.Highlighted : Relic.RelicStates.Active);
                    }

                    // && binds tighter than ||, so a set sm_relicSlot alone is enough to toggle
                    // the name.
                    if (Wand != null && Wand.UI.m_showText || sm_relicSlot != null)
                    {
                        if (m_name != null)
                        {
                            m_name.gameObject.SetActive(value);
                        }
                    }
                    if (value)
                    {
                        if (Wand != null)
                        {
                            SoundManager.Instance.PlaySoundAtPoint("Spell Cycle Turn", 0.2f, transform.position);
                        }
                    }
                    else if(Wand.UI.HighlightedRelic == this)
                    {
                        // Clears the UI reference only when it points at this holder.
                        Wand.UI.HighlightedRelic = null;
                    }
                }
                break;

            case RelicHolderStates.Menu:
                {
                    // Menu defers to the base class; the other states ignore highlighting.
                    base.SetHighlighted(value, force);
                }
                break;
        }
    }

    private void DisableRelic()
    {
        m_state = RelicHolderStates.Disabled;

        if (m_name != null)
        {
            m_name.Text = string.Empty;
            m_name.gameObject.SetActive(false);
        }

        // Get all Relics on first find
        if (m_relics == null || m_relics.Length == 0)
        {
            // Relics are gathered once, including inactive ones, and reused on later calls.
            m_relics = GetComponentsInChildren<Relic>(true);
        }

        int index = 0;
        foreach (Relic relic in m_relics)
        {
            // Only the first relic stays active. It is reset to InActive and becomes the current
            // Relic.
            relic.gameObject.SetActive(index == 0);

            if (index == 0)
            {
                relic.transform.localRotation = Quaternion.identity;
                relic.SetState(Relic.RelicStates.InActive);

                m_relic = relic;
            }
            index++;
        }
        
        // Disable Effect
        Relic.SetHighlightEffectActive(false);
    }
}

/*
 * Singleton that writes spell and wand details onto a projector screen and drives its buy button.
 * While enabled, it handles SpellSelectUI's show-info and unlock events through OnShowInfo and
 * OnSpellUnlock; ShowWandInfo is called directly. These feed WriteInfo, which picks a spell or
 * wand layout and fills the text array by index: name, description, two stats, and the price last.
 * It enables buying only for a locked item the player's RelicDust can cover. NullInfo clears the
 * texts and swaps in an idle screen texture.
 */
using UnityEngine;

public class UI_ProjectorScreen : MonoSingleton<UI_ProjectorScreen>
{
    /// <summary>
    /// Also used by HUD.ResetColor to tint its renderers.
    /// </summary>
    public const string COLOR_PROPERTY = "_GlobalMultiplierColor";

    private const string OWNED = "Owned";

    private const float OWNED_SIZE_SMALL = .35f;

    private const float OWNED_SIZE_BIG = .45f;

    public GameObject m_infoObj;

    public GameObject m_spellInfoObj;

    [Header("Screen")]

    public Color m_fontColor;

    public Renderer m_screen;

    public Texture[] m_screens;

    [Header("Info")]

    public Transform m_currencyParent;

    public TypogenicText m_currency;

    public TypogenicText[] m_projectorInfo;

    public TypogenicText[] m_secDisplays;

    [Header("Buy")]

    public Transform m_buyParent;
    public BtnBuy m_buyBtn;
    public TypogenicText m_buyWarning;

    public Color[] m_buyColors;

    /// <summary>
    /// For both position arrays, index 0 is the spell layout and index 1 the wand layout; both are
    /// set in Start.
    /// </summary>
    private Vector3[] m_buyParentPositions;

    private Vector3[] m_currencyParentPositions;

    private Renderer m_currencyRenderer;

    private Renderer m_buyInfoRenderer;
    /// <summary>
    /// Renderer of info entry 4, the price text, found on first access. Its sharedMaterial is
    /// changed, so every renderer using that material changes colour too.
    /// </summary>
    private Renderer BuyInfoRenderer
    {
        get
        {
            if (m_buyInfoRenderer == null)
            {
                m_buyInfoRenderer = m_projectorInfo[4].GetComponent<Renderer>();
            }
            return m_buyInfoRenderer;
        }
    }

    private void OnEnable()
    {
        SpellSelectUI.onShowInfo += OnShowInfo;
        SpellSelectUI.onSpellUnlock += OnSpellUnlock;
    }

    private void OnDisable()
    {
        SpellSelectUI.onShowInfo -= OnShowInfo;
        SpellSelectUI.onSpellUnlock -= OnSpellUnlock;
    }

    private void Start()
    {
        if (m_infoObj == null)
        {
            // Falls back to the first child when no info object is assigned.
            m_infoObj = base.transform.GetChild(0).gameObject;
        }

        m_buyParentPositions = new[] { new Vector3(.286f, -.178f, 0f), new Vector3(.2f, -.178f, 0f) };

        m_currencyParentPositions = new[] { new Vector3(.099f, -.178f, 0f), new Vector3(-.185f, -.178f, 0f) };

        m_currencyRenderer = m_currency.GetComponent<Renderer>();
    }

    /// <summary>
    /// The buy button is always disabled here; WriteInfo re-enables it when a locked item is
    /// affordable.
    /// </summary>
    public void SetActive(bool enable, bool spell = false)
    {
        m_infoObj.SetActive(enable);
        m_spellInfoObj.SetActive(spell);

        m_buyBtn.SetEnabled(false);

        if (enable)
        {
            UpdateCurrency();
        }
    }

    private void UpdateCurrency()
    {
        if (m_currency == null || m_currencyRenderer == null)
        {
            return;
        }

        m_currency.Text = GameControl.RelicDust.ToString();
        // Uses m_buyColors[1] at 2000 RelicDust or more and m_buyColors[0] below that.
        m_currencyRenderer.material.SetColor(COLOR_PROPERTY, GameControl.RelicDust >= 2000 ? m_buyColors[1] : m_buyColors[0]);
    }

    /// <summary>
    /// After an unlock, the price entry shows "Owned" at the small size in the font colour and
    /// buying is disabled. A null spell slot also clears the screen.
    /// </summary>
    public void OnSpellUnlock(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        TypogenicText buyMessage = m_projectorInfo[4];

        UpdateCurrency();

        BuyInfoRenderer.sharedMaterial.SetColor(COLOR_PROPERTY, m_fontColor);

        buyMessage.Size = OWNED_SIZE_SMALL;
        buyMessage.Text = OWNED;

        m_buyBtn.SetEnabled(false);

        if (spellSlot == null)
        {
            NullInfo();
        }
    }

    /// <summary>
    /// A slot without a spell clears the screen. Otherwise the spell counts as locked when its type
    /// is missing from UnlockedSpells, and only then is the buy button pointed at it.
    /// </summary>
    public void OnShowInfo(SS_SpellSlot spellSlot, SS_WandSlot wandSlot)
    {
        UpdateCurrency();

        if (spellSlot == null || spellSlot.m_spell == null)
        {
            NullInfo();
            return;
        }

        SpellBase spell = spellSlot.m_spell;
        bool locked = !GameControl.UnlockedSpells.Contains(spell.Type);

        WriteInfo(locked,
                  spell.Name,
                  spell.Description,
                  spell.SpellManaCost,
                  spell.SpellDamage,
                  ProgressionController.GetCostOfNextSpell().ToString());

        if (locked && m_buyBtn != null)
        {
            m_buyBtn.CurrentSpell = spell.Type;
        }
    }

    /// <summary>
    /// An already unlocked wand clears the screen instead. A locked wand is written as locked, and
    /// the buy button targets the wand with no spell.
    /// </summary>
    public void ShowWandInfo(WandTypes wand, params string[] wandInfo)
    {
        if (GameControl.UnlockedWands.Contains(wand))
        {
            NullInfo();
            return;
        }

        UpdateCurrency();
        WriteInfo(true, wandInfo);

        if (m_buyBtn != null)
        {
            m_buyBtn.CurrentSpell = Spells.None;
            m_buyBtn.CurrentWand = wand;
        }
    }

    /// <summary>
    /// Clears every info text and hides the info object, then picks a texture. It uses screenIndex
    /// when positive, otherwise the platform type's value plus 3 while spell select is active,
    /// otherwise 2. Example: with spell select active and a platform type of value 1, texture 4 is
    /// used. The texture changes only when it differs from the current one, and the sound then
    /// plays only while spell select is active.
    /// </summary>
    public void NullInfo(int screenIndex = 0)
    {
        if (m_projectorInfo == null || m_projectorInfo.Length == 0)
        {
            return;
        }

        for (int i = 0; i < m_projectorInfo.Length; ++i)
        {
            m_projectorInfo[i].Text = string.Empty;
        }

        if (m_infoObj.activeSelf)
        {
            SetActive(false);
        }

        Texture screen = m_screens[screenIndex > 0 ? screenIndex : MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive ? (int)GameControl.Platform.Type + 3 : 2];
        if (m_screen != null && m_screen.material.mainTexture != screen)
        {
            m_screen.material.mainTexture = screen;

            if (MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive)
            {
                PlayProjectorSfx();
            }
        }
    }

    /// <summary>
    /// Returns early when the description matches the one already shown, so a repeated call changes
    /// nothing. A description longer than one character selects the spell layout (texture 0,
    /// positions index 0). Otherwise the wand layout is used (texture 1, index 1), and the
    /// description becomes a sentence naming info[0]. info needs at least as many entries as
    /// m_projectorInfo.
    /// </summary>
    public void WriteInfo(bool spellLocked, params string[] info)
    {
        if (m_screen == null || m_projectorInfo == null || m_projectorInfo.Length == 0 || m_projectorInfo[1].Text == info[1])
        {
            return;
        }

        bool spellIsOption = info[1].Length > 1;

        if (!m_infoObj.activeSelf || m_spellInfoObj.activeSelf != spellIsOption)
        {
            SetActive(true, spellIsOption);

            m_screen.material.mainTexture = m_screens[spellIsOption ? 0 : 1];
        }

        if (!spellIsOption)
        {
            info[1] = string.Format("Unlocks the {0} wand.\nEquip wands with different relics and bring them with you to the beyond.\nYou can change between wands during warmup.", info[0]);
        }

        if (m_buyParent != null)
        {
            m_buyParent.localPosition = m_buyParentPositions[spellIsOption ? 0 : 1];
        }

        if (m_currencyParent)
        {
            m_currencyParent.localPosition = m_currencyParentPositions[spellIsOption ? 0 : 1];
        }
        
        bool newSpell = false;

        for (int i = 0; i < m_projectorInfo.Length; ++i)
        {
            if (info[i] == null || string.IsNullOrEmpty(info[i]))
            {
                m_projectorInfo[i].Text = string.Empty;
                continue;
            }

            // A name that differs from the one on screen marks a new item, and the projector sound
            // then plays once after the loop.
            if (m_projectorInfo[0].Text != info[0])
            {
                newSpell = true;
            }

            // Entries 2 and 3 may carry a "/s" marker. The marker switches on the matching
            // m_secDisplays element and is removed from the text, so "12/s" shows "12" with that
            // display on.
            if (i == 2 || i == 3)
            {
                bool secActive = info[i].Contains("/s");
                string trimmed = info[i].Replace("/s", string.Empty);
                m_secDisplays[i - 2].gameObject.SetActive(secActive);
                m_projectorInfo[i].Text = trimmed;
            }
            else if (i == m_projectorInfo.Length - 1 && m_buyBtn != null && m_buyWarning != null)
            {
                // An unparsable price leaves currentCost at 0, which counts as affordable. Locked
                // and affordable gives m_buyColors[0] and enables buying. Locked but too costly
                // gives m_buyColors[1] and shows the warning. Not locked gives the font colour and
                // "Owned" at the small size.
                int currentCost = 0;
                int.TryParse(info[i], out currentCost);

                bool affordable = currentCost <= GameControl.RelicDust;

                BuyInfoRenderer.sharedMaterial.SetColor(COLOR_PROPERTY, !spellLocked ? m_fontColor : affordable ? m_buyColors[0] : m_buyColors[1]);

                m_buyBtn.SetEnabled(affordable && spellLocked);

                m_buyWarning.gameObject.SetActive(spellLocked && !affordable);

                m_projectorInfo[i].Size = spellLocked ? OWNED_SIZE_BIG : OWNED_SIZE_SMALL;
                m_projectorInfo[i].Text = spellLocked ? info[i] : OWNED;
            }
            else
            {
                m_projectorInfo[i].Text = info[i];
            }
        }

        if (newSpell)
        {
            PlayProjectorSfx();
        }
    }

    private void PlayProjectorSfx()
    {
        // Relies on SoundManager.Instance being a SoundManager_Crib, whose projector audio source
        // sets where the sound plays.
        SoundManager.Instance.PlayLocalSoundAtPoint("menu_click02", .5f, ((SoundManager.Instance as SoundManager_Crib).m_projAudioSource).transform.position);
    }
}

/*
 * Shows workshop details for the spell picked in the spell selection UI, or a wand unlock message,
 * and otherwise a tutorial image chosen by platform and aim input. While enabled it listens to
 * SpellSelectUI and PlayerAim events. OnShowInfo sends a slot into WriteInfo, which switches the
 * renderer to the info texture and fills name, description, cost, damage and price through small
 * setters. ClearInformation empties those fields, hides the panel and picks a tutorial texture
 * instead. The last locked spell shown is kept so that UnlockSpell can buy it, and the token count
 * is read again on each show or unlock.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.WandsInput;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Workshop
{
    public class UI_ProjectorScreen : MonoSingleton<UI_ProjectorScreen>
    {
        /// <summary>
        /// Index 0 colours normal or affordable text and index 1 colours a price the player cannot
        /// afford, so at least two entries are needed.
        /// </summary>
        [HeaderAttribute("Screen")]
        [SerializeField]
        private Color[] m_fontColors;
        [SerializeField]
        private Renderer m_screen;
        [SerializeField]
        private Texture[] m_screens;
        [SerializeField]
        private GameObject[] m_tutorialTextObjs;

        [HeaderAttribute("Info")]
        [SerializeField]
        private LocalizationParamsManager m_screenParamsManager;
        [SerializeField]
        private Transform m_currencyParent;
        [SerializeField]
        private TextMeshPro m_currency;
        [SerializeField]
        private Localize m_spellName;
        [SerializeField]
        private Localize m_spellDescription;
        [SerializeField]
        private TextMeshPro m_spellCastCost;
        [SerializeField]
        private TextMeshPro m_spellDamage;
        [SerializeField]
        private GameObject m_owned;
        [SerializeField]
        private TextMeshPro m_unlockCost;
        /// <summary>
        /// Entry 0 goes with the cast cost and entry 1 with the damage, each shown only when its
        /// value carries a "/s" suffix.
        /// </summary>
        [SerializeField]
        private TextMeshPro[] m_secDisplays;

        [HeaderAttribute("Buy")]
        [SerializeField]
        private Transform m_buyParent;
        [SerializeField]
        private GameObject m_buyBtn;
        [SerializeField]
        private TextMeshPro m_buyWarning;

        [SerializeField]
        private GameObject m_unlockRelicEffect;

        public GameObject m_infoObj;
        public GameObject m_spellInfoObj;

        /// <summary>
        /// Localization term put in the description when WriteInfo is called for something that is
        /// not a spell.
        /// </summary>
        readonly string WandUnlockTerm = "Workshop/Projector/WandUnlockMessage";

        /// <summary>
        /// Each array holds two local positions filled in Start, with index 0 used for the spell
        /// layout.
        /// </summary>
        private Vector3[] m_buyParentPositions;
        private Vector3[] m_currencyParentPositions;

        /// <summary>
        /// Set only when a locked spell is shown, and never reset by ClearInformation or
        /// OnSpellUnlock, so UnlockSpell acts on the last locked spell that was displayed.
        /// </summary>
        private Spell m_currentSpell = Spell.None;

        public GameObject UnlockRelicEffect{ get{ return m_unlockRelicEffect; } }

        void OnEnable ()
        {
            // Subscriptions here are matched by removals in OnDisable, so a disabled screen gets
            // no selection or input events.
            SpellSelectUI.onShowInfo += OnShowInfo;
            SpellSelectUI.onSpellUnlock += OnSpellUnlock;

            PlayerAim.OnInputChanged += OnInputChanged;
        }

        void OnDisable()
        {
            SpellSelectUI.onShowInfo -= OnShowInfo;
            SpellSelectUI.onSpellUnlock -= OnSpellUnlock;

            PlayerAim.OnInputChanged -= OnInputChanged;
        }

        // Use this for initialization
        void Start ()
        {
            if (m_infoObj == null)
            {
                // Falls back to the first child when no info object was assigned.
                m_infoObj = transform.GetChild(0).gameObject;
            }

            // set positions
            m_buyParentPositions = new Vector3[2] { new Vector3(0.285f, -0.2f, 0.0f), new Vector3(0.185f, -0.2f, 0.0f) };
            m_currencyParentPositions = new Vector3[2] { new Vector3(0.1f, -0.2f, 0.0f), new Vector3(-0.185f, -0.2f, 0.0f) };
        }

        /// <summary>
        /// A visible spell name means spell details are on screen and are kept. Otherwise the
        /// tutorial is chosen again, so its image follows the new aim input.
        /// </summary>
        void OnInputChanged(AimInput aimInput, WandInput wandInput)
        {
            if (m_spellName.gameObject.activeSelf)
            {
                return;
            }

            ClearInformation();
        }

        public void SetActive(bool enable, bool spell = false)
        {
            m_infoObj.SetActive(enable);
            m_spellInfoObj.SetActive(spell);
            // The buy button is always hidden here, and SetOwned turns it back on later in
            // WriteInfo when a purchase is possible.
            m_buyBtn.SetActive(false);

            if (enable)
            {
                UpdateCurrency();
            }
        }

        void UpdateCurrency()
        {
            if (m_currency == null)
            {
                return;
            }

            // The token count is read fresh from the player each time, so the display follows
            // purchases.
            int tokens = GameControl.Instance.Player.GetSpellTokens();

            // update currency
            m_currency.text = tokens.ToString();
        }

        /// <summary>
        /// After a purchase this hides the buy button, shows the owned marker and resets the price
        /// to the normal colour. A null spell slot clears the screen instead.
        /// </summary>
        public void OnSpellUnlock(SpellSlot spellSlot, WandSlot wandSlot)
        {
            UpdateCurrency();

            m_buyBtn.SetActive( false );

            if (m_owned != null)
            {
                m_owned.SetActive(true);
            }

            if (m_unlockCost != null)
            {
                m_unlockCost.color = m_fontColors[0];
            }

            if (spellSlot == null)
            {
                ClearInformation();
            }
        }

        public void OnShowInfo(SpellSlot spellSlot, WandSlot wandSlot)
        {
            UpdateCurrency();

            if (spellSlot == null || spellSlot.m_spell == null)
            {
                // generalize as unknown spell
                ClearInformation();
                return;
            }

            SpellBase newSpell = spellSlot.m_spell;
            // A spell counts as locked when its type is missing from the player's unlocked spells.
            bool lockedSpell = !GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells.Contains(newSpell.Type);

            // The price is passed as the string "1", which SetOwned parses, so every spell costs
            // one token and is affordable whenever the player holds at least one.
            WriteInfo(lockedSpell, true, newSpell.NameTerm, newSpell.DescriptionTerm, newSpell.CastCost, newSpell.SpellDamage, "1");

            // only assign to unlockable spells
            if (lockedSpell)
            {
                m_currentSpell = newSpell.Type;
            }
        }

        /// <summary>
        /// Does nothing until a locked spell has been shown. It then plays the unlock sound, buys
        /// the spell through GameControl and passes the same spell to SpellSelectUI.
        /// </summary>
        public void UnlockSpell()
        {
            if (m_currentSpell == Spell.None)
            {
                return;
            }

            PunSingleton<SoundManager>.Instance.PlayLocalSound("relic_unlock");

            // unlock spell on device
            GameControl.Instance.BuySpell(m_currentSpell);

            // unlock spell request
            MonoSingleton<SpellSelectUI>.Instance.UnlockSpell(m_currentSpell);
        }

        void SetName(string term)
        {
            if (m_spellName == null)
            {
                return;
            }

            // A null or empty term hides the name, and OnInputChanged reads that visibility to
            // tell whether details are showing.
            m_spellName.gameObject.SetActive(!string.IsNullOrEmpty(term));
            m_spellName.SetTerm(term);
        }

        void SetDescription(string term)
        {
            if (m_spellDescription != null)
            {
                m_spellDescription.SetTerm(term);
            }
        }

        void SetCastCost(string castCost)
        {
            if ( m_spellCastCost != null )
            {
                // A value such as "5/s" shows the per-second marker and displays "5". An empty
                // string hides the marker and clears the text.
                m_secDisplays[0].gameObject.SetActive(castCost.Contains("/s"));
                m_spellCastCost.text = castCost.Replace("/s", string.Empty);
            }
        }

        void SetDamage(string spellDamage)
        {
            if (m_spellDamage != null)
            {
                m_secDisplays[1].gameObject.SetActive(spellDamage.Contains("/s"));
                m_spellDamage.text = spellDamage.Replace("/s", string.Empty);
            }
        }

        /// <summary>
        /// A numeric price turns on the buy controls. An empty price hides the button and warning
        /// and clears the text, leaving the owned marker and colour as they were. Any other text
        /// shows "N/A".
        /// </summary>
        void SetOwned(string spellCost, bool spellLocked = false)
        {
            if (m_unlockCost == null || m_buyWarning == null || m_buyBtn == null)
            {
                return;
            }

            int tmpVal = 0;
            if (int.TryParse(spellCost, out tmpVal))
            {
                // For example, a locked spell costing "1" with 0 tokens is not affordable, so the
                // price and warning take colour index 1, the warning shows and the button stays
                // hidden.
                bool canAfford = (tmpVal <= GameControl.Instance.Player.GetSpellTokens());
                m_unlockCost.color      = spellLocked ? (canAfford ? m_fontColors[0] : m_fontColors[1]) : m_fontColors[0];
                m_buyWarning.color      = spellLocked ? (canAfford ? m_fontColors[0] : m_fontColors[1]) : m_fontColors[0];

                // control buy button
                m_buyBtn.SetActive(canAfford && spellLocked);
                m_buyWarning.gameObject.SetActive(spellLocked && !canAfford);

                // enable / disable
                m_owned.SetActive(!spellLocked);
                m_unlockCost.gameObject.SetActive(spellLocked);

                m_unlockCost.text = spellCost;

                m_owned.SetActive(!spellLocked);
                m_unlockCost.gameObject.SetActive(spellLocked);
            }
            else if(string.IsNullOrEmpty(spellCost))
            {
                m_buyBtn.SetActive(false);
                m_buyWarning.gameObject.SetActive(false);
                m_unlockCost.text = string.Empty;
            }
            else
            {
                m_unlockCost.color      = m_fontColors[0];
                m_buyBtn.SetActive(false);
                m_buyWarning.gameObject.SetActive(false);
                m_unlockCost.text = "N/A";
            }
        }

        public void ClearInformation()
        {
            // Empty inputs make every field take its blank state, which leaves the buy button and
            // warning hidden.
            SetName(null);
            SetDescription(null);
            SetCastCost(string.Empty);
            SetDamage(string.Empty);
            SetOwned(string.Empty);

            if (m_infoObj.activeSelf)
            {
                SetActive(false);
            }

            // select the tutorial text to display
            int tutorialIdx = 1;
            if (MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive)
            {
                switch (GameControl.Instance.Platform.Type)
                {
                    case PlatformType.GearVr:
                        // GearVr shows image 2 for head aiming and image 3 for any other input.
                        tutorialIdx = GameControl.Instance.GetInputAim() == AimInput.Head ? 2 : 3;
                        break;
                
                    case PlatformType.Daydream:
                        tutorialIdx = 4;
                        break;

                    case PlatformType.Pico:
                        tutorialIdx = 5;
                        break;

                    case PlatformType.Rift:
                        // Rift maps left hand to 6, right hand to 7 and head to 8, and keeps 1 for
                        // anything else.
                        tutorialIdx = GameControl.Instance.GetInputAim() == AimInput.LHand 
                            ? 6 
                            : (GameControl.Instance.GetInputAim() == AimInput.RHand 
                                ? 7 
                                : (GameControl.Instance.GetInputAim() == AimInput.Head 
                                    ? 8 
                                    : tutorialIdx));

                        break;

                    case PlatformType.Steam:
                    case PlatformType.Viveport:

                        switch (GameControl.Instance.GetInputAim())
                        {
                            case AimInput.Head:
                                tutorialIdx = 8;
                                break;

                            case AimInput.LHand:
                                // Hand aiming shows the matching hand image, 6 or 7, only with a
                                // ViveTouchInput controller, and image 9 for any other controller.
                                tutorialIdx = (GameControl.Instance.Platform as VivePlatform).InputController is ViveTouchInput
                                    ? 6
                                    : 9;
                                break;

                            case AimInput.RHand:
                                tutorialIdx = (GameControl.Instance.Platform as VivePlatform).InputController is ViveTouchInput
                                    ? 7
                                    : 9;
                                break;
                        }

                        break;
                }
            }

            if (m_tutorialTextObjs != null && m_tutorialTextObjs.Length > 1)
            {
                m_tutorialTextObjs[0].SetActive(tutorialIdx == 1);
                m_tutorialTextObjs[1].SetActive(tutorialIdx > 1);
            }

            // Keeps the index inside the array. For example, with five textures, index 8 becomes
            // 4.
            tutorialIdx = Mathf.Clamp(tutorialIdx, 0, m_screens.Length - 1);

            // assign the correct information screen
            Texture newScreen = m_screens[tutorialIdx];
            // The texture is swapped and the click played only when the image actually changes, so
            // repeated clears do not repeat the sound.
            if (m_screen != null && m_screen.material.mainTexture != newScreen)
            {
                m_screen.material.mainTexture = newScreen;

                if (MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive)
                {
                    PlayProjectorSfx();
                }
            }
        }

        /// <summary>
        /// Returns early when there is no screen renderer. The panel is switched on, and the
        /// renderer reset to the info texture, only when the panel is hidden or the spell and
        /// non-spell mode differs, so repeated spell selections keep the current setup.
        /// </summary>
        public void WriteInfo(bool spellLocked, bool isSpell, string nameTerm, string descriptionTerm, string castCost, string damage, string spellCost)
        {
            if (m_screen == null)
            {
                return;
            }

            if (!m_infoObj.activeSelf || m_spellInfoObj.activeSelf != isSpell)
            {
                SetActive(true, isSpell);
                m_screen.material.mainTexture = m_screens[0];
            }

            if (m_tutorialTextObjs != null && m_tutorialTextObjs.Length > 1)
            {
                // Tutorial captions stay hidden while details are shown.
                m_tutorialTextObjs[0].SetActive(false);
                m_tutorialTextObjs[1].SetActive(false);
            }

            if (isSpell)
            {
                SetName(nameTerm);
                SetDescription(descriptionTerm);
                SetCastCost(castCost);
                SetDamage(damage);
                // The price and lock state decide whether the buy button, warning, cost or owned
                // marker appear.
                SetOwned(spellCost, spellLocked);

                // update buy parent positions
                m_buyParent.localPosition = m_buyParentPositions[isSpell ? 0 : 1];

                // update currency parent positions
                m_currencyParent.localPosition = m_currencyParentPositions[isSpell ? 0 : 1];
            }
            else
            {
                // clear out spell-only display
                SetName(null);
                // Only the name and description change here, so cost, damage and price keep
                // whatever they showed before.
                SetDescription(WandUnlockTerm);
            }

            // The click plays on every write, unlike ClearInformation, which plays it only when
            // the image changes.
            PlayProjectorSfx();
        }

        void PlayProjectorSfx()
        {
            // The sound plays at the position of the projector audio source held by the crib sound
            // manager.
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click02", 0.5f, ((SoundManager.Instance as SoundManager_Crib).m_projAudioSource).transform.position);
        }
    }
}

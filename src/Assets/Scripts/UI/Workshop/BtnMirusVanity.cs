/*
 * Button on the mirror's vanity pages that equips or buys the outfit, mask or wand currently
 * shown, or opens the outfit page from the Character entry. Both primary interaction and the
 * secondary trigger clear the mirror message and go to InteractNormal. While the button is looked
 * at, a numeric label is replaced by the localized Buy text and the number is kept in m_tempCost
 * for LookExit to restore. ChangeType and UpdateItemInfo retarget the button and refresh its label
 * and tooltip.
 */
using System;
using Assets.Scripts.Enums;
using Assets.Scripts.WandsInput;
using I2.Loc;
using UnityEngine;

namespace Assets.Scripts.UI.Workshop
{
    public class BtnMirusVanity : InteractBtn
    {
        #region Properties
        [Header("Vanity Options")]

        public MirusMenuType m_btnType;
        #endregion

        #region Private Variables
        /// <summary>
        /// Price parsed from the label on look-enter; 0 means nothing needs restoring.
        /// </summary>
        private int m_tempCost;
        #endregion

        #region Behaviors
        protected override void OnEnable()
        {
            base.OnEnable();
            // Each enable starts with an empty, hidden tooltip.
            SetTooltip(string.Empty, false);
        }
        #endregion

        #region Overrides
        protected override void Interact()
        {
            if (!m_enabled)
                return;

            base.Interact();
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);
            InteractNormal();
        }

        protected override void Interact(InputButtons inputBtn)
        {
            // Only the secondary trigger button counts; any other input is ignored.
            if (!m_enabled || inputBtn != InputButtons.SecTrigBtn)
                return;

            base.Interact(inputBtn);
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);
            InteractNormal();
        }

        protected override void LookEnter()
        {
            // Highlight text on mouse over
            if (!m_enabled || m_textColors == null || m_textColors.Length < 3 || _isHighlighted)
                return;

            _isHighlighted = true;
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click02", 1f, transform.position);
            SetColor(m_textColors[1]);

            // A label of "250" stores 250 and shows Buy; a non-numeric label such as Equip is left
            // unchanged.
            if (int.TryParse(m_text.text, out m_tempCost))
                SetText(ScriptLocalization.Workshop_Projector.Buy);
        }

        protected override void LookExit()
        {
            // Remove highlight when mouse exits
            if (!m_enabled || m_textColors == null || m_textColors.Length < 3)
                return;

            _isHighlighted = false;
            SetColor(m_textColors[0]);

            if (m_tempCost > 0)
            {
                SetText(m_tempCost.ToString());
                m_tempCost = 0;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// An owned item is equipped through the matching save call. An unowned one is bought only
        /// when virtual currency is at least its cost, after which the label and tooltip are
        /// refreshed; with too little currency nothing happens. Outfit and mask use the item
        /// VanitySystem is showing, while the wand uses Player.Wand. Any other type throws.
        /// </summary>
        private void InteractNormal()
        {
            switch (m_btnType)
            {
                case MirusMenuType.Character:
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.CharacterOutfit);
                    break;
                case MirusMenuType.CharacterOutfit:
                    {
                        OutfitType outfitType = MonoSingleton<UI_Mirus>.Instance.VanitySystem.CurrentOutfit;

                        if (GameControl.Instance.Player.Data.UnlockedData.UnlockedOutfits.Contains(outfitType))
                            MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveOutfitSelection(false);
                        else if (GameControl.Instance.Player.Data.VirtualCurrency >= GameControl.Instance.Platform.GetOutfitObjects()[outfitType].Cost)
                        {
                            GameControl.Instance.Player.BuyOutfit(outfitType);
                            UpdateItemInfo(GameControl.Instance.Platform.GetOutfitObjects()[outfitType], true);
                        }
                    }
                    break;
                case MirusMenuType.CharacterMask:
                    {
                        MaskType maskType = MonoSingleton<UI_Mirus>.Instance.VanitySystem.CurrentMask;

                        if (GameControl.Instance.Player.Data.UnlockedData.UnlockedMasks.Contains(maskType))
                            MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveMaskSelection(false);
                        else
                        {
                            var mask = GameControl.Instance.Platform.GetMaskObjects()[maskType];

                            if (GameControl.Instance.Player.Data.VirtualCurrency >= mask.Cost)
                            {
                                GameControl.Instance.Player.BuyMask(maskType);
                                UpdateItemInfo(mask, true);
                            }
                        }
                    }
                    break;
                case MirusMenuType.CharacterWand:
                    {
                        var wandType = GameControl.Instance.Player.Wand;

                        if (GameControl.Instance.Player.Data.UnlockedData.UnlockedWands.Contains(wandType))
                            MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveWandSelection();
                        else
                        {
                            var wand = GameControl.Instance.Platform.GetWandObjects()[wandType];

                            if (GameControl.Instance.Player.Data.VirtualCurrency >= wand.Cost)
                            {
                                GameControl.Instance.Player.BuyWand(wandType);
                                // The wand's label shows Equip only if the purchase actually added
                                // it to the unlocked wands.
                                UpdateItemInfo(wand, GameControl.Instance.Player.Data.UnlockedData.UnlockedWands.Contains(wandType));
                            }
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
        #region Public Functions
        public void ChangeType(MirusMenuType btnType, bool writeStatus)
        {
            m_btnType = btnType;
            // With writeStatus false the label is blanked; otherwise it shows the type name passed
            // through SplitCamelCase.
            SetText(writeStatus ? m_btnType.ToString().SplitCamelCase() : string.Empty);
            SetTooltip(string.Empty, false);
        }

        /// <summary>
        /// The tooltip shows the localized item name, and the label shows Equip when unlocked or
        /// the cost otherwise. Unlocking resets m_tempCost, so a later LookExit will not put the
        /// price back.
        /// </summary>
        public void UpdateItemInfo(Assets.Scripts.Vanity.VanityObject vanityObj, bool unlocked)
        {
            SetTooltip(ScriptLocalization.Get(vanityObj.Name));
            SetText(unlocked ? ScriptLocalization.Workshop_Mirus.Equip : vanityObj.Cost.ToString());
            if (unlocked) m_tempCost = 0;
        }
        #endregion
    }
}

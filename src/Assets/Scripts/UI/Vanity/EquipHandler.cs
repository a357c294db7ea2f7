/*
 * Drives the name, tooltip, button icon and currency readout of a vanity panel where outfits,
 * masks and wands are equipped or bought. UpdateItemInfo fills the fields for the selected item;
 * for a locked item the tooltip holds its price, which OnLookEnter and OnLookExit swap with a
 * localized Buy label and a negative cost preview, keeping the number in m_tempCost. The
 * EquipOrBuy methods read the current selection from UI_Mirus's VanitySystem and either save the
 * selection or buy the item, and TransferCurrency then counts the shown balance down with iTween
 * while interactable buttons are disabled.
 */
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Vanity;
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Vanity
{
    public class EquipHandler : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_itemGroupName;

        [SerializeField]
        private TextMeshProUGUI m_itemName;

        [SerializeField]
        private TextMeshProUGUI m_tooltip;

        [SerializeField]
        private TextMeshProUGUI m_currency;

        [SerializeField]
        private TextMeshProUGUI m_currencyIncrease;

        [SerializeField]
        private Image m_equipBtnImage;

        [SerializeField]
        private Sprite[] m_equipIcons;

        /// <summary>
        /// Price taken from the tooltip while it shows Buy; 0 means there is no price to write back
        /// on look exit.
        /// </summary>
        private int m_tempCost;

        /// <summary>
        /// Balance as displayed: read from player data in OnEnable, then changed only by
        /// TickCurrency during purchase animations.
        /// </summary>
        private int m_playerVirtualCurrency;

        private string m_prevGroupName;

        private void OnEnable()
        {
            this.m_playerVirtualCurrency = ((GameControl.Instance.Player != null) ? GameControl.Instance.Player.Data.VirtualCurrency : 0);
            this.m_currency.text = this.m_playerVirtualCurrency.ToString();
            this.m_currencyIncrease.text = string.Empty;
            this.EmptyText();
        }

        private void EmptyText()
        {
            if (this.m_itemGroupName != null)
            {
                this.m_itemGroupName.text = string.Empty;
            }

            if (this.m_itemName != null)
            {
                this.m_itemName.text = string.Empty;
            }

            if (this.m_tooltip != null)
            {
                this.m_tooltip.text = string.Empty;
            }
        }

        public void OnLookEnter()
        {
            // Only a numeric tooltip, meaning a locked item's price, parses; Equip and Equipped
            // labels fail and TryParse leaves m_tempCost at 0.
            if (int.TryParse(this.m_tooltip.text, out this.m_tempCost))
            {
                this.m_tooltip.text = ScriptLocalization.Workshop_Projector.Buy;
                this.m_currencyIncrease.text = $"-{this.m_tempCost}";
            }

            this.m_tooltip.gameObject.SetActive(true);
        }

        public void OnLookExit()
        {
            bool hasNoCost = this.m_tempCost == 0;
            this.m_currencyIncrease.text = string.Empty;
            if (!hasNoCost)
            {
                // Writing the number back lets the next OnLookEnter parse the price again.
                this.m_tooltip.text = this.m_tempCost.ToString();
                this.m_tempCost = 0;
            }

            this.m_tooltip.gameObject.SetActive(false);
        }

        public void UpdateItemInfo(string groupName, VanityObject vanityObj, bool unlocked, bool equipped)
        {
            this.FadeGroupName(groupName);
            if (this.m_itemName != null)
            {
                this.m_itemName.text = ScriptLocalization.Get(vanityObj.Name);
                // The rarity's integer value indexes Colors.RarityColors.
                this.m_itemName.color = Colors.RarityColors[(int)vanityObj.Rarity];
            }

            if (this.m_tooltip != null)
            {
                if (equipped)
                {
                    this.m_tooltip.text = ScriptLocalization.Workshop_Mirus.Equipped;
                }
                else if (unlocked)
                {
                    this.m_tooltip.text = ScriptLocalization.Workshop_Mirus.Equip;
                }
                else
                {
                    this.m_tooltip.text = vanityObj.Cost.ToString();
                }
            }

            // Clearing m_tempCost after an unlock keeps a later OnLookExit from writing the old
            // price over the Equip or Equipped label.
            if (unlocked)
            {
                this.m_tempCost = 0;
            }

            if (this.m_equipBtnImage != null)
            {
                // Icon index 0 is unlocked but not equipped, 1 is equipped and 2 is locked, so
                // m_equipIcons needs at least three sprites.
                this.m_equipBtnImage.sprite = this.m_equipIcons[(!unlocked) ? 2 : (equipped ? 1 : 0)];
            }
        }

        private void FadeGroupName(string name)
        {
            // An unchanged group name returns early so browsing within one group does not restart
            // the fade.
            if (this.m_itemGroupName == null || this.m_itemGroupName.text == name)
            {
                return;
            }

            this.m_itemGroupName.text = name;
            this.m_itemGroupName.color = Colors.RarityColors[0];
            // StopCoroutine with a string only stops coroutines started with the same string,
            // which is why FadeColor is also started by name.
            base.StopCoroutine("FadeColor");
            base.StartCoroutine("FadeColor");
        }

        /// <summary>
        /// Keeps the group name visible for two seconds, then fades it to clear over half a second,
        /// since time advances by deltaTime / 0.5.
        /// </summary>
        private IEnumerator FadeColor()
        {
            WaitForSeconds wait = new WaitForSeconds(2f);
            yield return wait;

            Color startColor = m_itemGroupName.color;
            Color endColor = Color.clear;
            float time = 0f;
            while (time < 1f)
            {
                time += Time.deltaTime / 0.5f;
                m_itemGroupName.color = Color.Lerp(startColor, endColor, time);
                yield return null;
            }
        }

        /// <summary>
        /// An owned outfit is saved as the selection and shown equipped. Otherwise it is bought
        /// only when its cost is non-negative and the player's currency covers it, and is then
        /// shown unlocked but not equipped. If neither holds, nothing changes.
        /// </summary>
        public void EquipOrBuyOutfit()
        {
            Enums.OutfitType currentOutfit = MonoSingleton<UI_Mirus>.Instance.VanitySystem.CurrentOutfit;
            VanityObject vanityObject = GameControl.Instance.Platform.GetOutfitObjects()[currentOutfit];
            string text = ScriptLocalization.Get(vanityObject.Name);
            if (GameControl.Instance.Player.Data.UnlockedData.UnlockedOutfits.Contains(currentOutfit))
            {
                MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveOutfitSelection();
                this.UpdateItemInfo(text, vanityObject, true, true);
            }
            else if (vanityObject.Cost >= 0 && GameControl.Instance.Player.Data.VirtualCurrency >= vanityObject.Cost)
            {
                GameControl.Instance.Player.BuyOutfit(currentOutfit, true);
                this.UpdateItemInfo(text, vanityObject, true, false);
                this.TransferCurrency(vanityObject.Cost);
            }
        }

        public void EquipOrBuyMask()
        {
            Enums.MaskType currentMask = MonoSingleton<UI_Mirus>.Instance.VanitySystem.CurrentMask;
            VanityObject vanityObject = GameControl.Instance.Platform.GetMaskObjects()[currentMask];
            string text = ScriptLocalization.Get(vanityObject.Name);
            if (GameControl.Instance.Player.Data.UnlockedData.UnlockedMasks.Contains(currentMask))
            {
                MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveMaskSelection();
                this.UpdateItemInfo(text, vanityObject, true, true);
            }
            else if (vanityObject.Cost >= 0 && GameControl.Instance.Player.Data.VirtualCurrency >= vanityObject.Cost)
            {
                GameControl.Instance.Player.BuyMask(currentMask, true);
                this.UpdateItemInfo(text, vanityObject, true, false);
                this.TransferCurrency(vanityObject.Cost);
            }
        }

        /// <summary>
        /// Works like the outfit path without the non-negative cost check; the empty group name
        /// blanks the group label through FadeGroupName.
        /// </summary>
        public void EquipOrBuyWand()
        {
            Enums.WandType currentWand = MonoSingleton<UI_Mirus>.Instance.VanitySystem.CurrentWand;
            if (GameControl.Instance.Player.Data.UnlockedData.UnlockedWands.Contains(currentWand))
            {
                MonoSingleton<UI_Mirus>.Instance.VanitySystem.SaveWandSelection();
                this.UpdateItemInfo(string.Empty, GameControl.Instance.Platform.GetWandObjects()[currentWand], true, true);
            }
            else if (GameControl.Instance.Player.Data.VirtualCurrency >= GameControl.Instance.Platform.GetWandObjects()[currentWand].Cost)
            {
                VanityObject vanityObject = GameControl.Instance.Platform.GetWandObjects()[currentWand];
                GameControl.Instance.Player.BuyWand(currentWand, true);
                this.UpdateItemInfo(string.Empty, vanityObject, true, false);
                this.TransferCurrency(vanityObject.Cost);
            }
        }

        /// <summary>
        /// Runs two tweens, each after a 0.5 s delay and lasting 0.5 s: the balance from its shown
        /// value down by amount, and the cost preview from amount to 0. Example: balance 1000 and
        /// cost 250 count 1000 → 750 while "-250" counts down and is then cleared. Buttons are
        /// re-enabled only when the balance tween completes.
        /// </summary>
        private void TransferCurrency(int amount)
        {
            InteractObject.SetIObjsActive(typeof(InteractableButton), false);
            iTween.ValueTo(base.gameObject, iTween.Hash(
                "from", m_playerVirtualCurrency,
                "to", m_playerVirtualCurrency - amount,
                "delay", 0.5f,
                "onupdate", "TickCurrency",
                "onupdatetarget", base.gameObject,
                "oncomplete", "CurrencyComplete",
                "oncompletetarget", base.gameObject,
                "time", 0.5f));

            // Shows the full cost at once so it is visible during the tween delay.
            this.TickCost(amount);
            iTween.ValueTo(base.gameObject, iTween.Hash(
            "from", amount,
            "to", 0,
            "delay", 0.5f,
            "onupdate", "TickCost",
            "onupdatetarget", base.gameObject,
            "oncomplete", "CostComplete",
            "oncompletetarget", base.gameObject,
            "time", 0.5f));
        }

        /// <summary>
        /// These four methods are called by name from the iTween hashes in TransferCurrency, so
        /// renaming them breaks the callbacks.
        /// </summary>
        private void TickCurrency(int value)
        {
            m_playerVirtualCurrency = value;
            m_currency.text = value.ToString();
        }

        private void CurrencyComplete()
        {
            InteractObject.SetIObjsActive(typeof(InteractableButton), true);
        }

        private void TickCost(int value)
        {
            m_currencyIncrease.text = $"-{value}";
        }

        private void CostComplete()
        {
            m_currencyIncrease.text = string.Empty;
        }
    }
}

/*
 * Runs the loot-cache opening screen. OpenLootCache takes the player's first available cache,
 * builds it with LootCacheFactory, unpacks it into the player's data, keeps its item list as a
 * queue and starts the vanity roller. When the opening animation ends, LootCacheAnimationCompleted
 * shows the first item; CollectItem animates the current item out and its callback shows the next,
 * so items appear one by one from the front of the list. Once the queue is empty the back button
 * appears and the cache closes.
 */
using UnityEngine;
using TMPro;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.LootCaches;
using Assets.Scripts.UI.Vanity;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.LootCache
{
    public class LootCacheUiHandler : MonoBehaviour
    {
        [SerializeField]
        private VanityRoller m_vanityRoller;

        [SerializeField]
        private Cache m_cache;

        [SerializeField]
        private GameObject m_collectButton;

        [SerializeField]
        private GameObject m_backButton;

        [SerializeField]
        private TextMeshProUGUI m_title;

        [SerializeField]
        private GameObject m_newIcon;

        [SerializeField]
        private TextMeshProUGUI m_currency;

        [SerializeField]
        private TextMeshProUGUI m_currencyIncrease;

        [SerializeField]
        private float m_transferSpeed = 0.5f;

        private System.Collections.Generic.List<ILootCacheItem> m_cacheItems;

        private ILootCacheItem m_activeItem;

        private int m_playerVirtualCurrency;

        private void OnEnable()
        {
            // The balance is read once per enable and afterwards changed only by TickCurrency, so
            // the count-up starts from this value.
            m_playerVirtualCurrency = GameControl.Instance.Player.Data.VirtualCurrency;
            m_currency.text = m_playerVirtualCurrency.ToString();
            m_currencyIncrease.text = string.Empty;
            m_title.text = string.Empty;
            m_newIcon.SetActive(false);
        }

        private void AnimateItem()
        {
            if (m_cacheItems.IsEmpty())
            {
                m_backButton.SetActive(true);
                m_cache.StartCloseAnimation();
                return;
            }

            m_activeItem = m_cacheItems[0];
            PlaySfx(m_activeItem.IsDuplicate);

            m_cacheItems.RemoveAt(0);
            // Items with no name show their worth as the title instead.
            m_title.text = string.IsNullOrEmpty(m_activeItem.Name) ? m_activeItem.GetWorth().ToString() : m_activeItem.Name;
            // The rarity's numeric value indexes Colors.RarityColors, so the enum order must match
            // that array.
            m_title.color = Colors.RarityColors[(int)m_activeItem.Rarity];
            m_newIcon.SetActive(!m_activeItem.IsDuplicate);
            // The collect button only comes back once the item has finished animating in.
            m_cache.AnimateInItem(m_activeItem, () =>
            {
                m_collectButton.SetActive(true);
            });
        }

        private void PlaySfx(bool isDuplicate)
        {
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint($"cache_{(isDuplicate ? "item" : "new_item")}", 1f, transform.position, 1);
        }

        public void OpenLootCache()
        {
            var lootCache = GameControl.Instance.Player.GetFirstAvailableLootCache();
            // With no cache available the call returns before touching the screen or the player.
            if (!lootCache.HasValue)
            {
                return;
            }

            m_backButton.SetActive(false);
            gameObject.SetActive(true);
            LootCaches.LootCache lootCacheObject = LootCacheFactory.Create(lootCache.Value);
            GameControl.Instance.Player.UnpackLootCache(lootCacheObject);
            m_cacheItems = lootCacheObject.Items;

            UI_Mirus.Instance.OnLootCacheOpen();
            m_vanityRoller.OpenCache();
        }

        public void LootCacheAnimationCompleted()
        {
            AnimateItem();
        }

        public void CollectItem()
        {
            if (m_activeItem == null)
            {
                return;
            }

            m_collectButton.SetActive(false);
            // Passing AnimateItem as the completion callback chains to the next queued item, or to
            // closing the cache when none remain.
            m_cache.AnimateOutItem(AnimateItem);
            m_title.text = string.Empty;

            m_newIcon.SetActive(false);
            // Only duplicates pay out; their worth is added to the displayed balance.
            if(m_activeItem.IsDuplicate)
            {
                TransferCurrency(m_activeItem.GetWorth());
            }
        }

        public void Back()
        {
            gameObject.SetActive(false);
            m_vanityRoller.Reset(() =>
            {
                UI_Mirus.Instance.SetMirrorOptionsActive(MirusMenuType.Wardrobe);
            });
        }
        
        private void TransferCurrency(int amount)
        {
            // InteractableButtons stay disabled until CurrencyComplete re-enables them. iTween
            // calls TickCurrency, CurrencyComplete, TickCost and CostComplete by name on this
            // object, so renaming them breaks the count-up. Both tweens wait 0.5 s and run 0.5 s:
            // with balance 100 and amount 25 the balance text counts from 100 to 125 while the
            // increase text counts from +25 down to +0, then clears.
            InteractObject.SetIObjsActive(typeof(InteractableButton), false);
            iTween.ValueTo(gameObject, iTween.Hash("from", m_playerVirtualCurrency, "to", m_playerVirtualCurrency + amount, "delay", 0.5f, "onupdate", "TickCurrency", "onupdatetarget", gameObject, "oncomplete", "CurrencyComplete", "oncompletetarget", gameObject, "time", 0.5f));
            // Shows the full increase straight away so it is visible during the tween delay.
            TickCost(amount);
            iTween.ValueTo(gameObject, iTween.Hash("from", amount, "to", 0, "delay", 0.5f, "onupdate", "TickCost", "onupdatetarget", gameObject, "oncomplete", "CostComplete", "oncompletetarget", gameObject, "time", 0.5f));
        }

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
            m_currencyIncrease.text = $"+{value}";
        }

        private void CostComplete() 
        {
            m_currencyIncrease.text = string.Empty;
        }
    }
}

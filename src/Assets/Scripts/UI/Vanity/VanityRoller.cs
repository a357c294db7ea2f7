/*
 * Shows and hides the character, cache, hollow cache and wand objects of the vanity menu and
 * animates the cache with DOTween when it is opened or reset. Initialize must run before Reset or
 * OpenCache, since it finds the Cache component, records the cache's starting position and fetches
 * the VanityWandHandler. OpenCache moves and shrinks the cache before starting its open animation;
 * Reset moves it back to the recorded position and either restores its scale or hides it when the
 * player has no loot caches left.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.GameplaySystems;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI.Workshop;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI.Vanity
{
    public class VanityRoller : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_characterObject;

        [SerializeField]
        private GameObject m_cacheObject;

        [SerializeField]
        private GameObject m_hollowCacheObject;

        [SerializeField]
        private GameObject m_wandHandlerObject;

        private Cache m_cache;

        private Vector3 m_cacheOriginalPosition;

        /// <summary>
        /// Only stored and exposed through CurrentType here; defaults to Character.
        /// </summary>
        private MirusMenuType m_currentType = MirusMenuType.Character;

        public MirusMenuType CurrentType => this.m_currentType;

        public VanityWandHandler WandHandler
        {
            get;
            private set;
        }

        public void Initialize()
        {
            // Passing true finds the Cache even when its object is inactive.
            this.m_cache = this.m_cacheObject.GetComponentInChildren<Cache>(true);
            this.m_cacheOriginalPosition = this.m_cacheObject.transform.position;
            this.WandHandler = this.m_wandHandlerObject.GetComponent<VanityWandHandler>();
        }

        public void Enable()
        {
            base.gameObject.SetActive(true);
        }

        public void SetSelectedType(MirusMenuType type)
        {
            this.m_currentType = type;
        }

        public void DisableColliders()
        {
        }

        public void EnableCacheCollider()
        {
            // Reset moves the cache back to the position recorded here, so this overrides the one
            // taken in Initialize.
            this.m_cacheOriginalPosition = this.m_cache.transform.position;
        }

        public void EnableCharacterCollider()
        {
        }

        /// <summary>
        /// onCompleted runs after the scale tween in both branches. With loot caches remaining the
        /// cache returns to scale 0.5; otherwise it shrinks to zero, is hidden, and gets scale 0.5
        /// back so it is the right size when shown again. The 0.01 s move is effectively a snap.
        /// </summary>
        public void Reset(System.Action onCompleted)
        {
            this.m_cache.StartCloseAnimation();
            this.m_cacheObject.transform.DOMove(this.m_cacheOriginalPosition, 0.01f, false).SetEase(Ease.Linear);
            if (GameControl.Instance.Player.HasLootCaches())
            {
                this.m_cacheObject.transform.DOScale(Vector3.one * 0.5f, 0.1f).SetEase(Ease.Linear).OnComplete(new TweenCallback(onCompleted.Invoke));
            }
            else
            {
                this.m_cacheObject.transform.DOScale(Vector3.zero, 0.1f).SetEase(Ease.Linear).OnComplete(new TweenCallback(() => {
                    HideCacheObject();
                    this.m_cacheObject.transform.DOScale(Vector3.one * 0.5f, 0.1f).SetEase(Ease.Linear);
                    onCompleted.Invoke();
                }));
            }
        }

        public void OpenCache()
        {
            this.m_characterObject.SetActive(false);
            // Moves the cache 0.35 units along −Z and scales it to 0.25 over half a second; the
            // open animation starts only when the scale tween completes.
            this.m_cacheObject.transform.DOMove(this.m_cacheObject.transform.position + new Vector3(0f, 0f, -0.35f), 0.5f, false).SetEase(Ease.Linear);
            this.m_cacheObject.transform.DOScale(Vector3.one * 0.25f, 0.5f).SetEase(Ease.Linear).OnComplete(new TweenCallback(this.m_cache.StartOpenAnimation));
        }

        public void ShowCacheObject()
        {
            this.m_cacheObject.SetActive(true);
            this.m_hollowCacheObject.SetActive(false);
        }

        public void HideCacheObject(bool allowHollowCacheObject = false)
        {
            this.m_cacheObject.SetActive(false);
            // The hollow cache object is shown only when the caller asks for it; by default both
            // objects end up hidden.
            this.m_hollowCacheObject.SetActive(allowHollowCacheObject);
        }

        public void ShowCharacter()
        {
            this.m_characterObject.SetActive(true);
        }

        public void HideCharacter()
        {
            this.m_characterObject.SetActive(false);
        }

        public void ShowWand()
        {
            this.m_wandHandlerObject.SetActive(true);
        }

        public void HideWand()
        {
            this.m_wandHandlerObject.SetActive(false);
        }
    }
}

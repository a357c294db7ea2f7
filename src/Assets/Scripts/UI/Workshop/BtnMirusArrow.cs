/*
 * Arrow button on the mirror menus that sends each use to one of three scroll handlers, chosen by
 * its serialized index. Each handler acts on the UI_Mirus singleton's current menu type. Direction
 * comes from whether the GameObject's name contains "Right", cached on first read. Index 0 pages
 * level buttons or the friend list, or cycles among the outfit, mask and wand pages. Indices 1 and
 * 2 scroll vanity items and switch which child arrow renderer is visible and tinted.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.WandsInput;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI.Workshop
{
    public class BtnMirusArrow : InteractBtn
    {
        #region Properties
        [Header("Arrow")]

        [SerializeField]
        private int m_btnIndex;


        /// <summary>
        /// When empty, SetArrowSkin fills this from child renderers whose names do not contain
        /// "Plane".
        /// </summary>
        [SerializeField]
        private Renderer[] m_arrows;
        #endregion

        #region Private Variables
        /// <summary>
        /// Nullable, so the name check runs only once; renaming the object afterwards does not
        /// change the direction.
        /// </summary>
        private bool? m_isRightArrow;
        #endregion

        private bool IsRightArrow
        {
            get
            {
                if (!m_isRightArrow.HasValue)
                    m_isRightArrow = gameObject.name.Contains("Right");
                return m_isRightArrow.Value;
            }
        }

        #region Behaviors
        protected override void SetTextColors()
        {
            // Colors in the order default, highlight, inactive.
            m_textColors = new[] {
                Colors.RadialDefault,
                Colors.RadialHighlight,
                Colors.TextInactive
            };
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Tints the "_TintColor" shader property of whichever renderer SetArrowSkin last selected,
        /// not a text color.
        /// </summary>
        public override void SetColor(Color newColor)
        {
            if (m_affectedMesh == null)
                return;

            m_affectedMesh.material.SetColor("_TintColor", newColor);
        }

        protected override void Interact()
        {
            // A disabled arrow ignores input; an enabled one clears the mirror message before
            // scrolling.
            if (!m_enabled)
                return;

            base.Interact();
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);

            switch (m_btnIndex)
            {
                case 0:
                    ScrollFirst();
                    break;
                case 1:
                    ScrollSecond();
                    break;
                case 2:
                    ScrollThird();
                    break;
            }
        }
        #endregion
        #region Helpers
        private void ScrollFirst()
        {
            switch (MonoSingleton<UI_Mirus>.Instance.m_currentMenuType)
            {
                case MirusMenuType.LevelSelect:
                    MonoSingleton<UI_Mirus>.Instance.ToggleLevelButtons(IsRightArrow ? 1 : 0);
                    break;
                case MirusMenuType.MatchSelect:
                    // The friend list moves three entries per press, forward for the right arrow
                    // and back for the left.
                    MonoSingleton<UI_Mirus>.Instance.ScrollFriendList(IsRightArrow ? 3 : -3);
                    break;
                case MirusMenuType.Wardrobe:
                    break;
                case MirusMenuType.Box:
                    break;
                case MirusMenuType.Character:
                    break;
                case MirusMenuType.CharacterOutfit:
                    // The three character pages form a cycle: right goes Outfit, Mask, Wand and
                    // back to Outfit; left runs in reverse.
                    MirusMenuType toggle = IsRightArrow ? MirusMenuType.CharacterMask : MirusMenuType.CharacterWand;
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(toggle);
                    break;
                case MirusMenuType.CharacterMask:
                    toggle = IsRightArrow ? MirusMenuType.CharacterWand : MirusMenuType.CharacterOutfit;
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(toggle);
                    break;
                case MirusMenuType.CharacterWand:
                    toggle = IsRightArrow ? MirusMenuType.CharacterOutfit : MirusMenuType.CharacterMask;
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(toggle);
                    break;
            }
        }

        /// <summary>
        /// Scrolls the main item of the current character page and shows arrow skin 0, 1 or 2 for
        /// outfit, mask or wand.
        /// </summary>
        private void ScrollSecond()
        {
            switch (MonoSingleton<UI_Mirus>.Instance.m_currentMenuType)
            {
                case MirusMenuType.CharacterOutfit:
                    MonoSingleton<UI_Mirus>.Instance.VanitySystem.ScrollCharacter(IsRightArrow);
                    SetArrowSkin(0);
                    break;
                case MirusMenuType.CharacterMask:
                    MonoSingleton<UI_Mirus>.Instance.VanitySystem.ScrollMask(IsRightArrow);
                    SetArrowSkin(1);
                    break;
                case MirusMenuType.CharacterWand:
                    MonoSingleton<UI_Mirus>.Instance.VanitySystem.ScrollWand(IsRightArrow);
                    SetArrowSkin(2);
                    break;
            }
        }

        /// <summary>
        /// Scrolls the outfit variant or mask skin; the wand page has no action here.
        /// </summary>
        private void ScrollThird()
        {
            switch (MonoSingleton<UI_Mirus>.Instance.m_currentMenuType)
            {
                case MirusMenuType.CharacterOutfit:
                    MonoSingleton<UI_Mirus>.Instance.VanitySystem.ScrollOutfit(IsRightArrow);
                    SetArrowSkin(0);
                    break;
                case MirusMenuType.CharacterMask:
                    MonoSingleton<UI_Mirus>.Instance.VanitySystem.ScrollMaskSkin(IsRightArrow);
                    SetArrowSkin(1);
                    break;
                case MirusMenuType.CharacterWand:
                    break;
            }
        }

        /// <summary>
        /// Shows only the child arrow at activeIndex, hides the rest, and makes it the renderer
        /// SetColor tints. An activeIndex outside the array hides all arrows and leaves
        /// m_affectedMesh unchanged.
        /// </summary>
        public void SetArrowSkin(int activeIndex)
        {
            if (m_btnIndex == 0)
                return;

            if (m_arrows == null || m_arrows.Length == 0)
                m_arrows = GetComponentsInChildren<Renderer>().Where(x => !x.name.Contains("Plane")).ToArray();

            for (int i = 0; i < m_arrows.Length; i++)
            {
                m_arrows[i].gameObject.SetActive(i == activeIndex);

                if (i == activeIndex)
                    m_affectedMesh = m_arrows[i];
            }
        }
        #endregion
    }
}

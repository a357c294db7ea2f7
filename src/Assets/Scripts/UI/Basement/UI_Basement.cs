/*
 * Drives the basement UI: a blackboard that shows which controller and controls to use, and the
 * health bars of the dummies. The blackboard is redrawn only when PlayerAim raises OnInputChanged,
 * which this component listens to while it is enabled. The handler picks a controller sprite and a
 * tutorial text object from the current platform, aim source and wand input. For remote
 * controllers it also picks a swipe hint and five lines from ControlsTextHandler. The public bar
 * methods take a dummy index into parallel arrays of canvas groups and fill images.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Platform;
using Assets.Scripts.Utils;
using Assets.Scripts.WandsInput;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Scripts.UI.Basement
{
    public class UI_Basement : MonoSingleton<UI_Basement>
    {
        [Header("Dummy stats")]
        [SerializeField] private CanvasGroup[] m_bars;
        [SerializeField] private Image[] m_hp;
        [Header("Blackboard")]
        [SerializeField] private Image m_mainImg;
        /// <summary>
        /// Indexed by the integer value of ControlType, so the order of this array must follow the
        /// order in which that enum is declared.
        /// </summary>
        [SerializeField] private Sprite[] m_mainControllerSprites;
        [SerializeField] private Image m_swipeImg;
        /// <summary>
        /// Entries 0, 1 and 2 are the swipe hints for the GearVr remote, Daydream and Pico
        /// respectively.
        /// </summary>
        [SerializeField] private Sprite[] m_swipeSprites;
        /// <summary>
        /// Only the entry whose position matches the index chosen in DisplayCorrectControls is left
        /// active.
        /// </summary>
        [SerializeField] private GameObject[] m_tutorialTextObjs;
        /// <summary>
        /// Row i receives entry i of a ControlsTextHandler array, so at most five rows can be
        /// filled.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] m_remoteTextComponents;

        private void OnEnable()
        {
            // PlayerAim.OnInputChanged is static, so the handler has to be removed in OnDisable.
            // Otherwise the event would keep calling into a disabled or destroyed object.
            PlayerAim.OnInputChanged += OnPrimaryUpdated;
        }

        private void OnDisable()
        {
            PlayerAim.OnInputChanged -= OnPrimaryUpdated;
        }
        private void OnPrimaryUpdated(AimInput aimInput, WandInput wandInput)
        {
            DisplayCorrectControls(aimInput, wandInput);
        }
        /// <summary>
        /// Starts from the GearVr remote sprite and tutorial index 1; any platform or aim case not
        /// handled below keeps these defaults. The indices chosen are: 0 for head-aimed GearVr with
        /// point input, 1 for the remote controllers, 2 for Rift Touch, 3 for Xbox (the other
        /// head-aim cases), 4 for the Vive stick and 5 for Vive touch.
        /// </summary>
        private void DisplayCorrectControls(AimInput aimInput, WandInput wandInput)
        {
            ControlType controller = ControlType.GearVrRemote;
            int index = 1;
            switch (GameControl.Instance.Platform.Type)
            {
                case PlatformType.GearVr:
                    // With head aim on GearVr, no remote lines are written and the swipe image is
                    // left as it was.
                    if (aimInput == AimInput.Head)
                    {
                        if(wandInput == WandInput.Point)
                        {
                            controller = ControlType.GearVr;
                            index = 0;
                        }
                        else
                        {
                            index = 3;
                            controller = ControlType.Xbox;
                        }
                    }
                    else
                    {
                        // A null sprite hides the swipe image, so the image only shows in swipe
                        // mode.
                        SetSwipeImage(wandInput == WandInput.Point ? null : m_swipeSprites[0]);

                        // Rows map one to one onto the five-entry arrays. For example, row 4 gets
                        // the Recenter hold line in swipe mode and an empty string in point mode.
                        for (int i = 0; i < m_remoteTextComponents.Length; i++)
                        {
                            m_remoteTextComponents[i].text = wandInput == WandInput.Point ? ControlsTextHandler.GearVrRemotePoint[i] : ControlsTextHandler.GearVrRemoteSwipe[i];
                        }
                    }
                    break;
                // Daydream and Pico fill the rows the same way as the GearVr remote branch, but
                // they ignore the aim input. They always use their own controller sprite and swipe
                // sprites 1 and 2.
                case PlatformType.Daydream:
                    controller = ControlType.Daydream;
                    SetSwipeImage(wandInput == WandInput.Point ? null : m_swipeSprites[1]);
                    for (int i = 0; i < m_remoteTextComponents.Length; i++)
                    {
                        m_remoteTextComponents[i].text = wandInput == WandInput.Point ? ControlsTextHandler.DaydreamRemotePoint[i] : ControlsTextHandler.DaydreamRemoteSwipe[i];
                    }
                    break;
                case PlatformType.Pico:
                    controller = ControlType.Pico;
                    SetSwipeImage(wandInput == WandInput.Point ? null : m_swipeSprites[2]);
                    for (int i = 0; i < m_remoteTextComponents.Length; i++)
                    {
                        m_remoteTextComponents[i].text = wandInput == WandInput.Point ? ControlsTextHandler.PicoRemotePoint[i] : ControlsTextHandler.PicoRemoteSwipe[i];
                    }
                    break;
                // Head aim switches to the Xbox art; any other aim value keeps the defaults.
                case PlatformType.Rift:
                    switch (aimInput)
                    {
                        case AimInput.Head:
                            index = 3;
                            controller = ControlType.Xbox;
                            break;
                        case AimInput.LHand:
                        case AimInput.RHand:
                            index = 2;
                            controller = ControlType.RiftTouch;
                            break;
                    }
                    break;
                case PlatformType.Steam:
                case PlatformType.Viveport:
                    switch (aimInput)
                    {
                        case AimInput.Head:
                            index = 3;
                            controller = ControlType.Xbox;
                            break;
                        case AimInput.LHand:
                        case AimInput.RHand:
                            // The platform object is cast to VivePlatform here, so on Steam and
                            // Viveport it must be one. The type of its input controller picks
                            // between the touch art and the stick art.
                            if ((GameControl.Instance.Platform as VivePlatform).InputController is ViveTouchInput)
                            {
                                index = 5;
                                controller = ControlType.ViveTouch;
                            }
                            else
                            {
                                index = 4;
                                controller = ControlType.ViveStick;
                            }
                            break;
                    }
                    break;
            }
            // The enum's numeric value is the slot in m_mainControllerSprites. For example,
            // ControlType.Daydream picks the sprite stored at Daydream's integer value.
            SetMainImage(m_mainControllerSprites[(int)controller]);
            // Tutorial objects are toggled only when there are at least two; with one or none they
            // are left untouched.
            if (m_tutorialTextObjs != null && m_tutorialTextObjs.Length > 1)
            {
                for (int i = 0; i < m_tutorialTextObjs.Length; i++)
                {
                    m_tutorialTextObjs[i].SetActive(i == index);
                }
            }
        }
        /// <summary>
        /// A missing Image reference makes this a no-op. A null sprite hides the image instead of
        /// showing a blank one.
        /// </summary>
        private void SetMainImage(Sprite sprite)
        {
            if (m_mainImg == null)
            {
                return;
            }
            if (sprite == null)
            {
                m_mainImg.gameObject.SetActive(false);
                return;
            }
            m_mainImg.sprite = sprite;
            m_mainImg.gameObject.SetActive(true);
        }
        /// <summary>
        /// Works like SetMainImage, for the swipe hint image.
        /// </summary>
        private void SetSwipeImage(Sprite sprite)
        {
            if(m_swipeImg == null)
            {
                return;
            }
            if(sprite == null)
            {
                m_swipeImg.gameObject.SetActive(false);
                return;
            }
            m_swipeImg.sprite = sprite;
            m_swipeImg.gameObject.SetActive(true);
        }
        /// <summary>
        /// Indices at or beyond the length of m_hp return null instead of a bar object.
        /// </summary>
        public GameObject GetBar(int index)
        {
            return (index < m_hp.Length) ? m_bars[index].gameObject : null;
        }
        /// <summary>
        /// Indices at or beyond m_hp's length are ignored. fillAmount goes straight to the Image,
        /// which clamps it to the range 0 to 1.
        /// </summary>
        public void UpdateFillAmount(int index, float fillAmount)
        {
            if (index < m_hp.Length)
            {
                m_hp[index].fillAmount = fillAmount;
            }
        }
        /// <summary>
        /// Shows or hides a bar through its alpha only, so the object stays active and GetBar still
        /// returns it.
        /// </summary>
        public void SetBarActive(int index, bool active)
        {
            if (index < m_hp.Length)
            {
                m_bars[index].alpha = (active) ? 1 : 0;
            }
        }
    }
}

/*
 * Controls card that shows input images for the current platform and, when triggered, opens the
 * HUD menu and makes itself non-interactive. Start disables it and chooses the sprites and text
 * holders once. SetInteractable moves it to the HUD menu's pose each time it is enabled. Update
 * asks the local player to refresh its tracked interact objects every frame.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.UI.HUD;
using UnityEngine;

public class ControlsImg : Assets.Scripts.InteractObjects.InteractObject
{
    [Header("Controls")]
    [SerializeField]
    private SpriteRenderer[] m_imgRenderers = default(SpriteRenderer[]);

    /// <summary>
    /// Holders are shown in pairs, starting at the platform index of 0, 2 or 4.
    /// </summary>
    [SerializeField]
    private GameObject[] m_txtHolders = default(GameObject[]);

    [SerializeField]
    private Sprite[] m_texturesGearVR = default(Sprite[]);

    [SerializeField]
    private Sprite[] m_texturesOrientationController = default(Sprite[]);

    [SerializeField]
    private Sprite[] m_texturesDaydream = default(Sprite[]);

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public override void Start()
    {
        base.Start();

        // Starts non-interactive until something enables it.
        SetInteractable(false);
        UpdateControlImages();
    }

    private void Update()
    {
        PlayerControl pc = PlayerManager.Instance.LocalPlayer;

        if (pc == null)
        {
            return;
        }

        // Runs every frame once a local player exists; frames without one are skipped.
        pc.TrackInteractObjects();
    }

    protected override void Interact()
    {
        PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click01", 1f, transform.position, 1);

        MonoSingleton<HUD>.Instance?.ToggleMenuActive(true);

        SetInteractable(false);
    }

    protected override void Interact(Assets.Scripts.WandsInput.InputButtons inputBtn)
    {
        // Only the hand trigger opens the menu; other buttons are ignored.
        if (inputBtn == Assets.Scripts.WandsInput.InputButtons.HAND_TRIGGER)
        {
            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("menu_click01", 1f, transform.position, 1);

            MonoSingleton<HUD>.Instance?.ToggleMenuActive(true);

            SetInteractable(false);
        }
    }

    public override void SetInteractable(bool active)
    {
        // Snaps to the menu's position and rotation before enabling so the card appears where the
        // menu is; disabling leaves it where it is.
        if (active && MonoSingleton<HUD>.Instance != null)
        {
            Transform menuTransform = MonoSingleton<HUD>.Instance.GetMenuTransform();

            transform.position = menuTransform.position;
            transform.rotation = menuTransform.rotation;
        }

        base.SetInteractable(active);
        
        if (m_highlightEffect != null)
        {
            m_highlightEffect.gameObject.SetActive(active);
        }
    }
    
    private void UpdateControlImages()
    {
        // The default of 4 selects the GearVR sprites with holders 4 and 5; it is kept for
        // head-aimed GearVR and for any platform not listed.
        int index = 4;
        PlatformType type = GameControl.Instance.Platform.Type;

        switch (type)
        {
            case PlatformType.GearVr:

                // GearVR with any aim input other than the head uses the orientation-controller
                // set at index 2.
                if (GameControl.Instance.GetInputAim() != AimInput.Head)
                {
                    index = 2;
                }

                break;

            case PlatformType.Daydream:
                index = 0;
                break;

            case PlatformType.Pico:
                index = 0;
                break;
        }

        for (int i = 0; i < m_imgRenderers.Length; i++)
        {
            // Index 0 selects the Daydream sprites, 2 the orientation-controller sprites, and any
            // other value the GearVR sprites.
            m_imgRenderers[i].sprite = (index == 0) ? m_texturesDaydream[i] : (index == 2) ? m_texturesOrientationController[i] : m_texturesGearVR[i];
        }

        for (int i = 0; i < m_txtHolders.Length; i++)
        {
            // Shows exactly the holders at index and index+1; for example, index 2 shows holders 2
            // and 3 and hides all others.
            m_txtHolders[i].SetActive(i == index || i == index + 1);
        }
    }
}

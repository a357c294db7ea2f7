using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton to handle the selection and deselection of <see cref="LoadoutWand"/>
/// </summary>
public class LoadoutHandler : MonoSingleton<LoadoutHandler>
{
    /// <summary>
    /// True if the Selection Wheel is Active
    /// </summary>
    public bool IsActive
    {
        get { return m_componentHolder != null ? m_componentHolder.activeSelf : false; }
    }

    /// <summary>
    /// List of Wands in the Loadout Handler
    /// </summary>
    private List<LoadoutWand> m_wands = new List<LoadoutWand>();

    /// <summary>
    /// Component holder for this Loadout Handler
    /// </summary>
    private GameObject m_componentHolder;

    /// <summary>
    /// True if this handler should toggle on and off
    /// </summary>
    private bool m_shouldToggle = true;

#region EVENTS

    void OnEnable()
    {
        SceneControl.onReset += OnReset;
    }

    void OnDisable()
    {
        SceneControl.onReset -= OnReset;
    }

    // Use this for initialization
    void Start()
    {
        m_wands.AddRange(GetComponentsInChildren<LoadoutWand>(true));
        m_componentHolder = transform.GetChild(0).gameObject;

        SetWandSelectionActive(false);
    }

    /// <summary>
    /// Disable the Loadout Handler
    /// </summary>
    public void OnReset()
    {
        SetWandSelectionActive(false);
    }

#endregion

    /// <summary>
    /// Toggles the selection wheel on and off<para />
    /// Updates position and interactability of the <see cref="LoadoutWand"/>s
    /// </summary>
    public void SetWandSelectionActive(bool active, PlayerControl player)
    {
        // With only one unlocked wand, or toggling off, the wheel is forced closed even when asked
        // to open.
        if (GameControl.UnlockedWands.Count == 1 || !m_shouldToggle)
            active = false;

        // A null player leaves the wheel where it is; only the facing update is skipped.
        UpdatePositionAndRotation(player);

        for(int i = 0; i < m_wands.Count; i++)
        {
            LoadoutWand wand = m_wands[i];

            // Inactive wands are skipped, so they keep whatever interactable and icon state they
            // last had.
            if (!wand.gameObject.activeSelf)
                continue;

            // Wands with an incomplete loadout are never interactable and never show icons, even
            // while the wheel is open.
            bool loadoutIsComplete = WandManager.LoadoutIsComplete(wand.WandIndex);

            // Update Interactable based on loadout completion
            wand.SetInteractable(loadoutIsComplete ? active : false);
            
            // Show / Hide icons depending on the completion state
            wand.IconParent.gameObject.SetActive(loadoutIsComplete ? active : false);
        }

        if (player != null)
        {
            // Teleport is off while the wheel is open and back on once it closes.
            player.Wielder.SetTeleportActive(!active);
        }

        Debug.Log("set wand selection active " + active, gameObject);

        // Toggle Component Holders
        m_componentHolder.SetActive(active);

        // Disable / Enable the selection wheel info
        InteractObject.SetIObjsActive(typeof(RadialElement_Wand), active);
    }
    /// <summary>
    /// Start and OnReset call this with the defaults, so hiding the wheel also moves it to the
    /// world origin with an all-zero quaternion.
    /// </summary>
    public void SetWandSelectionActive(bool active, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        if (GameControl.UnlockedWands.Count == 1 || !m_shouldToggle)
            active = false;

        UpdatePositionAndRotation(position, rotation);

        for (int i = 0; i < m_wands.Count; i++)
        {
            LoadoutWand wand = m_wands[i];

            if (!wand.gameObject.activeSelf)
                continue;

            bool loadoutIsComplete = WandManager.LoadoutIsComplete(wand.WandIndex);

            // Update Interactable based on loadout completion
            wand.SetInteractable(loadoutIsComplete ? active : false);

            // Show / Hide icons depending on the completion state
            wand.IconParent.gameObject.SetActive(loadoutIsComplete ? active : false);
        }

        // Toggle Component Holders
        m_componentHolder.SetActive(active);

        // Disable / Enable the selection wheel info
        InteractObject.SetIObjsActive(typeof(RadialElement_Wand), active);
    }

    public void SelectWand(int index, bool skipChange = false)
    {
        PlayerControl player = SceneControl.Instance.LocalPlayer;

        // The player is passed only when the wheel was open, so teleport is restored and the wheel
        // re-faced only in that case.
        SetWandSelectionActive(false, IsActive ? player : null);

        if (!skipChange)
        {
            if (player != null)
            {
                //Call the the PhotonNetwork to change the loadout
                player.Wand.ChangeLoadout(index);
                player.ChangeVisibleWand();
            }
        }
    }

    /// <summary>
    /// Updates the Position and Rotation facing away from the Camera
    /// </summary>
    private void UpdatePositionAndRotation(PlayerControl player)
    {
        if (player == null)
        {
            return;
        }

        // Default point to face at the player
        Vector3 facePoint = Vector3.zero;

        // Platforms other than these two leave facePoint at the world origin.
        switch (GameControl.Platform.Type)
        {
            case PlatformTypes.GearVR:
                {
                    facePoint = player.Aim.GetForwardPoint(0f, 0f);
                }
                break;

            case PlatformTypes.Daydream:
                {
                    facePoint = player.Aim.GetForwardPoint(1.35f, 0f);
                    // Daydream drops the wheel 0.25 units below the forward point.
                    facePoint.y -= 0.25f;
                }
                break;
        }

        // Looks from the camera rig toward the face point, so the wheel faces away from the
        // camera.
        Quaternion rot = Quaternion.LookRotation(facePoint - player.CameraRig.position);

        UpdatePositionAndRotation(facePoint, rot);
    }

    /// <summary>
    /// Updates the Loadout Handlers transform
    /// </summary>
    private void UpdatePositionAndRotation(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The PhotonView is required because its viewID is the key into SceneControl.m_occupiedTiles in
/// SetOccupied.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class Tile : Photon.MonoBehaviour {
    private const string TINT_COLOR_PROPERTY = "_TintColor";
    #region Properties
    /// <summary>
    /// Re-reads SceneControl's local player whenever the cache is null or no longer matches, so a
    /// replaced player object is picked up.
    /// </summary>
    private PlayerControl LocalPlayer
    {
        get
        {
            if (m_localPlayer == null || m_localPlayer != SceneControl.Instance.LocalPlayer)
            {
                m_localPlayer = SceneControl.Instance.LocalPlayer;
            }
            return (m_localPlayer);
        }
    }
    private PlayerControl m_localPlayer;

    /// <summary>
    /// Bit mask for the "Tile" layer, e.g. layer 8 gives 1 &lt;&lt; 8 = 256.
    /// </summary>
    public static LayerMask TileMask { get { return (1 << LayerMask.NameToLayer("Tile")); } }
    public int TimesUsed { get; private set; }
    public BoxCollider TileCol
    {
        get
        {
            if (m_tileCol == null)
            {
                m_tileCol = GetComponent<BoxCollider>();
            }
            return (m_tileCol);
        }
    }
    public Wielder Occupant { get; private set; }
    public bool IsOccupied { get; private set; }
    /// <summary>
    /// Counts entries, not live handlers: a destroyed handler still left in the list keeps this
    /// true.
    /// </summary>
    public bool IsEffectActive { get { return (m_activeEffectHandlers != null && m_activeEffectHandlers.Count > 0); } }
    public bool IsHighlighted { get; private set; }
    public bool IsElevatorTile { get; private set; }
    public bool HasPickup { get; set; }
    /// <summary>
    /// Requires the teleport collider on the first child transform; the lookup is cached after the
    /// first success.
    /// </summary>
    public Collider TeleportCollider
    {
        get
        {
            if (m_teleportCol == null)
            {
                m_teleportCol = transform.GetChild(0).GetComponent<Collider>();
            }
            return (m_teleportCol);
        }
    }
    #endregion

    #region Fields
    // Non-Statics
    public Collider m_teleportCol;
    [Header("Audio")]
    public int m_audioSnapShotIndex;
    [Header("VFX")]
    public GameObject m_displayEffect;
    [HideInInspector]
    [SerializeField]
    public List<Tile> m_visibleTiles;
    [SerializeField]
    [HideInInspector]
    public int m_visibleTileCount;

    private BoxCollider m_tileCol;

    [Header("Area of Effects")]
    public List<AreaEffectHandler> m_activeEffectHandlers = new List<AreaEffectHandler>();
    #endregion

    /// <summary>
    /// Every enabled tile joins the free list and listens for match end and reset; OnDisable undoes
    /// all three.
    /// </summary>
    private void OnEnable()
    {
        SceneControl.onMatchEnd += ResetTile;
        SceneControl.onReset += ResetTile;
        SceneControl.sm_freeTiles.Add(this);
    }

    private void OnDisable()
    {
        // Drops pending Invoke calls so none run on a disabled tile.
        CancelInvoke();
        SceneControl.onMatchEnd -= ResetTile;
        SceneControl.onReset -= ResetTile;
        SceneControl.sm_freeTiles.Remove(this);
    }

    private void Start()
    {
        // A Move component on this object or a parent marks an elevator tile; the cast is Unity's
        // implicit null check on the component.
        IsElevatorTile = (bool)GetComponentInParent<Move>();
        TimesUsed = 0;
        SetHighlighted(false);
        SetOccupied(false);
    }

    /// <summary>
    /// Runs on match end and reset; occupancy, Occupant and free-list membership are left
    /// unchanged.
    /// </summary>
    private void ResetTile()
    {
        TimesUsed = 0;
        SetHighlighted(false);
        SetTeleportActive(false);
        m_activeEffectHandlers.Clear();
    }

    /// <summary>
    /// Toggles <c>Tile_Teleport</c> display.
    /// </summary>
    /// <param name="enable"></param>
    public void SetTeleportActive(bool enable)
    {
        // Early out keeps the VFX in step with the collider and skips redundant SetActive calls.
        if (TeleportCollider.enabled == enable) { return; }
        TeleportCollider.enabled = enable;
        SetVFXActive(enable);
    }

    /// <summary>
    /// Toggles <c>Tile</c> highlight.
    /// </summary>
    /// <param name="enable"></param>
    public void SetHighlighted(bool enable)
    {
        if (IsHighlighted == enable) { return; }
        IsHighlighted = enable;
        // LocalPlayer and its Wand are only dereferenced when enabling; the effect then shows only
        // while the active spell is a Tile_Teleport.
        m_displayEffect.SetActive(enable ? SceneControl.Instance.LocalPlayer.Wand.ActiveSpell is Tile_Teleport : true);
    }

    /// <summary>
    /// Acts only on a real change: freeing re-adds the tile to the free list, occupying counts a
    /// use, resolves Occupant and switches the audio snapshot; area effects are re-applied in both
    /// cases.
    /// </summary>
    public void SetOccupied(bool occupy)
    {
        if (IsOccupied == occupy)
        {
            return;
        }
        IsOccupied = occupy;


        // Set the occupant, if a Wielder was assigned successfully
        Occupant = null;
        // Availability is updated before Occupant is resolved, so it sees Occupant as null.
        SceneControl.Instance.UpdateTileAvailability(this);

        if (!occupy)
        {
            if (!SceneControl.sm_freeTiles.Contains(this)) { SceneControl.sm_freeTiles.Add(this); }
            UpdateEffectHandlers();
            return;
        }

        // Counts transitions into occupied, not time spent on the tile.
        TimesUsed++;

        if (NetworkUtils.ConnectedToGame)
        {
            // m_occupiedTiles maps this tile's viewID to the occupant's viewID; TryGetValue
            // overwrites the -1 with 0 when the key is absent, so PhotonView.Find decides the
            // outcome.
            int viewID = -1;
            SceneControl.Instance.m_occupiedTiles.TryGetValue(photonView.viewID, out viewID);

            if (viewID >= 0)
            {
                PhotonView findView = PhotonView.Find(viewID);
                if (findView != null)
                {
                    Wielder foundWielder = findView.GetComponent<Wielder>();
                    if (foundWielder != null)
                    {
                        Occupant = foundWielder;
                    }
                }
            }
        }
        else
        {
            int arrayID = -1;
            // Offline the stored value is used as a wielder slot, not a view ID.
            SceneControl.Instance.m_occupiedTiles.TryGetValue(photonView.viewID, out arrayID);
            // Clamp01(value - 1) then truncation maps 0 or 1 to slot 0 and 2 or more to slot 1,
            // e.g. 2 -> 1.0 -> 1.
            arrayID = (int)Mathf.Clamp01(arrayID - 1);
            // Single player swaps the two slots: 0 becomes 1, 1 becomes 0.
            if (GameControl.IsSinglePlayer) { arrayID = arrayID == 0 ? 1 : 0; }
            // A slot past the end of sm_allWielders falls back to the local player's Wielder, or
            // null without a local player.
            Occupant = arrayID < SceneControl.sm_allWielders.Count ? SceneControl.sm_allWielders[(int)arrayID] : SceneControl.Instance.LocalPlayer != null ? SceneControl.Instance.LocalPlayer.Wielder : null;
            // An occupant standing on another tile is discarded, leaving Occupant null.
            if (Occupant != null && Occupant.CurrentTile != this)
            {
                Occupant = null;
            }
        }

        // Occupied tiles leave the free list.
        if (SceneControl.sm_freeTiles.Contains(this))
        {
            SceneControl.sm_freeTiles.Remove(this);
        }
        else if (occupy == false && !SceneControl.sm_freeTiles.Contains(this))
        {
            SceneControl.sm_freeTiles.Add(this);
        }

        // SnapshotHandler is optional; without it no audio transition happens.
        if (MonoSingleton<SnapshotHandler>.Instance != null)
        {
            MonoSingleton<SnapshotHandler>.Instance.TransitionTo((m_audioSnapShotIndex));
        }

        // Handlers now receive OnTargetEnter because IsOccupied is true.
        UpdateEffectHandlers();
    }

    /// <summary>
    /// Called to ignore the previous occupant, keeping him on the tile.
    /// </summary>
    /// <param name="wielderView"></param>
    public void ForceSetOccupant(int wielderView)
    {
        // Sets Occupant only; IsOccupied, TimesUsed and the free list stay as they are, and an
        // unknown view ID keeps the current occupant.
        PhotonView findView = PhotonView.Find(wielderView);
        if (findView != null)
        {
            Occupant = findView.GetComponent<Wielder>();
        }
    }

    /// <summary>
    /// Updates the <c>Tile_AreaEffect</c> instances residing on the tile.
    /// </summary>
    private void UpdateEffectHandlers()
    {
        // With no handlers registered there is nothing to notify.
        if (!IsEffectActive)
        {
            return;
        }

        if (m_activeEffectHandlers.Count == 1)
        {
            SetHandlerActive(m_activeEffectHandlers[0], IsOccupied);
        }
        else
        {
            foreach (var item in m_activeEffectHandlers)
            {
                SetHandlerActive(item, IsOccupied);
            }
        }
    }

    /// <summary>
    /// If Tile is occupied, disable the <c>Tile_AreaEffect</c>, enable if otherwise.
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="enable"></param>
    private void SetHandlerActive(AreaEffectHandler handler, bool enable)
    {
        // The call is chosen by IsOccupied: occupied sends OnTargetEnter, free sends OnTargetLeft.
        if (IsOccupied)
        {
            handler.OnTargetEnter();
        }
        else
        {
            handler.OnTargetLeft();
        }
    }

    /// <summary>
    /// Tile state and <c>Tile_AreaEffect</c>s are only updated when the 
    /// <c>Spell_AreaEffect</c> script interacts with it - this function is 
    /// public because of server/client reasons.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="effectHandler"></param>
    public void SetEffectOccupied(bool value, AreaEffectHandler effectHandler)
    {
        SetEffectActive(value, effectHandler);
    }

    #region Effects
    /// <summary>
    /// Registers a handler when occupying; otherwise removes the given handler or, when given null,
    /// prunes destroyed entries. Free-list membership and availability are refreshed afterwards.
    /// </summary>
    private void SetEffectActive(bool occupy, AreaEffectHandler effectHandler)
    {
        // Adding effect handlers as we occupy.
        // Removing handlers when we leave a tile does not concern itself with 
        // the handler, but rather whether the <c>Tile_AreaEffect</c> is null or not.
        if (occupy && effectHandler != null)
        {
            // The same handler can be added twice; each later Remove takes out one copy.
            m_activeEffectHandlers.Add(effectHandler);
            // A tile holding an effect is not free, even when nobody stands on it.
            if (SceneControl.sm_freeTiles.Contains(this))
            {
                SceneControl.sm_freeTiles.Remove(this);
            }
        }
        else if (m_activeEffectHandlers.Count > 0)
        {
            // If not null, remove the AreaEffectHandler.
            if (effectHandler != null)
            {
                if (m_activeEffectHandlers.Contains(effectHandler))
                {
                    m_activeEffectHandlers.Remove(effectHandler);
                }
            }
            else if (m_activeEffectHandlers.Count == 1)
            {
                // Unity's == overload makes a destroyed handler compare equal to null.
                if (m_activeEffectHandlers[0] == null)
                {
                    m_activeEffectHandlers.Clear();
                }
            }
            // In case of multiple handlers, remove all handlers that are null.
            // This case will only happen if a spell disappears because a player disconnects
            // or quits the game.
            else if (m_activeEffectHandlers.Count > 1)
            {
                for (int i = 0; i < m_activeEffectHandlers.Count; i++)
                {
                    if (m_activeEffectHandlers[i] == null)
                    {
                        // i-- re-checks the same index after RemoveAt shifts later entries down,
                        // so adjacent nulls at 1 and 2 are both removed.
                        m_activeEffectHandlers.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        // Theory: every time this function is called without list removal, it's being called in case the 
        // removal would not have worked. Therefore it checks to see if there are no effect handlers left, and 
        // resets the list to ensure the count is always valid.
        if (SceneControl.Instance != null)
        {
            // A tile rejoins the free list only when it is neither occupied nor holding any
            // handler.
            if (!SceneControl.sm_freeTiles.Contains(this) && !IsOccupied && !IsEffectActive)
            {
                SceneControl.sm_freeTiles.Add(this);
            }
            SceneControl.Instance.UpdateTileAvailability(this);
        }
    }

    /// <summary>
    /// Filter function for <c>Wand</c>'s spell casting - returns active state of 
    /// a <c>Tile_AreaEffect</c> prior to the casting of the spell.
    /// </summary>
    /// <param name="effect"></param>
    /// <returns></returns>
    public bool GetEffectEnabled(Tile_AreaEffect effect)
    {
        // No handlers -> false; two or more -> true for any effect; a single handler is matched by
        // spell type.
        if (m_activeEffectHandlers.Count == 0)
        {
            return (false);
        }
        else if (m_activeEffectHandlers.Count == 1)
        {
            AreaEffectHandler handler = m_activeEffectHandlers[0];
            // A remaining StoneDemon handler reports enabled for every effect except
            // Spell_SoilSpikes.
            if (handler is StoneDemon)
            {
                return (m_activeEffectHandlers[0] != null && !(effect.Type == Spells.Spell_SoilSpikes));
            }
            else if (effect.Type == Spells.Spell_StoneDemon)
            {
                // For a Spell_StoneDemon effect, a handler of the same type or of Spell_AcidCloud
                // both count as enabled.
                return (handler != null && handler.Spell != null && (handler.Spell.Type == effect.Type || handler.Spell.Type == Spells.Spell_AcidCloud));
            }
            return (handler != null && handler.Spell != null && handler.Spell.Type == effect.Type);
        }
        return (true);
    }
    #endregion

    private void SetVFXActive(bool enable)
    {
        m_displayEffect.SetActive(enable);
    }

    /// <summary>
    /// Does nothing when no TileControl exists in the scene.
    /// </summary>
    public void SetTilePropsActive()
    {
        if (MonoSingleton<TileControl>.Instance == null)
        {
            return;
        }

        MonoSingleton<TileControl>.Instance.SetTilePropsActive(this);
    }
}

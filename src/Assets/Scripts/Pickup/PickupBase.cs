/*
 * Runs a floor pickup that the local player collects by gazing at it while standing on the tile it
 * belongs to. Start finds that tile, caches the spawn delays and, for Health and Mana, schedules
 * the first appearance. Update builds gaze time, bobs the mesh, then flies it to the player.
 * OnPlayerPickup applies the effect, hides the pickup and starts the respawn timer. Match reset,
 * match end and sudden death events from SceneControl restart, hide or force the pickup.
 * Visibility changes go through SetPickupActive, sent as buffered RPCs when connected so late
 * joiners get the current state.
 */
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Tiles;
using Assets.Scripts.WandsInput;
using UnityEngine;

namespace Assets.Scripts.Pickup
{

/// <summary>
/// This class controls the behaviour of all power up pickups
/// </summary>
[RequireComponent(typeof(PhotonView), typeof(AudioSource))]
public class PickupBase : InteractObject
{
    public enum PowerUpTypes
    {
        Health,
        Mana,
        QuadDamage,
        InfiniteMana,
        Immortality
    }
    [Header("Pickup")]
    public Tile m_connectedTile;
    public PowerUpTypes m_powerUpTypes;
    public float m_initialSpawnTime = 0f;

    public float m_respawnTime = 45;
    public float m_timeFrame = 30;
    public int m_pickupAmount = 20;
    public float m_gazeTime;

    public AudioSource m_breakAudio;
    public GameObject m_breakFX;

    /// <summary>
    /// Seconds spent gazing in the current attempt; cleared by PunResetPickup and by LookExit
    /// unless the mesh is already flying.
    /// </summary>
    private float m_currentGazeTime = 0f;
    private bool m_moveTowardsPlayer = false;
    private bool m_suddenDeath = false;
    /// <summary>
    /// Starts true, so LookEnter refuses to begin a gaze and Update runs the gaze branch from the
    /// first frame.
    /// </summary>
    private bool m_isGazing = true;

    private Vector3 m_startPosition;
    private Vector3 m_destination;

    private AudioSource m_audioSource;
    private WaitForSeconds m_respawnWait;
    private WaitForSeconds m_initialSpawnWait;

    private AudioSource AudioSource
    {
        get
        {
            if (m_audioSource == null)
            {
                m_audioSource = GetComponent<AudioSource>();
            }
            return m_audioSource;
        }
    }
    /// <summary>
    /// True only when the connected tile is occupied by the local player's wielder and the wand UI
    /// is not open.
    /// </summary>
    public bool Pickable
    {
        get
        {
            if (m_connectedTile == null
                || !m_connectedTile.IsOccupied)
            {
                return false;
            }
            if (Player.Wand != null
                && Player.Wand.UI.IsActive)
            {
                return false;
            }
            return m_connectedTile.Occupant != null && m_connectedTile.Occupant == Player.Wielder;
        }
    }
    public PlayerControl Player
    {
        get
        {
            return PlayerManager.Instance.LocalPlayer;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        PunSingleton<SceneControl>.Instance.OnMatchReset += ResetPickup;
        PunSingleton<SceneControl>.Instance.OnMatchEnd += OnMatchEnd;
        PunSingleton<SceneControl>.Instance.OnSuddenDeath += OnSuddenDeath;
        // Opening the wand UI interrupts gazing through the base class's OnLookExit handler.
        Assets.Scripts.Wand.WandUI.OnActivate += OnLookExit;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PunSingleton<SceneControl>.Instance.OnMatchReset -= ResetPickup;
        PunSingleton<SceneControl>.Instance.OnMatchEnd -= OnMatchEnd;
        PunSingleton<SceneControl>.Instance.OnSuddenDeath -= OnSuddenDeath;
        Assets.Scripts.Wand.WandUI.OnActivate -= OnLookExit;
    }

    private void OnMatchEnd()
    {
        SetPickupActive(false);
    }
    /// <summary>
    /// For Health and Mana, a pickup already flying is collected at once, and one that is not being
    /// gazed at breaks with effects and hides. One being gazed at is collected by Update on its
    /// next frame.
    /// </summary>
    private void OnSuddenDeath()
    {
        m_suddenDeath = true;
        switch (m_powerUpTypes)
        {
            case PowerUpTypes.Health:
            case PowerUpTypes.Mana:
                // Cancels any pending RespawnPickup or ActivatePickup, so nothing reappears during
                // sudden death.
                StopAllCoroutines();
                if (m_moveTowardsPlayer)
                {
                    OnPlayerPickup();
                }
                else if (!m_isGazing)
                {
                    if (IsInteractable && m_breakAudio != null && m_breakFX != null)
                    {
                        m_breakFX.SetActive(true);
                        m_breakAudio.Play();
                    }
                    SetPickupActive(false);
                }
                break;
            case PowerUpTypes.QuadDamage:
            case PowerUpTypes.InfiniteMana:
            case PowerUpTypes.Immortality:
                break;
        }
    }
    private void ResetPickup()
    {
        m_suddenDeath = false;
        // StopCoroutine by name only stops coroutines started by name, which is why every
        // StartCoroutine here passes a string.
        StopCoroutine("RespawnPickup");
        StopCoroutine("ActivatePickup");
        StartCoroutine("ActivatePickup");
        if (m_breakAudio != null && m_breakFX != null)
        {
            m_breakFX.SetActive(false);
            m_breakAudio.Stop();
        }
    }

    /// <summary>
    /// Snaps the mesh back, silences the gaze audio and clears gaze progress, then shows or hides
    /// the pickup. It is called locally by ActivatePickup and as a buffered RPC by RespawnPickup.
    /// </summary>
    [PunRPC]
    void PunResetPickup(bool enable)
    {
        StopCoroutine("RespawnPickup");
        m_affectedMesh.transform.position = m_startPosition;
        AudioSource.Stop();
        m_currentGazeTime = 0f;
        SetHighlighted(false);
        SetPickupActive(enable);
    }
    [PunRPC]
    void SetPickupActive(bool active)
    {
        // Without a mesh or collider the pickup cannot be shown or hidden, so the call does
        // nothing.
        if (m_affectedMesh == null
            || Col == null)
        {
            return;
        }
        // usually the renderer and the collider are on the same object but this is
        // just to make sure
        m_affectedMesh.enabled = active;
        Col.enabled = active;
        SetInteractable(active);
        if (m_connectedTile != null)
        {
            // Keeps the tile's HasPickup flag in step with the pickup's visibility.
            m_connectedTile.HasPickup = active;
        }
    }
    /// <summary>
    /// Hides at once, waits m_initialSpawnTime seconds, then shows locally without sending an RPC.
    /// </summary>
    IEnumerator ActivatePickup()
    {
        PunResetPickup(false);
        yield return m_initialSpawnWait;

        SetPickupActive(true);
    }
    IEnumerator RespawnPickup()
    {
        yield return m_respawnWait;

        // Sudden death may begin during the wait, and then the pickup stays hidden.
        if (m_suddenDeath)
        {
            yield break;
        }
        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("PunResetPickup", PhotonTargets.AllBuffered, true);
        }
        else
        {
            PunResetPickup(true);
        }
    }
    public override void Start()
    {
        // A pickup with no tile within 5 units disables its whole GameObject and never runs
        // base.Start.
        if (!CanGetConnectedTile(out m_connectedTile))
        {
            gameObject.SetActive(false);
            return;
        }
        base.Start();
        m_startPosition = m_affectedMesh.transform.position;
        // The waits are built once here, so later changes to m_initialSpawnTime or m_respawnTime
        // have no effect.
        m_initialSpawnWait = new WaitForSeconds(m_initialSpawnTime);
        m_respawnWait = new WaitForSeconds(m_respawnTime);
        switch (m_powerUpTypes)
        {
            case PowerUpTypes.Health:
            case PowerUpTypes.Mana:
                ResetPickup();
                break;
            case PowerUpTypes.QuadDamage:
            case PowerUpTypes.InfiniteMana:
            case PowerUpTypes.Immortality:
                // Power-up types are only hidden here, and nothing in this class shows them again.
                PunResetPickup(false);
                break;
        }
    }
    void Update()
    {
        if (Player == null)
        {
            return;
        }
        if (m_moveTowardsPlayer)
        {
            // Moves a fixed share of the remaining distance each frame: at 60 fps, 15/60 = 0.25.
            // It ends once within 0.01 units.
            m_affectedMesh.transform.position = Vector3.Lerp(m_affectedMesh.transform.position, m_destination, Time.deltaTime * 15f);
            if (Vector3.Distance(m_affectedMesh.transform.position, m_destination) < 0.01f)
            {
                m_moveTowardsPlayer = false;
                // Applies the effect before clearing m_isGazing, so the return branch below does
                // not run in the same frame.
                OnPlayerPickup();
                m_isGazing = false;
            }
        }
        else if (m_isGazing)
        {
            if (!Pickable)
            {
                // somehow we can't pickup anymore
                // so we hide it until we get a new tile
                OnLookExit();
            }
            // During sudden death, a pickup being gazed at is collected at once, without waiting
            // for m_gazeTime.
            if (m_suddenDeath)
            {
                Pickup();
                m_isGazing = false;
                return;
            } 
            m_currentGazeTime += Time.deltaTime;
            // PingPong oscillates between 0 and 0.025 and is scaled by the elapsed gaze time, so
            // the bob grows the longer the player looks.
            m_affectedMesh.transform.position = new Vector3(m_startPosition.x,
                m_startPosition.y + Mathf.PingPong(m_currentGazeTime, 0.025f) * m_currentGazeTime,
                m_startPosition.z);

            // Fires once m_currentGazeTime reaches m_gazeTime. With m_gazeTime at 0 the float
            // division gives infinity, which clamps to 1, so pickup is immediate.
            if (Mathf.Clamp01(m_currentGazeTime / m_gazeTime) == 1f)
            {
                Pickup();
                m_isGazing = false;
            }
        }
        else if (m_affectedMesh.transform.position != m_startPosition)
        {
            m_affectedMesh.transform.position = Vector3.Lerp(m_affectedMesh.transform.position, m_startPosition, Time.deltaTime * 10f);
        }

    }
    void Pickup()
    {
        if (Player == null)
        {
            return;
        }
        SoundManager.Instance.PlaySoundAtPoint("pickup_get", m_affectedMesh.transform.position);
        // The destination is taken once, so the flight does not follow the player if they move.
        m_destination = Player.transform.position;
        m_moveTowardsPlayer = true;
    }
    /// <summary>
    /// Pickups react only to gaze, not to button input.
    /// </summary>
    protected override void Interact(InputButtons inputBtn)
    {

    }
    protected override void LookEnter()
    {
        if (!Pickable || m_isGazing)
        {
            return;
        }
        m_isGazing = true;
        base.LookEnter();
        AudioSource.Play();
    }
    protected override void LookExit()
    {
        if (!m_isGazing)
        {
            // we're not even looking at it
            return;
        }
        m_isGazing = false;

        base.LookExit();
        // Once the mesh is flying, audio and gaze time are left alone so the collection finishes.
        if (!m_moveTowardsPlayer)
        {
            AudioSource.Stop();
            m_currentGazeTime = 0f;
        }
    }
    protected virtual void OnPlayerPickup()
    {
        if (Player == null)
        {
            return;
        }
        GameControl.Instance.IncrementAchievement(WandsAchievement.Addict, 1);
        // Adds 1 to the G4 property of the tile occupant's owner.
        if (m_connectedTile.Occupant != null)
        {
            PlayerProperty.AddPlayerProperty("G4", 1, m_connectedTile.Occupant.owner);
        }
        if (NetworkUtils.ConnectedToGame)
        {
            // Buffered, so players joining later also see the pickup hidden.
            photonView.RPC("SetPickupActive", PhotonTargets.AllBuffered, false);
        }
        else
        {
            SetPickupActive(false);
        }
        switch (m_powerUpTypes)
        { 
            case PowerUpTypes.Health:
                if (Player.Wand != null)
                {
                    Player.StatsHandler.ShowStat(0);
                }
                Player.Wielder.UpdateHP(m_pickupAmount);
                break;
            case PowerUpTypes.Mana:
                Player.Wielder.ChangeMana(m_pickupAmount);
                break;
            case PowerUpTypes.QuadDamage:
            case PowerUpTypes.InfiniteMana:
            case PowerUpTypes.Immortality:
                break;
        }
        // No respawn is scheduled during sudden death, so the pickup stays hidden until the match
        // resets.
        if (!m_suddenDeath)
        {
            StartCoroutine("RespawnPickup");
        }
    }

    private bool CanGetConnectedTile(out Tile tile)
    {
        // Takes the first Tile found by a 5-unit sphere query on Tile.TileMask, and returns false
        // when nothing is hit.
        Collider[] t = Physics.OverlapSphere(transform.position, 5f, Tile.TileMask);
        tile = t != null && t.Length > 0 ? t[0].GetComponent<Tile>() : null;
        return tile != null;
    }
}
}

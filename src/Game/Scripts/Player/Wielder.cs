/*
 * Represents one player in a match as a Photon-networked object. It spawns a controllable
 * PlayerControl for the owning client, or a Dummy body on every other client. It also tracks HP
 * and mana and mirrors vital stats into Photon player and room properties. OnPhotonInstantiate
 * picks the pawn when the object is network-instantiated; otherwise Start spawns a local
 * PlayerControl. Each frame, the owner copies its head, offset and hand poses into the pose
 * properties, and SerializeView streams them with HP and mana to other clients, which feed them
 * into the Dummy's IK targets. Mana changes stop regeneration, then StartManaRegen re-enables it
 * after a delay, and Update adds mana per frame until it is full.
 */
using System.Text;

using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.PlayerStats;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using Assets.Scripts.WandsInput.Haptics;

using UnityEngine;

/// <summary>
/// Wielder handles wielder specific stats that are kept track of during the game.
/// Also handles behaviour and creation of player controller and dummy.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class Wielder : Photon.PunBehaviour, IPauseObject
{
    /// <summary>
    /// Debug text for local tracking.
    /// </summary>
    public TextMesh m_debug;

    /// <summary>
    /// Head pose relative to the pawn root: UpdatePlayerTransforms sets it on the owner, and
    /// SerializeView sets it on remote clients.
    /// </summary>
    public Vector3 DummyHeadPos { get; protected set; }
    public Vector3 RightHandPos { get; protected set; }
    public Vector3 LeftHandPos { get; protected set; }
    /// <summary>
    /// Offset pose taken from the aim camera pivot's local position and rotation.
    /// </summary>
    public Vector3 DummyOffsetPos { get; protected set; }

    public Quaternion DummyHeadRot { get; protected set; }
    public Quaternion RightHandRot { get; protected set; }
    public Quaternion LeftHandRot { get; protected set; }
    public Quaternion DummyOffsetRot { get; protected set; }

    /// <summary>
    /// True only on an instance that spawned a PlayerControl; instances that spawned a Dummy return
    /// false.
    /// </summary>
    public bool IsLocal
    {
        get { return (Player != null); }
    }

    [Header("Player stats")]
    public float m_manaRegDelay = 0.5f;
    /// <summary>
    /// Base mana regained per second before the multiplier; Start restores 8 if this is zero or
    /// negative.
    /// </summary>
    public float m_manaRegSpeed = 8f;

    /// <summary>
    /// Played when damage after armor is above 30; the small asset is used otherwise.
    /// </summary>
    [SerializeField]
    private HapticsData m_takeDamageHapticsSmall;
    [SerializeField]
    private HapticsData m_takeDamageHapticsBig;

    public Spell[] m_currentSpells;
    protected DamageType m_currentDamageType;

    /// <summary>
    /// True until the first damage processed after a stats reset, so TakeDamage checks the
    /// first-blood room property at most once per reset.
    /// </summary>
    private bool m_checkFirstBlood = true;

    protected bool m_isInvincible;
    protected bool m_regenerateMana;
    protected bool m_instantiated;

    /// <summary>
    /// Cached hand-sync decision, null until SyncHands is first read or ShouldSyncHands(bool) is
    /// called; after that, the cached value is reused.
    /// </summary>
    private bool? m_syncHands;

    private float m_manaUsedTotal;
    /// <summary>
    /// Scales m_manaRegSpeed: 1.5 during sudden death, and ResetPlayerStats puts it back to 1.
    /// </summary>
    private float m_manaRegMultiplier = 1f;

    /// <summary>
    /// Tile received through PunSetDummyTile; CurrentTile only reads it when there is no
    /// PlayerControl.
    /// </summary>
    private Tile m_currentTile;

    private PhotonPlayer m_owner;

    private string m_previousDebugMsg;

    /// <summary>
    /// Cached player slot (1 or 2), filled lazily by GetIndex or directly by UpdateIndex.
    /// </summary>
    private int? m_index;

    public PhotonPlayer Owner
    {
        // Falls back to the local Photon player until OnPhotonInstantiate assigns the sender, as
        // happens offline.
        get { return m_owner ?? PhotonNetwork.player; }
        protected set { m_owner = value; }
    }

    public virtual Assets.Scripts.Wand.WandController Wand
    {
        // Prefers the local player's wand, then the dummy's, and returns null if neither exists.
        get { return Player?.Wand ?? Dummy?.Wand; }
    }

    public Assets.Scripts.Player.PlayerControl Player { get; private set; }

    public Assets.Scripts.Player.Dummy Dummy { get; protected set; }

    public int ViewID
    {
        get { return NetworkUtils.ConnectedToGame ? photonView.viewID : photonView.viewID; }
    }

    public virtual bool IsArmorActive
    {
        // Armor only counts when a wand exists, it contains armor, and the owner's G2 property is
        // true; the setter only writes the property.
        get { return (Wand != null && Wand.ContainsArmor && (bool)PlayerProperty.GetPlayerProperty("G2", Owner)); }
        set { PlayerProperty.SetPlayerProperty("G2", value, Owner); }
    }

    public virtual bool IsCurseActive
    {
        get { return (bool)PlayerProperty.GetPlayerProperty("G3", Owner); }
        set { PlayerProperty.SetPlayerProperty("G3", value, Owner); }
    }

    public bool SyncHands
    {
        // The first read computes the value from the owner's properties and caches it.
        get { return m_syncHands ?? ShouldSyncHands(); }
    }

    public bool FlawlessWin { get; private set; }
    public bool ManaIsInfinite { get; private set; }

    public bool CanTeleport { get; private set; }

    public bool IsPaused { get; set; }

    /// <summary>
    /// Sets if the player should be invincible or not.
    /// Only works if it's local or not inside a network match instance.
    /// </summary>
    public bool IsInvincible
    {
        get
        {
            // Online, the flag lives in the owner's G0 player property so every client reads the
            // same value; offline, the local field is used.
            return NetworkUtils.ConnectedToGame ? (bool)PlayerProperty.GetPlayerProperty("G0", Owner) : m_isInvincible;
        }
        set
        {
            if (!NetworkUtils.ConnectedToGame)
                m_isInvincible = value;
            else
                PlayerProperty.SetPlayerProperty("G0", value, Owner);
        }
    }

    public float HpFill
    {
        // HP is clamped to 0–100, so the fill ranges from 0 to 1; for example, HP 42 gives 0.42.
        get { return HP / 100f; }
    }

    public float ManaFill
    {
        get { return Mana / 100f; }
    }

    public float HP { get; protected set; }
    public float Mana { get; protected set; }
    public float DamageReceivedTotal { get; protected set; }

    public float ManaRegenSpeed
    {
        // For example, 8 × 1.5 = 12 per second in sudden death; a product below 1 is raised to 1,
        // and one above 50 is capped at 50.
        get { return Mathf.Clamp((m_manaRegSpeed * m_manaRegMultiplier), 1f, 50f); }
    }

    public Assets.Scripts.Player.TeleportHandler Teleport { get; protected set; }

    public virtual Tile HighlightedTile
    {
        get { return (Player != null) ? Player.HighlightedTile : null; }
    }

    public virtual Tile CurrentTile
    {
        get { return (Player != null) ? Player.Movement.GetCurrentTile() : m_currentTile; }
    }

    /// <summary>
    /// Offline, returns the cached slot or 1; online, computes the slot on the first call.
    /// </summary>
    public int GetIndex()
    {
        if (!NetworkUtils.ConnectedToGame)
            return m_index ?? 1;

        if (!m_index.HasValue)
            UpdateIndex();

        return m_index.Value;
    }

    public void UpdateIndex()
    {
        // Index in the active player list plus one, clamped to 1..2: a missing owner (IndexOf −1)
        // becomes 0 and then 1, and a third player (index 2 → 3) becomes 2.
        m_index = Mathf.Clamp(PunSingleton<NetworkMain>.Instance.GetActivePlayers().IndexOf(Owner) + 1, 1, 2);
    }

    #region PausedMonoBehavior Methods

    protected virtual void OnEnable()
    {
        // Matched by the unsubscriptions in OnDisable, so a disabled wielder stops reacting to
        // pauses and match events.
        Assets.Scripts.Controllers.PauseController.OnMatchPaused += OnPause;

        // Without a SceneControl instance, reset, end-result and sudden-death events are not
        // hooked up.
        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.OnMatchReset += ResetWielder;
            SceneControl.Instance.OnMatchEndResult += OnMatchEnd;
            SceneControl.Instance.OnSuddenDeath += OnSuddenDeath;
        }
    }

    protected virtual void OnDisable()
    {
        // Drops pending ResetPlayer and StartManaRegen invokes, so they cannot fire on a disabled
        // wielder.
        CancelInvoke();

        // Start registers the wielder with PlayerManager; disabling unregisters it.
        PlayerManager.Instance.RemoveWielder(this);

        Assets.Scripts.Controllers.PauseController.OnMatchPaused -= OnPause;

        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.OnMatchReset -= ResetWielder;
            SceneControl.Instance.OnMatchEndResult -= OnMatchEnd;
            SceneControl.Instance.OnSuddenDeath -= OnSuddenDeath;
        }
    }
    #endregion PausedMonoBehavior Methods

    void OnDestroy()
    {
        CancelInvoke();

        // Lets PlayerManager rebuild its list once this object is going away.
        PlayerManager.Instance.UpdateWielderList();

        // Clean up dummy wand if it hasn't already been destroyed.
        // Dummy wand doesn't get cleaned up when player controller wand is destroyed locally.
        if (Dummy != null)
            Destroy(Dummy.gameObject);
    }

    public void OnPlayerDisconnect()
    {
        // Waits one second before ResetPlayer runs.
        Invoke("ResetPlayer", 1f);
    }

    /// <summary>
    /// Resets player and dummy.
    /// </summary>
    private void ResetPlayer()
    {
        // Restores full stats first, then returns the local player or the dummy to its starting
        // state.
        UpdateWielderName();
        ResetPlayerStats();

        if (Player != null)
        {
            Player.OnPlayerDisconnected();
        }
        else if (Dummy != null)
        {
            Dummy.Start();
        }
    }

    public void OnPause(bool pause)
    {
        IsPaused = pause;
    }

    #region Network Methods

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Photon calls this on observed components; the virtual SerializeView lets subclasses
        // change the payload.
        SerializeView(stream, info);
    }

    /// <summary>
    /// Sends player transform data and vital stats when player is the owner of this GameObject or receives the same data from said owner.
    /// Both the owner and other players will exit this method with the same data.
    /// </summary>
    protected virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Reads must mirror writes exactly: head rotation, head position, offset position, offset
        // rotation, HP, mana, then the four hand values only when SyncHands is true. If the two
        // sides disagree on SyncHands, the stream goes out of order and the casts below fail.
        if (stream.isWriting)
        {
            stream.SendNext(DummyHeadRot);
            stream.SendNext(DummyHeadPos);
            stream.SendNext(DummyOffsetPos);
            stream.SendNext(DummyOffsetRot);

            stream.SendNext(HP);
            stream.SendNext(Mana);

            if (SyncHands)
            {
                stream.SendNext(RightHandPos);
                stream.SendNext(LeftHandPos);
                stream.SendNext(RightHandRot);
                stream.SendNext(LeftHandRot);
            }
        }
        else
        {
            // The remote copy takes HP and mana straight from the owner, which is why UpdateHP and
            // TakeDamage do nothing to HP on non-owners.
            DummyHeadRot = (Quaternion)stream.ReceiveNext();
            DummyHeadPos = (Vector3)stream.ReceiveNext();
            DummyOffsetPos = (Vector3)stream.ReceiveNext();
            DummyOffsetRot = (Quaternion)stream.ReceiveNext();

            HP = (float)stream.ReceiveNext();
            Mana = (float)stream.ReceiveNext();

            if (SyncHands)
            {
                RightHandPos = (Vector3)stream.ReceiveNext();
                LeftHandPos = (Vector3)stream.ReceiveNext();
                RightHandRot = (Quaternion)stream.ReceiveNext();
                LeftHandRot = (Quaternion)stream.ReceiveNext();
            }

            // Use the new synced info to update the dummy player.
            // Do not call these methods if the player controller is sending OR receiving as there is no need to send/sync its own data.
            NetworkSyncDummyTransforms();
        }
    }
    #endregion Network Methods

    #region Setup Methods

    /// <summary>
    /// Called once during network instantiation.
    /// /// The sender would be the one owning this wand.
    /// </summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Guards against a second instantiation callback spawning another pawn.
        if (m_instantiated) { return; }
        else { m_instantiated = true; }

        // The sender owns this object; storing it stops Owner from falling back to the local
        // player.
        Owner = info.sender;

        // The owning client gets a controllable PlayerControl, and all others get a Dummy driven
        // by synced data.
        if (info.sender.isLocal)
            SpawnPlayerControl(false);
        else
            SpawnDummy();
    }

    protected virtual void Start()
    {
        // When the object was not network-instantiated (for example, offline), OnPhotonInstantiate
        // never ran, so the local pawn is spawned here.
        if (!m_instantiated)
        {
            SpawnPlayerControl(true);
        }

        // Wand spawning waits for asset bundles; SpawnWand itself returns early on non-local
        // instances.
        if (MonoSingleton<Assets.Scripts.Platform.AssetHandler>.Instance.HasLoaded)
            SpawnWand();
        else
            MonoSingleton<Assets.Scripts.Platform.AssetHandler>.Instance.OnBundlesLoaded += SpawnWand;

        PlayerManager.Instance.AddWielder(this);

        // In the basement the player starts at half health: spawning set HP to 100, so this leaves
        // 50 on the local instance.
        if (GameControl.InBasement)
            UpdateHP(-50f);

        if (m_manaRegSpeed <= 0f)
            m_manaRegSpeed = 8f;
    }

    protected virtual void Update()
    {
        // While paused, nothing is copied, regenerated or moved.
        if (IsPaused)
            return;

        if (Player != null)
        {
            UpdatePlayerTransforms();

            // The comparison to false also skips regeneration when there is no SceneControl
            // (null?.GameOver is null). The flag is set by StartManaRegen and cleared by
            // UpdateMana when mana reaches 100.
            if (PunSingleton<SceneControl>.Instance?.GameOver == false && m_regenerateMana)
                UpdateMana(ManaRegenSpeed * Time.deltaTime);
        }
        else if (Dummy != null)
        {
            // Returns when the game is over or no SceneControl exists; either way, the dummy stops
            // updating.
            if (PunSingleton<SceneControl>.Instance?.GameOver != false)
                return;

            // Hide the dummy while it is too far away from its tile.
            if (CurrentTile != null && (transform.position - CurrentTile.transform.position).sqrMagnitude > 5f)
            {
                if (Dummy.Movement.RenderersEnabled)
                    Dummy.Movement.SetRenderersEnabled(false);

                return;
            }

            if (!Dummy.Movement.RenderersEnabled)
                Dummy.Movement.SetRenderersEnabled(true);

            // Movement reads the poses held by this wielder.
            Dummy.Movement.UpdateMovement(this);
        }
    }

    /// <summary>
    /// Match specific player updates.
    /// </summary>
    protected void UpdatePlayerTransforms()
    {
        // Keeps this wielder at the player's view point in world space by adding the camera pivot
        // offset to the player root.
        transform.position = Player.transform.position + Player.Aim.GetCameraPivot().localPosition;
        transform.rotation = Player.transform.rotation * Player.Aim.GetCameraPivot().localRotation;

        // Without a camera pivot, only the world transform is updated, and the synced poses keep
        // their previous values.
        if (Player.CameraPivotTransform == null)
            return;

        // Update in game transforms.
        if (GameControl.Instance.Platform.AllowsPositionTracking)
        {
            // Clamp height offset if head moves unnaturaly high or too much below.
            Vector3 headLocalPos = Player.CameraPivotTransform.parent.localPosition;
            // With positional tracking, for example, a head height of 1.8 is sent as 1.55 and 0.9
            // as 1.1.
            headLocalPos.y = Mathf.Clamp(headLocalPos.y, 1.1f, 1.55f);
            DummyHeadPos = headLocalPos;
        }
        else
        {
            Vector3 headLocalPos = Player.CameraPivotTransform.parent.localPosition;
            // Without positional tracking, the height is fixed at 1.43, while x and z still follow
            // the pivot's parent.
            headLocalPos.y = 1.43f;
            DummyHeadPos = headLocalPos;
        }

        // Combines parent and pivot rotations so the dummy receives the full head orientation
        // relative to the pawn.
        DummyHeadRot = Player.CameraPivotTransform.parent.localRotation * Player.CameraPivotTransform.localRotation;

        DummyOffsetPos = Player.Aim.GetCameraPivot().localPosition;
        DummyOffsetRot = Player.Aim.GetCameraPivot().localRotation;

        if (SyncHands)
        {
            if (Player.Aim.RightHandSyncTransform != null)
            {
                // Position comes from the sync transform's parent, and rotation is the parent's
                // rotation times the transform's own.
                RightHandPos = Player.Aim.RightHandSyncTransform.parent.localPosition;
                RightHandRot = Player.Aim.RightHandSyncTransform.parent.localRotation * Player.Aim.RightHandSyncTransform.localRotation;
            }

            if (Player.Aim.LeftHandSyncTransform != null)
            {
                LeftHandPos = Player.Aim.LeftHandSyncTransform.parent.localPosition;
                LeftHandRot = Player.Aim.LeftHandSyncTransform.parent.localRotation * Player.Aim.LeftHandSyncTransform.localRotation;
            }
        }
    }

    /// <summary>    
    /// Always sync head position to the dummy. Hands are only synced if in certain input settings. 
    /// - Head/Hand position is cached in coordinates local to the parent in PlayerControl, the dummy model.
    /// - This is only used for sending and receiving local positions from the dummy's perspective.
    /// - Both dummy and it's target must by in sync after receiving local synced data.
    /// </summary>
    protected void NetworkSyncDummyTransforms()
    {
        // After game over, incoming poses no longer move the dummy.
        if (PunSingleton<SceneControl>.Instance?.GameOver == true)
            return;

        // Converts the dummy-local head position into world space to test it against the tile
        // area.
        Vector3 networkPlayerHeadPosition = Dummy.transform.TransformPoint(DummyHeadPos);
        if (CurrentTile != null && 
            !TileAreaController.Instance.IsInsideTileArea(networkPlayerHeadPosition, CurrentTile))
        {
            // A head outside its tile is pulled to a point inside the area. The hands are shifted
            // by the same offset to stay with the head, and the corrected head is stored back in
            // dummy-local coordinates.
            Vector3 validNetworkPosition = TileAreaController.Instance.GetPositionInsideTileArea(networkPlayerHeadPosition, CurrentTile.transform.position);
            Vector3 offset = validNetworkPosition - networkPlayerHeadPosition;

            RightHandPos += offset;
            LeftHandPos += offset;

            DummyHeadPos = Dummy.transform.InverseTransformPoint(validNetworkPosition);
        }

        // Hands the head and offset poses to the dummy's IK targets.
        Dummy.Movement.UpdateHeadIkTargetTransform(DummyHeadPos, DummyHeadRot);
        Dummy.Movement.UpdateOffsetTargetTransform(DummyOffsetPos, DummyOffsetRot);

        if (SyncHands)
        {
            Dummy.Movement.UpdateHandTargetTransforms(RightHandPos, LeftHandPos, RightHandRot, LeftHandRot);
        }
    }

    public void UpdateWielderName()
    {
    }

    public virtual void SpawnPlayerControl(bool locally)
    {
        // Resets stats before the pawn exists, so the new player starts at 100 HP and 100 mana.
        ResetPlayerStats();

        SpawnPawn();
    }


    public void SpawnDummy()
    {
        // Same spawn path as the player, but it loads the character-specific dummy prefab.
        SpawnPawn(true);
    }

    protected void SpawnPawn(bool spawnDummy = false)
    {
        UpdateWielderName();

        // The dummy prefab path is "Dummies/" plus the CharacterType name cast from the owner's C0
        // property; the local pawn uses the PlayerController resource.
        var resourceId = spawnDummy ? $"Dummies/{(CharacterType)(int)PlayerProperty.GetPlayerProperty("C0", Owner)}" : "PlayerController";

        var source = Resources.Load(resourceId);
        // With no prefab found, nothing is spawned and Player or Dummy stays unset.
        if (source == null)
        {
            return;
        }

        var instance = Instantiate(source, transform.position, Quaternion.Euler(Vector3.forward)) as GameObject;

        if (spawnDummy)
        {
            // Back-references let the pawn reach its wielder's stats and synced poses.
            Dummy = instance.GetComponent<Assets.Scripts.Player.Dummy>();
            Dummy.m_wielder = this;
        }
        else
        {
            Player = instance.GetComponent<Assets.Scripts.Player.PlayerControl>();
            Player.Wielder = this;

            // Teleport is read from the same PlayerController instance and linked back to this
            // wielder.
            Teleport = instance.GetComponent<Assets.Scripts.Player.TeleportHandler>();
            Teleport.Wielder = this;
        }
    }

    /// <summary>
    /// Player controller spawns its own wand.
    /// </summary>
    protected virtual void SpawnWand()
    {
        // Only the owner creates a wand; other clients receive it through network instantiation.
        if (!IsLocal) { return; }

        // Passes this wielder's view ID as instantiation data for the created wand.
        object[] instantiationData = { photonView.viewID };
        GameObject wand = NetworkUtils.Instantiate("Wand", Player.transform.position, Quaternion.Euler(Vector3.forward), 0, instantiationData);

        // Offline, the wand is parented to the player at its origin; online, it is left unparented
        // here.
        if (!NetworkUtils.ConnectedToGame)
        {
            wand.transform.SetParent(Player.transform);
            wand.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Spawns the correct wand mesh into the dummy/player wand based on wand type.
    /// </summary>
    public void SpawnWandMesh(Transform wandParent)
    {
        // A null parent throws a UnityException, so callers must pass the wand's transform.
        if (wandParent == null)
        {
            throw new UnityException("Wielder | No wand parent!");
        }

        // The owner's C4 property, cast to WandType, selects the mesh prefab under "Wands/".
        var wandType = (WandType)(int)PlayerProperty.GetPlayerProperty("C4", Owner);
        // Spawn wand mesh
        GameObject wandMesh = Instantiate(Resources.Load("Wands/" + wandType.ToString())) as GameObject;

        // If the prefab fails to load, placement is skipped but the loadout below is still
        // updated; the mesh is shown at 0.6 scale.
        if (wandMesh != null)
        {
            wandMesh.transform.SetParent(wandParent);
            wandMesh.transform.localPosition = Vector3.zero;
            wandMesh.transform.localRotation = Quaternion.identity;
            wandMesh.transform.localScale = Vector3.one * 0.6f;
        }

        // This will create the proper wand ui texts and currently equipped spell effects.
        // Applies to both local and networked wands.
        Player.ChangeWandLoadout();

        // Create the right spell ui slots based on loadout and spell count/type, show selected spell and character color outline.
        Player.UpdateLoadout(wandParent.GetComponent<Assets.Scripts.Wand.PlayerWand>());
    }

    #endregion Setup Methods

    /// <summary>
    /// Match start/stop specific method.
    /// </summary>
    public void ResetPlayerStats()
    {
        // Returns local HP and mana to 100, stops regeneration, re-arms the first-blood check, and
        // zeroes the HP, MA, DD and G0 properties written without an explicit owner.
        HP = 100f;
        Mana = 100f;
        m_manaRegMultiplier = 1f;
        m_regenerateMana = false;
        m_checkFirstBlood = true;

        PlayerProperty.SetPlayerProperty("HP", 100);

        m_manaUsedTotal = 0f;
        PlayerProperty.SetPlayerProperty("MA", 0);

        DamageReceivedTotal = 0f;
        PlayerProperty.SetPlayerProperty("DD", 0);

        IsInvincible = false;
        PlayerProperty.SetPlayerProperty("G0", false);
    }

    /// <summary>
    /// Sets if player has the ability to teleport or not.
    /// </summary>
    public void SetTeleportActive(bool enable)
    {
        // Refreshes tile availability, so tiles reflect the new teleport ability at once.
        CanTeleport = enable;

        if (TileManager.Instance != null)
            TileManager.Instance.UpdateTileAvailability();
    }

    /// <summary>
    /// Changes targets stat with value and the heartbeat state depending on what value the change resulted in.
    /// </summary>
    public virtual void UpdateHP(float changeValue)
    {
        // Online, only the owner changes HP; other clients receive it through SerializeView.
        if (NetworkUtils.ConnectedToGame && !IsLocal) { return; }

        // Healing while cursed hurts instead.
        if (IsCurseActive && changeValue > 0f)
        {
            // The heal amount becomes OnceContinuous damage through TakeDamage, so invincibility
            // and armor still apply; for example, +10 while cursed ends in UpdateHP(−10).
            TakeDamage(DamageType.OnceContinuous, changeValue, Vector3.forward);
            return;
        }

        // Clamped: HP 95 + 10 gives 100, and HP 5 − 20 gives 0.
        HP = Mathf.Clamp(HP + changeValue, 0, 100f);

        // Above 65 the heartbeat stops. At 65 or below, a heartbeat starts only if none is
        // playing: critical below 25, danger from 25 to 65. A running beat is kept until HP rises
        // above 65.
        if (HP > 65)
        {
            if (Player.SfxHandler.IsActive)
                Player.SfxHandler.StopHeartBeat();
        }
        else if (!Player.SfxHandler.IsActive)
        {
            if (HP < 25)
            {
                Player.SfxHandler.StartHeartBeatCritical();
            }
            else
            {
                Player.SfxHandler.StartHeartBeatDanger();
            }
        }
    }

    /// <summary>
    /// Handles player/dummy taking damage.
    /// Reduce dmg before doing damage or adding dmg. If dmg is negative it will instead heal the target.s
    /// Local: set round status.
    /// Network: send event to player.
    /// </summary>
    public bool TakeDamage(DamageType dmgType, float dmg, Vector3 hitNormal)
    {
        // On non-owner copies, damage is not applied here: a hit animation is broadcast (forward
        // when the hit normal points along this transform's forward, dot > 0), outgoing commands
        // are flushed immediately, and the call reports success.
        if (NetworkUtils.ConnectedToGame && !IsLocal)
        {
            SetAnimationState(Vector3.Dot(transform.forward, hitNormal) > 0 ? AnimationType.HitSmallForward : AnimationType.HitSmallBack,
                false, 0f);

            PhotonNetwork.networkingPeer.SendOutgoingCommands();
            return true;
        }

        // Zero or negative damage follows the healing path, since UpdateHP receives −dmg.
        bool dealDamage = dmg > 0;

        // Paused, invincible, game-over or countdown states reject the hit and return false.
        if (!CanTakeDamage(dmgType, out var message))
        {
            return false;
        }

        if (dealDamage && IsArmorActive)
        {
            // Armor scales damage, for example 40 × (1 − 0.25) = 30; Continuous damage is reduced
            // without triggering OnArmorHit.
            dmg *= (1f - Wand.Armor.DeflectValue);
            if (dmgType != DamageType.Continuous)
                Wand.OnArmorHit();
        }
        else if (Player?.StatsHandler != null)
        {
            // Without active armor, or when healing, the stats handler shows stat 0 instead.
            Player.StatsHandler.ShowStat(0);
        }

        // Checked after armor, so 40 reduced to 30 uses the small haptics because the test is
        // strictly greater than 30.
        if (dmg > 30f)
        {
            GameControl.Instance.Platform.TriggerHaptics(m_takeDamageHapticsBig, true);
        }
        else
        {
            GameControl.Instance.Platform.TriggerHaptics(m_takeDamageHapticsSmall, true);
        }

        // HP changes only after the match has started or in the basement, and only positive damage
        // adds to DamageReceivedTotal.
        if (PunSingleton<SceneControl>.Instance.MatchStarted || GameControl.InBasement)
        {
            UpdateHP(-dmg);

            if (dealDamage) { DamageReceivedTotal += dmg; }
        }

        // The first processed hit after a reset writes this wielder's view ID into room property
        // G0 if it still holds zero or less; the check is then disabled until the next reset.
        if (m_checkFirstBlood)
        {
            if ((int)RoomProperty.GetRoomProperty("G0") <= 0)
                RoomProperty.SetRoomProperty("G0", ViewID);

            m_checkFirstBlood = false;
        }

        m_currentDamageType = dmgType;

        // HP below 1 (for example 0.4) counts as death and is set to 0. The basement resets the
        // match; otherwise sounds stop, PlayerDeath receives the facing dot, and the dead state is
        // broadcast.
        if (HP < 1)
        {
            HP = 0f;

            if (GameControl.InBasement)
            {
                PunSingleton<SceneControl>.Instance.ResetMatch();
            }
            else if (Player != null)
            {
                Player.SfxHandler.CancelInvoke();
                Player.SfxHandler.StopAllCoroutines();

                PlayerDeath(Vector3.Dot(Player.transform.forward, hitNormal));

                SetAnimationState(AnimationType.Dead, true, 0f);
            }
        }
        else if (dealDamage)
        {
            // A survived hit plays a hit sound, flagged for continuous damage.
            Player.SfxHandler.PlayHitSound(true, (m_currentDamageType == DamageType.Continuous));
        }

        return true;
    }

    protected bool CanTakeDamage(DamageType type, out string message)
    {
        // Reasons are checked in order, and the first match wins; an empty message means damage is
        // allowed.
        message = string.Empty;

        if (IsPaused)
            message = "Match is paused.";
        else if (IsInvincible)
            message = "Player is invincible.";
        else if (PunSingleton<SceneControl>.Instance.GameOver)
            message = "Game over!";
        else if (CountdownHandler.Instance.IsCountdownActive)
            message = "Counting down!";

        return string.IsNullOrEmpty(message);
    }

    protected virtual void PlayerDeath(float dot)
    {
        // Prevents ending the match a second time once it is over.
        if (PunSingleton<SceneControl>.Instance.GameOver) return;

        if (Player != null && Player.Wand != null)
            Player.Wand.UI.ToggleUI(false, true, true, true);

        Wielder opponentWielder;
        // The opponent's view ID is reported as the winner, or −1 when no opponent can be found.
        if (PlayerManager.Instance.CanGetOpponentWielder(ViewID, out opponentWielder))
        {
            PunSingleton<SceneControl>.Instance.EndMatch(opponentWielder.ViewID);
        }
        else
        {
            PunSingleton<SceneControl>.Instance.EndMatch(-1);
        }
    }

    public void SetManaInfinite(bool enable)
    {
        ManaIsInfinite = enable;
    }

    #region Mana

    public void ChangeManaUsed(float changeValue)
    {
        m_manaUsedTotal += changeValue;
    }

    /// <summary>
    /// Change mana by changeValue.
    /// After a delay mana reg will start.
    /// </summary>
    public void ChangeMana(float changeValue, bool blockManaReg = false)
    {
        // Trailer connections never change mana; online, only the owning client's instance does.
        if (NetworkMain.IsExpectedConnectionType(ConnectionType.Trailer))
            return;
        else if (NetworkUtils.ConnectedToGame && photonView.owner != null && !photonView.owner.isLocal)
            return;

        // Any change pauses regeneration until StartManaRegen turns it back on.
        m_regenerateMana = false;

        UpdateMana(changeValue);
        if (changeValue < 0)
        {
            // Spending is tracked as a positive total: a change of −15 adds 15.
            m_manaUsedTotal += (changeValue * -1);
        }

        // With blockManaReg, regeneration stays off until a later ChangeMana schedules it.
        if (blockManaReg) return;

        // Re-scheduling pushes regeneration back on every change: casts at 0s and 0.3s with a 0.5s
        // delay start regeneration at 0.8s.
        if (m_manaRegDelay > 0f)
        {
            CancelInvoke("StartManaRegen");
            Invoke("StartManaRegen", m_manaRegDelay);
        }
        else
        {
            StartManaRegen();
        }
    }

    #endregion Mana

    /// <summary>
    /// Save match vital stat info to player properties when match ends.
    /// </summary>
    public void SetStats()
    {
        if (Player != null)
            Player.ToggleInputActive(false, false);

        // HP is floored into the property: 42.7 becomes 42.
        PlayerProperty.SetPlayerProperty("HP", Mathf.FloorToInt(HP), Owner);

        UpdatePlayerPropertyManaUsed();
        UpdatePlayerPropertyDamageDealt();

        // Non-master clients report stats; the master only does so in debug connections with fewer
        // than two players.
        if (!PhotonNetwork.isMasterClient ||
            (NetworkMain.IsExpectedConnectionType(ConnectionType.Debug) && PlayerManager.Instance.PlayerCount < 2))
        {
            PunSingleton<SceneControl>.Instance.StatsUpdated();
        }
    }

    /// <summary>
    /// Update player property with the mana they've used.
    /// </summary>
    public void UpdatePlayerPropertyManaUsed()
    {
        PlayerProperty.SetPlayerProperty("MA", Mathf.FloorToInt(m_manaUsedTotal), Owner);
    }

    /// <summary>
    /// Update player property with damage taken committed by the opponent wielder.
    /// </summary>
    void UpdatePlayerPropertyDamageDealt()
    {
        Wielder opponentWielder;
        // Damage this wielder received is written to the opponent's DD property as damage they
        // dealt, and only when an opponent is found.
        if (PlayerManager.Instance.CanGetOpponentWielder(ViewID, out opponentWielder))
            PlayerProperty.SetPlayerProperty("DD", Mathf.FloorToInt(DamageReceivedTotal), opponentWielder.Owner);
    }

    #region Mana Methods

    private void StartManaRegen()
    {
        // After a delay start mana reg.
        m_regenerateMana = true;
    }

    void RegenerateMana()
    {
    }

    protected void UpdateMana(float changeValue)
    {
        // Clamped to 0–100; overflowing also stops regeneration, so 98 + 4 gives 100 and Update
        // stops adding mana.
        float newMana = Mana + changeValue;
        if (newMana > 100)
        {
            newMana = 100;
            m_regenerateMana = false;
        }
        else if (newMana < 0)
        {
            newMana = 0;
        }

        Mana = newMana;
    }

    public void SetManaRegenMultiplier(int multiplier)
    {
    }

    #endregion Mana Methods

    public void SetCurrentTile(int tileId)
    {
        // Buffered RPC so clients joining later also learn the tile; offline, it is applied
        // directly.
        PlayerProperty.SetPlayerProperty("TI", tileId);

        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("PunSetDummyTile", PhotonTargets.OthersBuffered, tileId);
        }
        else
        {
            PunSetDummyTile(tileId);
        }
    }

    [PunRPC]
    protected void PunSetDummyTile(int tileId)
    {
        // tileId is a PhotonView ID; an unknown view, or one without a Tile, is ignored.
        PhotonView view = PhotonView.Find(tileId);
        if (view == null) { return; }

        Tile tile = view.GetComponent<Tile>();
        if (tile == null) { return; }

        // Stored for CurrentTile on remote instances and attached to the dummy.
        m_currentTile = tile;
        if (Dummy != null)
            Dummy.SetConnectedTile(tile, false);
    }

    #region Animation Methods

    public void SetAnimationState(AnimationType animation)
    {
        SetAnimationState(animation, false, 0f);
    }

    /// <summary>
    /// Offline, it plays directly; online, it goes only to other clients, so the sender does not
    /// replay it on itself.
    /// </summary>
    public void SetAnimationState(AnimationType animation, bool boolValue, float floatValue)
    {
        if (!NetworkUtils.ConnectedToGame)
            PlayAnimation((int)animation, boolValue, floatValue);
        else if (photonView != null && photonView.owner != null)
            photonView.RPC("PlayAnimation", PhotonTargets.Others, (int)animation, boolValue, floatValue);
    }

    [PunRPC]
    private void PlayAnimation(int animation, bool boolValue, float floatValue)
    {
        // Only dummies animate; an instance holding a PlayerControl ignores the call.
        if (Dummy == null || Dummy.Movement == null) { return; }

        // floatValue drives the walk blend parameters and the shield layer weight (layer 4),
        // boolValue drives charge and death, and unlisted types are ignored.
        switch ((AnimationType)animation)
        {
            case AnimationType.WalkForward:
                Dummy.Movement.Animator.SetFloat("forward", floatValue);
                break;
            case AnimationType.WalkRight:
                Dummy.Movement.Animator.SetFloat("right", floatValue);
                break;

            case AnimationType.HitSmallForward:
                Dummy.OnHit("hit_small_forward");
                break;
            case AnimationType.HitSmallBack:
                Dummy.OnHit("hit_small_back");
                break;
            case AnimationType.HitSmallRight:
                Dummy.OnHit("hit_small_right");
                break;
            case AnimationType.HitSmallLeft:
                Dummy.OnHit("hit_small_left");
                break;

            case AnimationType.CastSmall:
                Dummy.Movement.Animator.SetTrigger("cast_spell_small");
                break;
            case AnimationType.CastMedium:
                Dummy.Movement.Animator.SetTrigger("cast_spell_medium");
                break;
            case AnimationType.CastLarge:
                Dummy.Movement.Animator.SetTrigger("cast_spell_big");
                break;
            case AnimationType.CastArea:
                Dummy.Movement.Animator.SetTrigger("cast_spell_area");
                break;
            case AnimationType.CastShield:
                Dummy.Movement.Animator.SetLayerWeight(4, floatValue);
                break;
            case AnimationType.CastCharge:
                Dummy.Movement.Animator.SetBool("cast_spell_charge", boolValue);
                break;
            case AnimationType.Dead:
                Dummy.SetDead(boolValue);
                break;
        }
    }

    #endregion Animation Methods

    #region Callbacks

    /// <summary>
    /// Overrides and caches the hand-sync choice, which later SyncHands reads then return.
    /// </summary>
    public bool ShouldSyncHands(bool syncHands)
    {
        m_syncHands = syncHands;
        return m_syncHands.Value;
    }

    private bool ShouldSyncHands()
    {
        // Hands sync when the owner's P0 property, read as an int, contains the Hand flag; without
        // an owner, they do not.
        m_syncHands = (Owner != null) ? AimInput.Hand.ContainsFlag((int)PlayerProperty.GetPlayerProperty("P0", Owner)) : false;
        return m_syncHands.Value;
    }

    private void OnSuddenDeath()
    {
        // Raises regeneration to 1.5×, so 8 becomes 12 per second until a reset.
        m_manaRegMultiplier = 1.5f;
    }

    public void SetManaRegenMultiplier(float value)
    {
        m_manaRegMultiplier = value;
    }

    private void OnMatchEnd(EndState endState)
    {
        // Only the local player reacts; remote copies keep their last synced state.
        if (!IsLocal)
            return;

        CancelInvoke("RegenerateMana");

        // Input is disabled when the match ends; a win adds to matches won, the Winner achievement
        // and the owner's SC property.
        Player.ToggleInputActive(false, true);

        Player.Aim.SetAimReticle(ReticleType.Default);

        if (endState == EndState.Won)
        {
            GameControl.Instance.Player.IncrementMatchesWon();
            GameControl.Instance.IncrementAchievement(WandsAchievement.Winner, 1);

            PlayerProperty.AddPlayerProperty("SC", 1, Owner);
        }
    }

    /// <summary>
    /// Resets the wielders score.
    /// </summary>
    protected virtual void ResetWielder()
    {
        // Only the local wielder clears its PU property, stays in the game and restores full
        // stats.
        if (!IsLocal)
            return;

        PlayerProperty.SetPlayerProperty("PU", 0, Owner);

        GameControl.Instance.StayInGame();

        ResetPlayerStats();
    }

    #endregion Callbacks

    /// <summary>
    /// Changes player tag for firstperson/ragdoll toggling.
    /// </summary>
    /// <param name="newTag"></param>
    public void SetPlayerTag(string newTag)
    {
        // The tag goes on the pawn root and every child collider; the Player takes priority over
        // the Dummy.
        if (Player != null)
        {
            Player.tag = newTag;
            foreach (Collider col in Player.GetComponentsInChildren<Collider>())
            {
                col.tag = newTag;
            }
        }
        else if (Dummy != null)
        {
            Dummy.tag = newTag;
            foreach (Collider col in Dummy.GetComponentsInChildren<Collider>())
            {
                col.tag = newTag;
            }
        }
    }

    public void WriteDebug(string debugMsg)
    {
        if (m_debug == null)
            return;

        // Active only in debug connections: repeated identical messages are skipped, remote owners
        // get their text cleared, and outside debug the text object is hidden.
        if (NetworkMain.IsExpectedConnectionType(ConnectionType.Debug))
        {
            if (m_previousDebugMsg == debugMsg)
                return;

            m_previousDebugMsg = debugMsg;

            if (Owner != null && !Owner.isLocal)
            {
                if (!string.IsNullOrEmpty(m_debug.text))
                    m_debug.text = string.Empty;

                return;
            }

            StringBuilder debugText = new StringBuilder();
            debugText.Append("Wielder Debug Msg: ").Append(debugMsg);

            m_debug.text = debugText.ToString();
        }
        else if (m_debug.gameObject.activeInHierarchy)
        {
            m_debug.gameObject.SetActive(false);
        }
    }
}

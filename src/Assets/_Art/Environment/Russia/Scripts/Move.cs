/*
 * Moves a rigidbody back and forth between its starting position and that position plus a fixed
 * offset, easing each leg over m_moveTime seconds and playing attached audio as each leg starts.
 * Two values drive progress: a leg index whose parity picks the direction, and the time the leg
 * began. When connected with m_networkSync set, the master client writes them to room properties
 * "M0" and "M1" and clients read them back; otherwise they live in local fields. Movement begins
 * two seconds after enabling, and each finished leg immediately starts the next. Match pause
 * events freeze the current leg and later resume it from the same point.
 */
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;

[RequireComponent(typeof (PhotonView), typeof (Rigidbody))]
public class Move : PunBehaviour, IPauseObject {
    [Header("Move")] [SerializeField]
    private Vector3 m_endPosOffset;
    [SerializeField] private AudioSource[] m_audioSources;

    private Vector3 m_startPosition;
    private Vector3 m_endPosition;
    protected Rigidbody m_rigidBody;
    protected bool m_move = false;
    /// <summary>
    /// Duration of one leg in seconds; FixedUpdate divides elapsed time by it.
    /// </summary>
    [SerializeField] protected float m_moveTime = 12;
    [SerializeField] protected bool m_networkSync = true;
    protected float m_startTime;
    protected float m_pauseTime;
    [Header("Sound")] [SerializeField] private bool m_playSound = true;
    /// <summary>
    /// Starts at -1 so the first SetMoveProperties call advances it to 0, making the first leg an
    /// even, outward one.
    /// </summary>
    protected int m_moveIndex = -1;
    /// <summary>
    /// Only the first StartMovement advances the leg itself; later calls come from FixedUpdate,
    /// which has already advanced it.
    /// </summary>
    protected bool m_first = true;

    public bool IsMoving { get { return m_move; } }
    public bool IsPaused { get; set; }

    /// <summary>
    /// Start time of the current leg: room property "M1" when connected and synced, otherwise the
    /// local m_startTime.
    /// </summary>
    protected float MoveTime {
        get { return NetworkUtils.ConnectedToGame && m_networkSync ? (float) PhotonNetwork.room.customProperties["M1"] : m_startTime; }
    }

    /// <summary>
    /// Leg counter: room property "M0" when connected and synced, otherwise m_moveIndex; even means
    /// start-to-end, odd means end-to-start.
    /// </summary>
    protected int MoveIndex {
        get { return NetworkUtils.ConnectedToGame && m_networkSync ? (int) RoomProperty.GetRoomProperty("M0") : m_moveIndex; }
    }

    //--------------------------------------------------------------------------
    protected virtual void OnEnable () {
        SceneControl.sm_allMovingObjects.Add (this);
        PauseController.OnMatchPaused += OnPause;
        // Components are enabled after scene init, so this will let other movement scripts get enabled first.
        Invoke ("StartMovement", 2);
    }

    protected virtual void OnDisable () {
        // Cancels a StartMovement still pending from OnEnable, so a quick disable does not start
        // movement later.
        CancelInvoke ();
        SceneControl.sm_allMovingObjects.Remove (this);
        PauseController.OnMatchPaused -= OnPause;

        // Stop if disable. Handler should set m_move to true.
        m_move = false;
    }

    protected virtual void Start () {
        m_startPosition = transform.position;
        // The offset is added in world space to the position captured here, so the object must sit
        // at its start point when Start runs.
        m_endPosition = transform.position + m_endPosOffset;
        m_rigidBody = GetComponent<Rigidbody> ();
        if (m_rigidBody == null) {
            enabled = false;
        }
    }

    protected virtual void FixedUpdate () {
        if (!m_move || SceneControl.Instance == null) {
            return;
        }
        // Legs past the first are held while the room clock still reads about zero; only leg 0 may
        // run then.
        if (TimeManager.Instance.CurrentRoomTime < 0.001f && MoveIndex > 0) {
            return;
        }
        // Interp from start to finish
        float timeDiff = (m_networkSync ? TimeManager.Instance.CurrentRoomTime : Time.time) - MoveTime;
        // Example: with m_moveTime 12 and 6 seconds elapsed, lerp is 0.5; clamping holds it at 0
        // before the start time and at 1 after the leg ends.
        float lerp = Mathf.Clamp01 (timeDiff / m_moveTime);
        // Parity picks the direction: leg 0 goes from start to end, leg 1 comes back, and leg 2
        // goes out again.
        if (MoveIndex%2 == 0) {
            m_rigidBody.MovePosition (Vector3.Lerp (m_startPosition, m_endPosition, MathUtils.SmoothStep (lerp)));
        } else {
            m_rigidBody.MovePosition (Vector3.Lerp (m_endPosition, m_startPosition, MathUtils.SmoothStep (lerp)));
        }
        // Move complete.
        if (Mathf.Approximately (lerp, 1)) {
            m_move = false;
            SetMoveProperties ();
            StartMovement ();
        }
    }
    
    //--------------------------------------------------------------------------
    public virtual void StartMovement () {
        if (m_first) {
            SetMoveProperties ();
            m_first = false;
        }
        PlaySound ();
        m_move = true;
    }

    public void PauseMovement () {
        m_move = false;
        // Stores how far into the current leg the object was, for example 5 seconds.
        m_pauseTime = (m_networkSync ? TimeManager.Instance.CurrentRoomTime : Time.time) - MoveTime;
        StopSound ();
    }

    public void UnPauseMovement () {
        // Keeps the same leg and back-dates its start by the stored elapsed time. Resuming at time
        // 100 after pausing 5 seconds in gives a start of 95, so the object continues from where
        // it stopped.
        SetMoveProperties (MoveIndex, (m_networkSync ? TimeManager.Instance.CurrentRoomTime : Time.time) - m_pauseTime);
        m_move = true;
    }

    //--------------------------------------------------------------------------
    protected virtual void SetMoveProperties () {
        // Advances to the next leg, starting now; networked non-master clients do nothing and rely
        // on the master's room properties.
        if (!NetworkUtils.ConnectedToGame || !m_networkSync) {
            SetMoveProperties (m_moveIndex + 1, Time.time);
        } else if (PhotonNetwork.isMasterClient) {
            SetMoveProperties (MoveIndex + 1, TimeManager.Instance.CurrentRoomTime);
        }
    }

    private void SetMoveProperties (int moveIndex, float startTime) {
        if (!NetworkUtils.ConnectedToGame || !m_networkSync) {
            m_moveIndex = moveIndex;
            m_startTime = startTime;
        } else if (PhotonNetwork.isMasterClient) {
            Hashtable hashtable = new Hashtable {
                {"M0", moveIndex},
                {"M1", startTime}
            };

            // With no expected values, the write is unconditional.
            PhotonNetwork.room.SetCustomProperties (hashtable, null, false);
        }
    }

    protected void PlaySound () {
        if (!m_playSound) {
            return;
        }
        // Sources not assigned in the inspector are looked up once among the children on first
        // play, then cached for StopSound.
        if (m_audioSources == null || m_audioSources.Length == 0) {
            m_audioSources = GetComponentsInChildren<AudioSource> ();
        }
        if (m_audioSources.Length == 1) {
            m_audioSources [0].Play ();
        } else if (m_audioSources.Length > 1) {
            for (int i = 0; i < m_audioSources.Length; i++) {
                m_audioSources [i].Play ();
            }
        }
    }

    private void StopSound () {
        // StopSound never searches the children, so it stops only sources already cached by
        // PlaySound or set in the inspector.
        if (m_audioSources == null || m_audioSources.Length == 0) {
            return;
        }
        if (m_audioSources.Length == 1) {
            m_audioSources [0].Stop ();
        } else if (m_audioSources.Length > 1) {
            for (int i = 0; i < m_audioSources.Length; i++) {
                m_audioSources [i].Stop ();
            }
        }
    }

    /// <summary>
    /// Pause event handler subscribed in OnEnable; true freezes the leg and its sound, and false
    /// resumes both.
    /// </summary>
    public void OnPause (bool pause) {
        IsPaused = pause;
        if (pause) {
            PauseMovement ();
        } else {
            UnPauseMovement ();
        }
    }
}

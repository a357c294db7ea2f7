/*
 * Drives several train rigidbodies, each sliding from its starting position to that position plus
 * its own offset and then snapping back to start, with a random duration per run. The master
 * client records each train's start time and duration in room properties. Every client reads both
 * to place the trains from shared room time. All trains start together five seconds after
 * enabling; after that, each restarts on its own when it finishes.
 */
using Assets.Scripts;
using Assets.Scripts.Network;
using ExitGames.Client.Photon;
using UnityEngine;

public class TrainHandler : Move {
    [Header("Train")] [SerializeField] private Rigidbody[] m_trains;
    /// <summary>
    /// Needs at least one entry per train, indexed in step with m_trains.
    /// </summary>
    [SerializeField] private Vector3[] m_endPosOffsets;
    /// <summary>
    /// The Range attributes limit only the values set in the inspector.
    /// </summary>
    [SerializeField] [Range (15, 40)] private float m_randomMoveTimeMin;
    [SerializeField] [Range (15, 40)] private float m_randomMoveTimeMax;
    /// <summary>
    /// Local copy of the picked durations; FixedUpdate reads durations from room properties
    /// instead.
    /// </summary>
    private float[] m_moveTimes;
    private Vector3[] m_startPositions;
    private Vector3[] m_endPositions;

    protected override void OnEnable () {
        SceneControl.sm_allMovingObjects.Add (this);
        Invoke ("StartMovement", 5);
    }

    protected override void OnDisable () {
        CancelInvoke ();
        SceneControl.sm_allMovingObjects.Remove (this);

        // Stop if disable. Handler should set m_move to true.
        m_move = false;
    }

    protected override void Start () {
        m_startPositions = new Vector3[m_trains.Length];
        m_endPositions = new Vector3[m_trains.Length];
        m_moveTimes = new float[m_trains.Length];
        for (int i = 0; i < m_trains.Length; i++) {
            m_startPositions[i] = m_trains[i].position;
            m_endPositions[i] = m_trains[i].position + m_endPosOffsets[i];
        }
    }

    protected override void FixedUpdate () {
        if (!m_move) {
            return;
        }
        for (int i = 0; i < m_trains.Length; i++) {
            // Interp from start to finish
            float timeDiff = TimeManager.Instance.CurrentRoomTime - GetCurrentMoveTime (i);
            // Example: with a 20 second duration and 10 seconds elapsed, lerp is 0.5.
            float lerp = Mathf.Clamp01 (timeDiff/GetMoveTime (i));
            m_trains[i].MovePosition (Vector3.Lerp (m_startPositions[i], m_endPositions[i], MathUtils.SmoothStep (lerp)));
            // Move complete.
            if (Mathf.Approximately (lerp, 1)) {
                // One m_move flag covers all trains. It is cleared and then set again by
                // StartMovement(i) within the same step, so the other trains keep moving.
                m_move = false;
                SetMoveProperties (i);
                StartMovement (i);
            }
        }
    }

    public override void StartMovement () {
        for (int i = 0; i < m_trains.Length; i++) {
            SetMoveProperties (i);
            StartMovement (i);
        }
    }

    private void StartMovement (int index) {
        if (m_trains == null || m_trains.Length <= index) {
            return;
        }
        // Deactivating around the teleport resets the train to its start position. Every client
        // does this, though only the master writes new timing.
        m_trains[index].gameObject.SetActive (false);
        m_trains[index].position = m_startPositions[index];
        m_trains[index].gameObject.SetActive (true);
        m_move = true;
    }

    //--------------------------------------------------------------------------
    private void SetMoveProperties (int index) {
        if (!PhotonNetwork.isMasterClient) {
            return;
        }

        // Set time
        Hashtable hashtable = new Hashtable {
            {string.Format ("MT{0}", index), TimeManager.Instance.CurrentRoomTime},
            {string.Format ("MT{0}", index + m_trains.Length), SetGetMoveTime (index)}
        };
        // Key "MT{i}" holds train i's start time and "MT{i+n}" its duration, where n is the train
        // count. With 3 trains, MT0 to MT2 are start times and MT3 to MT5 are durations.
        PhotonNetwork.room.SetCustomProperties (hashtable, null, false);
    }

    private float SetGetMoveTime (int index) {
        float moveTime = Random.Range (m_randomMoveTimeMin, m_randomMoveTimeMax);
        // Falls back to the inherited m_moveTime when the picked duration is not positive.
        m_moveTimes[index] = moveTime > 0 ? moveTime : m_moveTime;
        return m_moveTimes [index];
    }

    //--------------------------------------------------------------------------
    private float GetCurrentMoveTime (int index) {
        return (float) PhotonNetwork.room.customProperties[string.Format ("MT{0}", index)];
    }

    private float GetMoveTime (int index) {
        return (float) PhotonNetwork.room.customProperties[string.Format ("MT{0}", index + m_trains.Length)];
    }
}

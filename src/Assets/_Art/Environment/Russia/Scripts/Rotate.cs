/*
 * Variant of Move that turns a rigidbody half a turn about its Y axis instead of translating it.
 * It repeats the same half-turn from its captured starting rotation every m_rotationSpeed seconds.
 * Only the start time, room property "M1", is shared, and the master client writes it each time a
 * turn completes.
 */
using Assets.Scripts;
using Assets.Scripts.Network;
using UnityEngine;

public class Rotate :Move {
    public RotationAxis m_axis;
    private Quaternion m_startRotation;
    private Quaternion m_endRotation;
    /// <summary>
    /// Used as the duration of one half-turn in seconds, not as a speed.
    /// </summary>
    public float m_rotationSpeed = 10;

    public enum RotationAxis {
        X,
        Y,
        Z
    }

    protected override void Start () {
        m_rigidBody = GetComponent<Rigidbody> ();
        if (m_rigidBody == null){
            enabled = false;
        }

        m_startRotation = m_rigidBody.rotation;
        // 180 is gross, but seems to work right; no other values result in nice motion.
        m_endRotation = Quaternion.Euler (m_rigidBody.rotation.eulerAngles + new Vector3 (0, 180, 0));
    }
    
	protected override void FixedUpdate (){
        if (!m_move || SceneControl.Instance == null || TimeManager.Instance.CurrentRoomTime < 0.001f) {
            return;
        }
        // Example: m_rotationSpeed 10 and 5 seconds elapsed give lerp 0.5, a quarter turn past the
        // start.
        float timeDiff = TimeManager.Instance.CurrentRoomTime - MoveTime;
        if (timeDiff < 0) {
            Assets.Scripts.GameControl.PrintDebug ("Can't rotate! Current move time: " + timeDiff + "\nMove time: " + MoveTime + "\nCurrent room time: " + TimeManager.Instance.CurrentRoomTime, false);
            return;
        }
        float lerp = Mathf.Clamp01 (timeDiff / m_rotationSpeed);
        // Interpolation always runs from m_startRotation, so after completion the next cycle
        // restarts from the original orientation.
        m_rigidBody.MoveRotation (Quaternion.Slerp (m_startRotation, m_endRotation, lerp));
        // Move complete.
        if (Mathf.Approximately (lerp, 1)) {
            m_move = false;
            SetMoveProperties ();
            StartMovement ();
        }
	}

    public override void StartMovement () {
        if (m_first) {
            SetMoveProperties ();
            m_first = false;
        }
        if (!NetworkUtils.ConnectedToGame) {
            m_startTime = Time.time;
        }
        m_move = true;
    }

    //--------------------------------------------------------------------------
    protected override void SetMoveProperties () {
        // Only restamps the start time; the leg index used by Move is never advanced here.
        if (PhotonNetwork.isMasterClient) {
            RoomProperty.SetRoomProperty ("M1", TimeManager.Instance.CurrentRoomTime);
        }
    }
}

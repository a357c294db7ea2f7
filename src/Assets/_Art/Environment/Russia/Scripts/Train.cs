/*
 * Runs a train in a straight line from its starting position to m_endPosition, then waits a random
 * delay and runs it again. The master client decides each start and broadcasts the room time
 * through a buffered RPC. Every client, including ones that join later, then resets the train and
 * computes its position from the same elapsed room time. Pausing holds the position updates and
 * pauses the child LoadSfx sounds.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using Photon;
using UnityEngine;

[RequireComponent (typeof (PhotonView))]
public class Train : PunBehaviour, IPauseObject {
    [SerializeField] private Vector3 m_endPosition;
    [SerializeField] private Transform[] m_wheels;
    [SerializeField] private float m_movementSpeed;
    [SerializeField] private float m_wheelRotationPerFrame;

    private LoadSfx[] m_cartSfxHandlers;

    private Vector3 m_direction;
    private Vector3 m_startPosition;
    private float m_startTime;
    private float m_journeyLength;
    private float m_distance;
    private bool m_followPath;
    public bool IsPaused { get; set; }

    private void OnEnable () {
        PauseController.OnMatchPaused += OnPause;
    }

    private void OnDisable () {
        StopAllCoroutines ();
        PauseController.OnMatchPaused -= OnPause;
    }

    public void OnPause (bool pause) {
        IsPaused = pause;
        foreach (LoadSfx loadSfx in m_cartSfxHandlers) {
            loadSfx.SetLoadSourcePaused(pause);
        }
    }

    private void Start () {
        m_cartSfxHandlers = GetComponentsInChildren<LoadSfx> ();
        m_startPosition = transform.position;
        StartMovement ();
    }

    private void StartMovement () {
        m_followPath = false;
        StopAllCoroutines ();
        // Random.Range with integers excludes the maximum, so the delay is 4 to 11 whole seconds.
        StartCoroutine (StartMovementCountdown (Random.Range (4, 12)));
    }

    private IEnumerator StartMovementCountdown (int waitTime) {
        yield return new CustomWaitForSeconds (waitTime);
        // Every client counts down, but only the master sends the start; the others wait for the
        // RPC.
        if (!PhotonNetwork.isMasterClient) {
            yield break;
        }
        photonView.RPC ("PunStartTrainMovement", PhotonTargets.AllBufferedViaServer, TimeManager.Instance.CurrentRoomTime);
    }

    [PunRPC]
    private void PunStartTrainMovement (float currentRoomTime) {
        // Reset position, since you can have cargo lagging.
        gameObject.SetActive (false);
        transform.position = m_startPosition;
        m_startTime = currentRoomTime;
        m_journeyLength = Vector3.Distance (transform.position, m_endPosition);
        m_direction = (m_endPosition - transform.position).normalized;
        m_distance = m_direction.magnitude;
        // Reactivating runs OnEnable and resubscribes to pause events. The deactivation above ran
        // OnDisable, which stopped coroutines and unsubscribed.
        gameObject.SetActive (true);
        m_followPath = true;
    }

    private void FixedUpdate () {
        if (IsPaused || !m_followPath) {
            return;
        }
        foreach (Transform wheel in m_wheels) {
            wheel.Rotate (Vector3.right, m_wheelRotationPerFrame*Time.deltaTime*m_movementSpeed);
        }
        // Position depends only on elapsed room time, so frames skipped while paused do not delay
        // the train. Example: speed 10, journey 100 and 5 seconds elapsed give 50 units covered
        // and a fraction of 0.5.
        float distCovered = (TimeManager.Instance.CurrentRoomTime - m_startTime)*m_movementSpeed;
        float fracJourney = distCovered/m_journeyLength;
        // Vector3.Lerp clamps the fraction, so any overshoot holds the train at the end point.
        transform.position = Vector3.Lerp (m_startPosition, m_endPosition, fracJourney);
        if (fracJourney >= 1) {
            m_followPath = false;
            // Only the master schedules the next run; other clients stop here until the next RPC
            // arrives.
            if (PhotonNetwork.isMasterClient) {
                StartMovement ();
            }
        }
    }

    public void SetSfxActive (bool enable, float fadeTime) {
        if (m_cartSfxHandlers == null || m_cartSfxHandlers.Length == 0) {
            return;
        }
        for (int i = 0; i < m_cartSfxHandlers.Length; i++) {
            // Fades are staggered by cart: with fadeTime 1, the carts take 1, 2, 3 seconds and so
            // on.
            m_cartSfxHandlers[i].ToggleLoadSource (enable, fadeTime + i);
        }
    }
}

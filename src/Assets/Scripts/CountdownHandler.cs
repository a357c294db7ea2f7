using System;
using System.Collections;
using Assets.Scripts.Network;
using UnityEngine;

/// <summary>
/// The countdown before a duel starts (lobby: when both players are ready; arena: after each match reset)
/// and the warm-up period before it. Stopping its coroutines (StopAllCoroutines) aborts a running countdown.
/// In a room the master client's countdown end goes to the room (COUNTDOWN_TIME, in server time), so the other player
/// counts down to the same moment (in the lobby only the master client starts it).
/// </summary>
public class CountdownHandler : MonoBehaviour
{
    public static event Action OnCountdownStart;
    public static event Action OnCountdownEnd;

    [SerializeField]
    private float m_countdownTime = 3f;

    private static CountdownHandler sm_instance;
    private bool m_countdownRunning;
    private int m_lastTickFrame = -1;
    private float m_countdownEnd;
    private SceneControl m_sceneControl;

    public static CountdownHandler Instance
    {
        get
        {
            if (sm_instance == null)
            {
                sm_instance = FindObjectOfType<CountdownHandler>();
            }
            if (sm_instance == null)
            {
                sm_instance = new GameObject("CountdownHandler").AddComponent<CountdownHandler>();
            }
            return sm_instance;
        }
    }

    /// <summary>True while a countdown runs; false once it ended, was cancelled or its coroutine was stopped.</summary>
    public bool IsCountdownActive
    {
        get { return m_countdownRunning && Time.frameCount - m_lastTickFrame <= 1; }
    }

    public bool IsWarmupActive { get; private set; }

    private void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
        }
    }

    private void OnEnable()
    {
        TryFollowSceneControl();
    }

    private void Start()
    {
        TryFollowSceneControl();
    }

    private void OnDisable()
    {
        if (m_sceneControl != null)
        {
            m_sceneControl.OnMatchReset -= OnMatchReset;
            m_sceneControl = null;
        }
    }

    private void OnDestroy()
    {
        if (sm_instance == this)
        {
            sm_instance = null;
        }
    }

    // In an arena every match reset leads into a countdown; its end starts the match.
    private void TryFollowSceneControl()
    {
        if (m_sceneControl != null)
        {
            return;
        }

        m_sceneControl = SceneControl.Instance;
        if (m_sceneControl != null)
        {
            m_sceneControl.OnMatchReset += OnMatchReset;
        }
    }

    private void OnMatchReset()
    {
        TryStartCountdown();
    }

    public bool TryStartCountdown()
    {
        if (IsCountdownActive)
        {
            return false;
        }

        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
        {
            RoomProperty.SetRoomProperty(RoomProperty.COUNTDOWN_TIME, (float)PhotonNetwork.time + m_countdownTime);
        }

        StartCountdown(m_countdownTime);
        return true;
    }

    private void StartCountdown(float duration)
    {
        StopCoroutine("Countdown");
        m_countdownRunning = true;
        m_lastTickFrame = Time.frameCount;
        StartCoroutine("Countdown", duration);
    }

    // Called by PUN: the master client started a countdown in the room.
    private void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable changed)
    {
        if (!(changed[RoomProperty.COUNTDOWN_TIME] is float endTime) || PhotonNetwork.isMasterClient)
        {
            return;
        }

        float remaining = Mathf.Max(0f, endTime - (float)PhotonNetwork.time);
        if (IsCountdownActive)
        {
            m_countdownEnd = Time.time + remaining;
            return;
        }

        StartCountdown(remaining);
    }

    public void CancelCountdown()
    {
        if (!m_countdownRunning)
        {
            return;
        }

        StopCoroutine("Countdown");
        m_countdownRunning = false;
        Debug.Log("Countdown cancelled");
    }

    public void SetWarmupNotificationActive(bool active)
    {
        IsWarmupActive = active;
        Debug.Log(active ? "Warm-up started" : "Warm-up ended");
    }

    private IEnumerator Countdown(float duration)
    {
        m_lastTickFrame = Time.frameCount;
        IsWarmupActive = false;

        if (OnCountdownStart != null)
        {
            OnCountdownStart();
        }

        m_countdownEnd = Time.time + duration;
        while (Time.time < m_countdownEnd)
        {
            m_lastTickFrame = Time.frameCount;
            yield return null;
        }

        m_countdownRunning = false;

        if (OnCountdownEnd != null)
        {
            OnCountdownEnd();
        }
    }
}

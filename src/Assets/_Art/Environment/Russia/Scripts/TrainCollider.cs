/*
 * Trigger volume that reacts to objects on its own layer. With a positive fade time it switches a
 * passing train's cart sounds on or off; otherwise it plays its own audio source. Pause events
 * pause and resume that source.
 */
using Assets.Scripts.Controllers;
using Assets.Scripts.Interfaces;
using UnityEngine;

public class TrainCollider : MonoBehaviour, IPauseObject {
    [SerializeField] private LayerMask m_collisionMask;
    [SerializeField] private bool m_toggleOn;
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private float m_fadeTime = 1;
    public bool IsPaused { get; set; }

    private void OnEnable () {
        PauseController.OnMatchPaused += OnPause;
    }

    private void OnDisable () {
        PauseController.OnMatchPaused -= OnPause;
    }

    public void OnPause (bool pause) {
        IsPaused = pause;
        if (m_audioSource == null) {
            return;
        }
        if (pause) {
            m_audioSource.Pause ();
        }
        else {
            m_audioSource.UnPause ();
        }
    }

    private void OnTriggerEnter (Collider collider) {
        if (collider.gameObject.layer != gameObject.layer) {
            return;
        }

        // Basically always better to fade
        if (m_fadeTime > 0) {
            // The Train must be on the same object as the entering collider; other objects on the
            // layer are ignored.
            Train otherTrain = collider.GetComponent<Train> ();
            if (otherTrain != null) {
                otherTrain.SetSfxActive (m_toggleOn, m_fadeTime);
            }
        } else {
            // Skips Play when the source is already playing, so repeated entries do not restart
            // the clip.
            if (m_audioSource != null && !m_audioSource.isPlaying) {
                m_audioSource.Play ();
            }
        }
    }
}

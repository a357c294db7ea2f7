/*
 * Controls a singleton portal mirror in the workshop. It dissolves the mirror in or out with
 * portal particles and a snapshot transition, keeps the chosen arena index and join state, and on
 * Interact validates the spell selection before raising onConnectToMatch. MirrorHandle, in the
 * same file, is the physical lever. Interacting with it spins the handle for m_waitTime, plays an
 * open or close sound, then toggles the mirror.
 */
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.UI.Workshop;
using System.Collections;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Utils;

public class Mirror : MonoSingleton<Mirror>
{

    public delegate void CribEvent(JoinState joinState, Arena selectedLevel);
    public static event CribEvent onConnectToMatch;

    private int m_lvlIndex = 0;
    public bool IsActive { get; private set; }
    public JoinState JoinState { get; private set; }
    /// <summary>
    /// Reads the stored index as an Arena enum value.
    /// </summary>
    public Arena SelectedLevel => (Arena)m_lvlIndex;

    [Header("Mirror")]
    public Renderer m_mirrorBorderBlack;
    public Renderer[] m_mirrorDisintegrateAssets;

    [Header("Audio")]
    public AudioSource m_portalEffect;
    public AudioSource m_portalMatchStart;
    public AudioSource m_portalAudio;
    public AudioClip[] m_portalAudioClips;

    [Header("Position Sync")]
    public Transform m_playerHead;
    public Transform m_playerLeftHand;
    public Transform m_playerRightHand;

    public Transform m_dummyHead;
    public Transform m_dummyLeftHand;
    public Transform m_dummyRightHand;

    private void Awake()
    {
        // Sets the singleton instance directly in Awake so other objects can reach it from Start
        // onward.
        sm_instance = this;
    }

    public void Start()
    {
        SetMirrorActive(false);
    }

    public void StartMatch()
    {
        if (m_portalMatchStart == null)
            return;

        // The match-start source is handed to LevelLoader and moved under its transform before
        // playing.
        LevelLoader.Instance.LoadSound = m_portalMatchStart;
        m_portalMatchStart.transform.SetParent(LevelLoader.Instance.transform);
        m_portalMatchStart.Play();
    }

    public void SetJoinState(JoinState newState) => JoinState = newState;

    public void ToggleActive(MirrorHandle handle) => SetMirrorActive(!IsActive);

    /// <summary>
    /// Stores the arena index and runs Interact in multiplayer mode. It returns false if the mirror
    /// was inactive or the spell selection was refused.
    /// </summary>
    public bool LoadLevel(int index)
    {
        m_lvlIndex = index;
        return Interact(true);
    }

    public void SetLevelSelection(int i) => m_lvlIndex = i;

    public void SetMirrorActive(bool enable)
    {
        IsActive = enable;

        if (MonoSingleton<UI_Mirus>.Instance != null)
            MonoSingleton<UI_Mirus>.Instance.SetMirrorUIActive(enable);

        if (MonoSingleton<SnapshotHandler>.Instance != null)
            MonoSingleton<SnapshotHandler>.Instance.TransitionTo(enable ? 1 : 0);

        // StopCoroutine by name only stops coroutines that were started by name. That is why
        // ToggleEffects is started by name too, so rapid toggles never leave two dissolves
        // running.
        StopCoroutine(nameof(ToggleEffects));
        StartCoroutine(nameof(ToggleEffects), enable);
    }

    public void SetPortalEffectActive(bool enable, bool effectOnly = false)
    {
        if (m_portalEffect == null)
            return;

        // With effectOnly, the effect object stays active and only its particle systems, including
        // children, are played or stopped. Otherwise the whole object is switched on or off.
        if (effectOnly)
        {
            m_portalEffect.gameObject.SetActive(true);
            ParticleSystem[] childPSes = m_portalEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < childPSes.Length; i++)
            {
                if (enable)
                    childPSes[i].Play(true);
                else
                    childPSes[i].Stop(true);
            }
        }
        else
        {
            m_portalEffect.gameObject.SetActive(enable);
        }
    }

    private IEnumerator ToggleEffects(bool enable)
    {
        SetPortalEffectActive(enable);

        float currentTime = 0;
        // Android materials use _DissolvePower, which runs from 1 to -0.5 when opening. Other
        // platforms use _SliceAmount, which runs from 0 to 1 when opening.
        string DISSOLVE_PROPERTY = GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android) ? "_DissolvePower" : "_SliceAmount";
        while (currentTime < 1)
        {
            // Dividing by 0.5 makes the dissolve take about half a second. At 30 fps currentTime
            // grows by about 0.067 per frame, or about 15 frames.
            currentTime += Time.deltaTime / 0.5f;

            float t = 0;
            if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
                t = Mathf.Lerp(enable ? 1f : -0.5f, enable ? -0.5f : 1f, currentTime);
            else
                t = Mathf.Lerp(enable ? 0f : 1f, enable ? 1f : 0f, currentTime);

            for (int i = 0; i < m_mirrorDisintegrateAssets.Length; ++i)
            {
                if (!m_mirrorDisintegrateAssets[i].gameObject.activeSelf)
                    m_mirrorDisintegrateAssets[i].gameObject.SetActive(true);

                m_mirrorDisintegrateAssets[i].material.SetFloat(DISSOLVE_PROPERTY, t);
            }

            if (m_mirrorBorderBlack != null)
                m_mirrorBorderBlack.gameObject.SetActive(enable);

            yield return null;
        }
    }

    private void SetPortalLoopActive()
    {
        m_portalEffect.Play();
    }

    /// <summary>
    /// While the mirror is inactive and its UI exists, the first interaction only opens the mirror
    /// UI. Otherwise the spell selection must be accepted first. A refusal moves the wand handle
    /// back, plays a sound and shows the fail message.
    /// </summary>
    public bool Interact(bool multiplayer)
    {
        if (!IsActive && MonoSingleton<UI_Mirus>.Instance != null)
        {
            MonoSingleton<UI_Mirus>.Instance.SetMirrorUIActive(true);
            return false;
        }

        string failMessage = string.Empty;
        if (MonoSingleton<SpellSelectUI>.Instance != null)
        {
            if (!MonoSingleton<SpellSelectUI>.Instance.SetSpellSelectionActive(out failMessage, false, false, true))
            {
                MonoSingleton<SpellSelectUI>.Instance.WorkshopWand.MoveWandHandle(false);
                PunSingleton<SoundManager>.Instance.PlayLocalSound("No Mana");
                MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(failMessage, null, null);
                return false;
            }
        }

        // Only multiplayer calls notify subscribers, passing the current join state and arena.
        if (multiplayer && onConnectToMatch != null)
            onConnectToMatch(JoinState, SelectedLevel);
        return true;
    }

    public void PlaySfx(int index)
    {
        // An index beyond the clip array, or missing audio references, makes this a no-op. Any
        // clip already playing is stopped before the new one starts.
        if (m_portalAudio == null || m_portalAudioClips == null || m_portalAudioClips.Length <= index)
            return;

        m_portalAudio.Stop();
        m_portalAudio.clip = m_portalAudioClips[index];
        m_portalAudio.Play();
    }
}

namespace Assets.Scripts.InteractObjects
{
    [RequireComponent(typeof(InteractableGameObject))]
    public class MirrorHandle : MonoBehaviour
    {
        private Interactable m_interactable;
        public float m_waitTime = 0.5f;
        public float m_rotationSpeed = 25f;

        private void Awake()
        {
            m_interactable = GetComponent<Interactable>();
            m_interactable.OnInteract += new Interactable.InteractDelegate(StartSpinningHandle);
        }

        private void StartSpinningHandle() => StartCoroutine(SpinHandle());

        /// <summary>
        /// Interaction stays locked during the spin so repeat presses cannot stack spins. Sound 1
        /// plays when closing an active mirror and sound 0 when opening.
        /// </summary>
        private IEnumerator SpinHandle()
        {
            m_interactable.InteractionLocked = true;

            if (PunSingleton<SoundManager>.Instance.IsMusicPlaying(0))
                PunSingleton<SoundManager>.Instance.FadeMusic(false, 1f, 0);

            MonoSingleton<Mirror>.Instance.PlaySfx(MonoSingleton<Mirror>.Instance.IsActive ? 1 : 0);

            float currentTime = 0;
            while (currentTime < m_waitTime)
            {
                currentTime += Time.deltaTime;
                // The rotation per frame grows with elapsed time, so the handle speeds up until
                // m_waitTime.
                transform.Rotate(Vector3.right * currentTime * m_rotationSpeed, Space.Self);
                yield return null;
            }

            m_interactable.InteractionLocked = false;
            MonoSingleton<Mirror>.Instance.ToggleActive(this);
        }
    }
}

using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.UI.Lobby;

public class SoundManagerLobby : SoundManager
{
    /// <summary>
    /// Does not call base, so the lobby never subscribes to the match-end or sudden-death events.
    /// </summary>
    protected override void OnEnable()
    {
        PauseController.OnMatchPaused += OnPause;
        LobbyManager.OnEnterPreMatch += OnEnterPreMatch;
        LobbyUI.OnSkipPostUiFlow += OnSkipPostUiFlow;
    }

    protected override void OnDisable()
    {
        StopAllCoroutines();

        PauseController.OnMatchPaused -= OnPause;
        LobbyManager.OnEnterPreMatch -= OnEnterPreMatch;
        LobbyUI.OnSkipPostUiFlow -= OnSkipPostUiFlow;
    }

    private void OnSkipPostUiFlow()
    {
        StopAllSounds();
        StopAllMusic();
    }

    public void PlayUiFlowComplete()
    {
        // Plays on mixer group index 1.
        PlayLocalSound("ui_flow_end", 1f, 1);
    }

    private void OnEnterPreMatch()
    {
        m_musicSources[0].Play();
    }

    /// <summary>
    /// Sets the music switch depending on optional music settings.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> the music should be the optional music.</param>
    public override void SetOptionalMusicEnabled(bool enable)
    {
        if (m_master == null) return;
        // Only the counter channel is set here, at 0 dB when enabled and -80 dB otherwise. This is
        // the opposite of the base class.
        m_master.SetFloat("Music-Counter-Volume", enable ? 0 : -80);
    }
}

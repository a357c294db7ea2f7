/*
 * A level button on the mirror. On Confirm it either goes back to the previous panel, loads a
 * practice level directly, or asks the mirror to load the level. Looking at it previews the
 * selection.
 */
using UnityEngine;

public class BtnLevelSelect : InteractBtn
{
    public Levels m_level;

    public override void Start()
    {
        base.Start();
        // Celestial2 is hidden outside test builds.
        if (m_level == Levels.Celestial2 && !NetworkMain.IsTestBuild) { gameObject.SetActive(false); }
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (inputBtn != InputButtons.Confirm)
        {
            return;
        }
        base.Interact(inputBtn);

        // if btn is just the back btn, ignore everything.
        if (m_level == Levels.intro_level)
        {
            // intro_level marks the back button: it returns to the Host panel for a private host,
            // and to the level-options panel otherwise.
            if (MonoSingleton<Mirror>.Instance.JoinState == JoinStates.HostPvt)
            {
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive((int)JoinPanels.Host);
            }
            else
            {
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive((int)JoinPanels.Level_Opt);
            }
            return;
        }
        else if (MonoSingleton<UI_Mirus>.Instance.m_levelSelectOptions.Text.Contains("Practice"))
        {
            // When the level-select text contains Practice, the level three enum places after this
            // one loads with no delay, and the portal sound is moved under the loader before it
            // plays.
            LevelLoader.Instance.LoadLevel(((Levels)((int)m_level + 3)).ToString(), 0.0f);
            LevelLoader.Instance.LoadSound = MonoSingleton<Mirror>.Instance.m_portalMatchStart;
            MonoSingleton<Mirror>.Instance.m_portalMatchStart.transform.parent = LevelLoader.Instance.transform;
            MonoSingleton<Mirror>.Instance.m_portalMatchStart.Play();
        }
        else
        {
            if (MonoSingleton<Mirror>.Instance.LoadLevel((int)m_level))
            {
                MonoSingleton<UI_Mirus>.Instance.m_levelSelectOptions.gameObject.SetActive(false);
            }
        }
    }

    protected override void LookEnter()
    {
        if (!m_enabled) { return; }
        base.LookEnter();
        // The selection index is the level's enum value plus one.
        MonoSingleton<Mirror>.Instance.SetLevelSelection(((int)m_level) + 1);
    }
}

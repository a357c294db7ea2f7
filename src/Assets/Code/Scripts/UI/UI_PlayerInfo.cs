/*
 * End-of-match stats panel for one side. ShowPlayerInfo schedules OnMatchEnd a quarter second
 * later, which fills in the name and stat lines for one wielder and shows the panel at its saved
 * start pose. A panel whose body name contains "Right" shows the opponent instead of the local
 * player, and stays hidden when there is no opponent. Only the other panel asks the ScoreTracker
 * for a score. The rating line is set separately through UpdateRating.
 */
using UnityEngine;

public class UI_PlayerInfo : MonoBehaviour
{
    public GameObject m_body = null;
    public TypogenicText m_name = null;
    public TypogenicText m_info = null;
    public TypogenicText m_rating = null;

    private ScoreTracker m_scoreTracker = null;
    private Vector3 m_localStartPos = Vector3.zero;
    private Quaternion m_localStartRot;

    private void Start()
    {
        if (m_body == null)
        {
            enabled = false;
            return;
        }

        // Hidden until OnMatchEnd; the start pose is saved so the panel reappears there every time
        // it is shown.
        m_body.SetActive(false);
        m_localStartPos = m_body.transform.localPosition;
        m_localStartRot = m_body.transform.localRotation;
        m_scoreTracker = GetComponent<ScoreTracker>();
    }

    public void ShowPlayerInfo()
    {
        // Invoked by method name, so OnMatchEnd must keep that exact name.
        Invoke("OnMatchEnd", 0.25f);
    }

    public void UpdateRating(int prevRating, int rating)
    {
        if (m_rating != null)
            m_rating.Text = string.Format("{0} ({1})", rating, rating - prevRating);
    }

    private void ResetColor()
    {
        // Each renderer with _GlobalMultiplierColor has that color read, set to black and then
        // written back.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            if (!r.material.HasProperty("_GlobalMultiplierColor"))
                continue;

            Color color = r.material.GetColor("_GlobalMultiplierColor");
            r.material.SetColor("_GlobalMultiplierColor", Color.black);
            r.material.SetColor("_GlobalMultiplierColor", color);
        }
    }

    private void OnMatchEnd()
    {
        // Local spectators don't have their own HUD.
        if (SceneControl.Instance.LocalSpectator != null)
            return;

        if (m_body == null)
            return;

        SceneControl.Instance.HUD.ResetColor();
        // The name and info text are cleared first, because SetInfo appends to m_info.
        ResetValues();

        Wielder winner = SceneControl.Instance.LocalPlayer.Wielder;
        Wielder loser = null;
        SceneControl.Instance.CanGetOpponentWielder(out loser);

        // The right-hand panel swaps the pair, so the opponent is shown; with no opponent it
        // returns while still hidden.
        if (m_body.name.Contains("Right"))
        {
            if (loser == null)
                return;

            Wielder temp = loser;
            loser = winner;
            winner = temp;
        }
        else if(m_scoreTracker != null)
        {
            // The score is told whether the opponent took more total damage than the local player;
            // with no opponent it gets false.
            m_scoreTracker.CalculateScore(loser != null ? loser.DamageReceivedTotal > winner.DamageReceivedTotal : false);
        }

        SetName(winner);
        int totalDmg = 0;

        if (winner.Wand != null)
            SetLoadout(ref totalDmg, winner.Wand.m_availableSpells.ToArray());
        else if (winner.Dummy != null && winner.Dummy.Wand != null)
            SetLoadout(ref totalDmg, winner.Dummy.Wand.m_availableSpells.ToArray());

        // Four lines are appended in order: health, the G5 and G4 player properties, and damage
        // dealt, which is the opponent's total damage received rounded up (12.2 shows as 13).
        // Health shows 0 when a winner index is set and this wielder is not the winner.
        SetInfo
        (
            (SceneControl.Instance.WinnerIndex > 0 && winner != SceneControl.Instance.Winner) ? 0 : (int)winner.HP,
            (int)PlayerProperty.GetPlayerProperty("G5", winner.Owner),
            (int)PlayerProperty.GetPlayerProperty("G4", winner.Owner),
            loser != null ? Mathf.CeilToInt(loser.DamageReceivedTotal) : 0
        );

        m_body.transform.localPosition = m_localStartPos;
        m_body.transform.localRotation = m_localStartRot;
        m_body.SetActive(true);
    }

    private void ResetValues()
    {
        if (m_name != null)
            m_name.Text = string.Empty;

        if (m_info != null)
            m_info.Text = string.Empty;
    }

    private void SetName(Wielder w)
    {
        if (m_name == null)
            return;

        // Online, the owner's name is used, falling back to "Player N", marked "(you)" for the
        // local player; offline, a bot shows "Inquisitor" and a human shows the platform account
        // ID, or "Player" when there is none.
        if(NetworkUtils.ConnectedToGame)
            m_name.Text = !string.IsNullOrEmpty(w.Owner.name) ? w.Owner.name : w.Owner.isLocal ? string.Format("Player {0} (you)", w.Index) : string.Format("Player {0}", w.Index);
        else if (w is BotAIController)
            m_name.Text = "Inquisitor";
        else
            m_name.Text = string.IsNullOrEmpty(GameControl.Platform.AccountID) ? "Player" : GameControl.Platform.AccountID;
    }

    private void SetInfo(params int[] info)
    {
        if (m_info == null)
            return;

        // Appends one value per line: (80, 40, 2, 35) gives "80\n40\n2\n35\n".
        for (int i = 0; i < info.Length; i++)
        {
            m_info.Text += $"{info[i]}\n";
        }
    }

    private string GetCategory(int index)
    {
        // Labels follow SetInfo's order, with a fifth for rating; any other index gives an empty
        // string.
        switch(index)
        {
            case 0:
                return "Health:";
            case 1:
                return "Mana used:";
            case 2:
                return "Pickups used:";
            case 3:
                return "Damage inflicted:";
            case 4:
                return "Rating";
            default:
                return string.Empty;
        }
    }

    private void SetLoadout(ref int totalDmg, params SpellBase[] loadout)
    {
        // Not enough info.
        if (loadout == null)
            return;

        // Empty entries and the None and Teleport spells are skipped when summing
        // TotalDamageDealt.
        for(int i = 0; i < loadout.Length; i++)
        {
            if (loadout[i] == null)
                continue;

            if (loadout[i].Type == Spells.Spell_None || loadout[i].Type == Spells.Spell_Teleport)
                continue;

            totalDmg += loadout[i].TotalDamageDealt;
        }
    }
}

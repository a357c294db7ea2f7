using System;
using Assets.Scripts.Enums;

[Serializable]
public sealed class WandsSaveData
{
    private Spell[] m_spellsUnlocked;
    private WandType[] m_wandsUnlocked;

    public WandsSaveData(string pAccountID, Version pVersion, int pRelicDust, int pTierLevel,
                          Spell[] pUnlockedSpells, WandType[] pUnlockedWands, int pMatchesPlayed, int pMatchesWon, DateTime pSaveDate, DateTime pWinDate)
    {
        AccountID = pAccountID;
        Version = pVersion;
        RelicDust = pRelicDust;
        UnlockTierLevel = pTierLevel;

        m_spellsUnlocked = new Spell[pUnlockedSpells.Length];
        for (var i = 0; i < m_spellsUnlocked.Length; i++)
            m_spellsUnlocked[i] = pUnlockedSpells[i];

        m_wandsUnlocked = new WandType[pUnlockedWands.Length];
        for (var i = 0; i < m_wandsUnlocked.Length; i++)
            m_wandsUnlocked[i] = pUnlockedWands[i];

        MatchesPlayed = pMatchesPlayed;
        MatchesWon = pMatchesWon;
        SaveDate = pSaveDate;
        SaveDateWin = pWinDate;
    }

    // The account ID (if available) used to store the save data.
    public string AccountID { get; private set; }

    // The game version the save data was generated off.
    public Version Version { get; private set; }

    // The current relic dust the player has.
    public int RelicDust { get; private set; }

    // The last tier level the player has reached where they have unlocked a reward.
    public int UnlockTierLevel { get; private set; }

    // The number of matches the player has played.
    public int MatchesPlayed { get; private set; }

    // The number of matches the player has won.
    public int MatchesWon { get; private set; }

    // The time the data was saved.
    public DateTime SaveDate { get; private set; }

    public DateTime SaveDateWin { get; private set; }

    // The list of unlocked spells.
    public Spell[] UnlockedSpells
    {
        get { return m_spellsUnlocked; }
    }

    public WandType[] UnlockedWands
    {
        get { return m_wandsUnlocked; }
    }
}

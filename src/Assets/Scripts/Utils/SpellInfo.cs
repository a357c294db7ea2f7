/*
 * Looks up spell names and descriptions from the text resource Data/SpellInfo, which is parsed
 * once into a static dictionary on the first lookup. It also formats mana cost and damage read
 * straight from spell objects. The name and description getters share the same loading and key
 * fallback.
 */
using Assets.Scripts.Spells;
using System.Collections.Generic;
using UnityEngine;

public class SpellInfo
{
    #region Instance
    private static SpellInfo sm_instance = null;
    public static SpellInfo Instance
	{
		get
		{
			if (sm_instance == null)
				sm_instance = new SpellInfo();
			return sm_instance;
		}
	}
    #endregion Instance

    /// <summary>
    /// Keys are upper-case with spaces removed; each value holds the name, the description and an
    /// empty third entry.
    /// </summary>
    private static Dictionary<string, string[]> m_spellInfo = new Dictionary<string, string[]>();

    /// <summary>
    /// Loads Spell info from the data resource
    /// </summary> 
	private static void GetSpellInfo()
    {
        var textAsset = Resources.Load("Data/SpellInfo") as TextAsset;
        if (textAsset == null)
            return;

        string[] lines = textAsset.text.Split('\n');

        foreach (string line in lines)
        {
            string curLine = line.Trim();

            // skip comment lines
            if (curLine.IndexOf("//") == 0 || string.IsNullOrEmpty(curLine))
                continue;

            // remove in line comments
            if (curLine.Contains("//"))
                curLine = curLine.Substring(0, curLine.IndexOf("//")).Trim();

            if (!curLine.Contains("="))
                continue;

            string[] parts = curLine.Split('=');

            // Lines with more than one '=' are skipped, and for duplicate keys the first line
            // wins.
            if (parts.Length != 2)
                continue;

            // is key present
            string spellKey = parts[0].Replace(" ", string.Empty).ToUpper();
            if (m_spellInfo.ContainsKey(spellKey))
                continue;

            // For the line Fire Ball = "Hot|Burns", the key is FIREBALL, the name is "Fire Ball"
            // and the description is "Hot" and "Burns" on two lines; text after the closing quote
            // is ignored.
            string[] spellData = new string[] { parts[0].TrimEnd(' '), GetCleanDescription(parts[1].Split(new[] { '\"' })[1].Split(new[] { '|' }), string.Empty), string.Empty };
            m_spellInfo.Add(spellKey, spellData);
        }
    }
	
	private static string GetCleanDescription(string[] desc, string cost)
	{
		// The first segment is kept even if empty; later empty segments are dropped rather than
		// giving blank lines.
		string result = desc[0];
		
		// check for multiline description
		if (desc.Length > 1)
		{
			for(int i = 1; i < desc.Length; i++)
			{
				if (string.IsNullOrEmpty(desc[i]))
					continue;
				
				result += "\n";
				result += desc[i];
			}
		}
		
		return result;
	}

    private static string GetName(string key)
    {
        // If the resource is missing, the dictionary stays empty and loading is retried on every
        // call.
        if (m_spellInfo.Count == 0)
            GetSpellInfo();

        if(!m_spellInfo.ContainsKey(key))
            key = key.Replace("Spell_", string.Empty).Replace("SPELL_", string.Empty).ToUpper();

        if (!m_spellInfo.ContainsKey(key))
            return string.Empty;

        return m_spellInfo[key][0];
    }
	
	private static string GetDescription(string key)
	{
		if (m_spellInfo.Count == 0)
            GetSpellInfo();

        if(!m_spellInfo.ContainsKey(key))
            key = key.Replace("Spell_", string.Empty).Replace("SPELL_", string.Empty).ToUpper();

        if (!m_spellInfo.ContainsKey(key))
            return string.Empty;

        return m_spellInfo[key][1];
	}

    public static string GetManaCost(SpellBase spell)
    {
        var cost = spell.CastCost;
        if (spell is SpellBase_Defense)
            cost = string.Format("{0}/s", (spell as SpellBase_Defense).m_manaDrainPerSecond);

        return cost;
    }
	
	public static string GetSpellDamage(SpellBase spell)
	{
		// Spells that are neither projectiles nor area tiles report "N/A".
		var damage = "N/A";
		if (spell is SpellBase_Projectile)
			damage = (spell as SpellBase_Projectile).m_spellDmg.ToString();
		else if (spell is Tile_AreaEffect)
			damage = (spell as Tile_AreaEffect).m_dmgInflict.ToString();

		return damage;
	}
}

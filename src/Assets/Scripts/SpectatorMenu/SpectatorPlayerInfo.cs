/*
 * Shows one player's portrait, name, rank, loadout and hp/mana orbs. In the menu scene,
 * SpectatorMenuUI fills it from room strings through the three-argument SetInfo. In a game scene,
 * Update binds the panel to the wielder for its character index, refreshes the orbs each frame,
 * and highlights the active spell's icon from the spell list that the Wielder overload builds.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Network;
using Assets.Scripts.Spells;
using UnityEngine;
using UnityEngine.UI;

public class SpectatorPlayerInfo : MonoBehaviour
{
	/// <summary>
	/// A 1-based slot number. It picks the wielder (index minus one) and the child names "hp{n}"
	/// and "mana{n}".
	/// </summary>
	public int m_characterIndex;
	public RawImage m_characterImg;
	public Text m_name;
	public Text m_loadout;

	[SerializeField]
    private Text m_rank;

	public Image[] m_loadoutIcons;

	OrbFill[] m_statsOrbs;
    OrbFill[] StatsOrbs
	{
		get
		{
			if (m_statsOrbs == null)
			{
				SetPlayerStatsBars();       
            }
			return m_statsOrbs;
		}
	}

	//	The wielder to look for hp & mana stats from
	Wielder m_wielder;
	//	The spells to show icons for in the loadout section
	List<Assets.Scripts.Enums.Spell> m_spellList;

	/// <summary>
	/// Panels start hidden. The loadout icons are every Image component under the loadout text.
	/// </summary>
	void Start()
	{
		gameObject.SetActive(false);
		m_loadoutIcons = m_loadout.GetComponentsInChildren<Image>();
	}

	void Update()
	{
		//	Called only if in-a-game-scene
		if (PunSingleton<SceneControl>.Instance == null)
		{
			return;
		}
		// With no bound wielder the panel hides itself, and it stays hidden until a SetInfo call
		// binds it.
		if (m_wielder == null)
		{
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			return;
		}

		if (m_wielder != null && string.IsNullOrEmpty(m_name.text))
		{
			m_name.text = m_wielder.Owner.name;
		}

        UpdatePlayerStats();
    }

	void UpdatePlayerStats()
	{
		// Waits until enough wielders exist. For example, slot 2 with one wielder does nothing.
		if (PlayerManager.Instance.WielderCount < m_characterIndex)
		{
			return;
		}
		if (m_wielder == null || string.IsNullOrEmpty(m_loadout.text))
		{
            // Rebinds with full info whenever the loadout text is empty. Max maps slots 0 and 1 to
            // the first wielder.
            SetInfo(PlayerManager.Instance.AllWielders[Mathf.Max(0, m_characterIndex - 1)], true);
            return;
		}
		// Orbs are written only when a value has changed.
		if (m_wielder.HpFill != StatsOrbs[0].Fill)
		{
			StatsOrbs[0].Fill = m_wielder.HpFill;
        }
		if (m_wielder.ManaFill != StatsOrbs[1].Fill)
		{
            StatsOrbs[1].Fill = m_wielder.ManaFill;
        }
    }

	public void UpdateActiveSpell(int spellIndex)
	{
		if (m_spellList == null || m_loadoutIcons == null)
		{
			return;
		}
		for (int i = 0; i < m_spellList.Count; i++)
		{
			// Icon i pairs with m_spellList[i]. Only the icon whose spell's enum value equals
			// spellIndex stays visible.
			m_loadoutIcons[i].gameObject.SetActive((int)m_spellList[i] == spellIndex);
		}
	}

	public void SetInfo(Wielder wielder, bool full = false)
	{
		if (wielder == null)
		{
			gameObject.SetActive(false);
            return;
		}
		m_wielder = wielder;
		// The portrait index comes from the owner's "C0" property.
		m_characterImg.texture = SpectatorMenuUI.Instance.m_outfitPortraits[(int)PlayerProperty.GetPlayerProperty("C0", wielder.Owner)];
		m_name.text = wielder.Owner.name;

		m_loadout.gameObject.SetActive(full);
		if (full)
		{
			string loadout = string.Empty;
			m_spellList = new List<Assets.Scripts.Enums.Spell>();
			// Starts at 1, so the first available spell is left out. For example, four spells give
			// three lines, with newlines only between them.
			for (int i = 1; i < wielder.Wand.m_availableSpells.Count; i++)
			{
				SpellBase spell = wielder.Wand.m_availableSpells[i];
				m_spellList.Add(spell.Type);
				loadout += (spell.Type).ToString().Replace("Spell_", string.Empty).SplitCamelCase();
				if (i < wielder.Wand.m_availableSpells.Count - 1)
				{
					loadout += "\n";
				}
			}
			m_loadout.text = loadout;
		}
		if (m_rank != null)
		{
			m_rank.text = string.Format("{0}", (int)PlayerProperty.GetPlayerProperty("RK", wielder.Owner));
		}

		UpdateActiveSpell(wielder.Wand.ActiveSpellIndex);
		gameObject.SetActive(true);
	}

	public void SetInfo(int characterIndex, string name, params string[] loadout)
	{
		m_characterImg.texture = SpectatorMenuUI.Instance.m_outfitPortraits[characterIndex];
		m_name.text = name;
		// At least two loadout pieces are needed. ["12", "34"] shows "Rank: 12 (34)", and fewer
		// pieces leave the text empty.
		m_loadout.text = (loadout.Length > 1) ? string.Format("Rank: {0} ({1})", loadout[0], loadout[1]) : string.Empty;
		gameObject.SetActive(true);
	}

	public void ResetStats()
	{
		foreach (OrbFill fill in StatsOrbs)
		{
			// Fills every orb back to full.
			fill.Fill = 1;
		}
	}

	public void SetPlayerStatsBars()
	{
		// Finds this slot's orbs through the child names "hp{n}" and "mana{n}".
		m_statsOrbs = new OrbFill[]
		{
			transform.RetrieveChild(string.Format("hp{0}", m_characterIndex), false, false).GetComponent<OrbFill>(),
            transform.RetrieveChild(string.Format("mana{0}", m_characterIndex), false, false).GetComponent<OrbFill>()
		};
    }
}

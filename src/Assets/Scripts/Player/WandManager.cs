/*
 * Static helpers that read and change the spell loadout of the active wand on
 * `GameControl.Instance.Player`, one spell per slot. Reads and writes go through the player's
 * `GetLoadoutSpells` and `UpdateLoadout`, always with the index from `ActiveWandIndex`, unless a
 * caller passes its own wand index. `SaveLoadout` always publishes the spells as a dash-joined
 * integer string in a player property. It persists through `UpdateLoadout` only when asked.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WandManager
{
    private static int sm_activeWandIndex = 0;

    /// <summary>
    /// Builds a new list on each access, so adding or removing items on it does not change the
    /// loadout itself.
    /// </summary>
    public static List<Spell> CurrentLoadout => GameControl.Instance.Player.GetLoadoutSpells(ActiveWandIndex).ToList();

    public static int ActiveWandIndex
    {
        get
        {
            // The stored index is checked on every read: with no player, or no loadout at that
            // index, callers get wand 0. The setter stores any value unchecked.
            if (GameControl.Instance.Player != null && GameControl.Instance.Player.GetLoadoutSpells(sm_activeWandIndex) != null)
                return sm_activeWandIndex;

            return 0;
        }
        set => sm_activeWandIndex = value;
    }

    public static bool GetLoadoutComplete()
    {
        return GetLoadoutComplete(ActiveWandIndex);
    }

    public static bool GetLoadoutComplete(int wandIndex)
    {
        // A Debug connection treats every loadout as complete, so the player check and slot check
        // are skipped.
        if (NetworkMain.IsExpectedConnectionType(new[] { ConnectionType.Debug }))
            return true;

        if (GameControl.Instance.Player == null)
            return false;

        // A loadout is complete only when no slot holds `Spell.None`.
        return !GameControl.Instance.Player.GetLoadoutSpells(wandIndex).ToList().Contains(Spell.None);
    }

    public static void SetSpell(int slotIndex, Spell spell)
    {
        SetSpell(ActiveWandIndex, slotIndex, spell);
    }

    public static void SetSpell(int wandIndex, int slotIndex, Spell spell)
    {
        if (GameControl.Instance.Player == null)
            return;

        var currentLoadout = GameControl.Instance.Player.GetLoadoutSpells(wandIndex);
        // Writes into the array returned by the player, then hands that same array back with the
        // flag set to false. `SaveLoadout` passes true only when its `save` argument is set.
        currentLoadout[slotIndex] = spell;
        GameControl.Instance.Player.UpdateLoadout(currentLoadout, wandIndex, false);
    }

    public static Spell GetSpell(int slotIndex)
    {
        if (GameControl.Instance.Player == null)
            return Spell.None;

        // Reads `Data.Loadouts` directly rather than going through `GetLoadoutSpells`.
        return GameControl.Instance.Player.Data.Loadouts[ActiveWandIndex].Spells[slotIndex];
    }

    public static void SaveLoadout(Spell[] spells, bool save)
    {
        // The property is written even when `save` is false.
        SaveLoadoutToPlayerProperty(spells);

        if(save)
            GameControl.Instance.Player.UpdateLoadout(spells, ActiveWandIndex, true);
    }

    private static void SaveLoadoutToPlayerProperty(Spell[] spells)
    {
        string loadoutString = string.Empty;
        foreach (var spell in spells)
        {
            // For spells with values 3, 0 and 7, the loop builds "3-0-7-" and the trim leaves
            // "3-0-7". An empty array gives an empty string.
            loadoutString = loadoutString + (int)spell;
            loadoutString = loadoutString + "-";
        }

        loadoutString = loadoutString.TrimEnd('-');

        PlayerProperty.SetPlayerProperty("P2", loadoutString, PhotonNetwork.player);
    }
}

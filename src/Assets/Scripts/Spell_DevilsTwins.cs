/*
 * Spawns up to m_numberOfDuplicates networked Dummy copies of the caster on random free tiles when
 * the spell is released. Start builds the resource path from the owner's "CH" player property.
 * Each new press, and every match end or reset, removes the previous copies. Mana is paid on
 * release, and tile picking removes chosen tiles from SceneControl.sm_freeTiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Spell_DevilsTwins : SpellBase
{
    #region Variables

    private List<Tile> m_allTiles;
    [Header("Devils Twin")]
    public int m_numberOfDuplicates = 2;

    public List<Dummy> m_duplicates = new List<Dummy>();

    private string m_pathName;

    #endregion Variables

    #region Spell Flow

    protected override void OnEnable()
    {
        base.OnEnable();
        // These subscriptions are undone in OnDisable; the events call abort with discret false,
        // which clears the duplicates.
        SceneControl.onMatchEnd += AbortSpellCasting;
        SceneControl.onReset += AbortSpellCasting;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SceneControl.onMatchEnd -= AbortSpellCasting;
        SceneControl.onReset -= AbortSpellCasting;
    }

    protected override void Start()
    {
        m_pathName = "Dummies/";
        // When the type is none of the three listed, the path stays "Dummies/".
        switch ((PlayerTypes)PlayerProperty.GetPlayerProperty("CH", Wand.Wielder.Owner))
        {
            case PlayerTypes.Male:
                m_pathName += "Male";
                break;

            case PlayerTypes.Female:
                m_pathName += "Female";
                break;

            case PlayerTypes.Inquisitor:
                m_pathName += "Inquisitor";
                break;
        }

        if (m_allTiles == null)
        {
            m_allTiles = new List<Tile>();
            m_allTiles.AddRange(FindObjectsOfType<Tile>());
        }
    }

    public override void AbortSpellCasting(bool discret = false)
    {
        m_casting = false;

        // A discrete abort stops casting but leaves existing duplicates in place.
        if (!discret)
            ClearDuplicates();
    }

    public override bool CanCast()
    {
        // Needs at least one free tile and is blocked while in the basement.
        return base.CanCast() && SceneControl.sm_freeTiles.Count > 0 &&
           !GameControl.InBasement;
    }

    public override void SpellPress()
    {
        // Unlike the tile base class, the press here starts no coroutine; it only checks mana and
        // hands over to OnPress.
        if (!CanCast() || Wand.OutOfMana(m_manaCost))
            return;

        OnPress();
    }

    protected override void OnPress()
    {
        // Only one set of duplicates exists at a time; the old set goes before the new cast
        // begins.
        ClearDuplicates();
        m_casting = true;
    }

    protected override void OnHold()
    {
    }

    protected override void OnRelease()
    {
        Wielder.ChangeMana(-m_manaCost, false);

        InstantiateDuplicates();

        m_casting = false;
    }

    #endregion Spell Flow

    #region Internals

    public void ClearDuplicates()
    {
        if (m_duplicates == null || m_duplicates.Count == 0)
            return;

        // Entries that are already destroyed are skipped; the list is emptied afterwards so the
        // next cast starts fresh.
        for (int i = 0; i < m_duplicates.Count; i++)
        {
            Dummy dummy = m_duplicates[i];
            if (dummy != null)
            {
                dummy.OnHit(-1);
            }
        }

        m_duplicates.Clear();
    }

    private void InstantiateDuplicates()
    {
        PlaySfx();
        for (int i = 0; i < m_numberOfDuplicates; i++)
        {
            // Stops early once no free tile is left, so fewer duplicates than requested can
            // appear.
            if (SceneControl.sm_freeTiles.Count == 0)
                break;

            Tile tile = GetRandomTile();

            if (tile == null)
                break;

            NetworkUtils.Instantiate("VFX/TeleportArrive", tile.transform.position, Quaternion.identity, 0);
            // The wielder, tile and spell view IDs travel as instantiation data for networked
            // copies.
            object[] data = new object[] { Wielder.photonView.viewID, tile.photonView.viewID, photonView.viewID };
            Dummy dummy = NetworkUtils.Instantiate(m_pathName, tile.transform.position, Wielder.transform.rotation, 0, data).GetComponent<Dummy>();
            m_duplicates.Add(dummy);

            // Offline there is no instantiation data path, so the duplicate's fields and the
            // tile's occupancy are set directly.
            if (!NetworkUtils.ConnectedToGame)
            {
                dummy.m_isDuplicate = true;
                dummy.m_wielder = Wielder;
                dummy.SetConnectedTile(tile, false);
                SceneControl.Instance.OccupyTile(tile.photonView.viewID, photonView.viewID);
            }
        }
    }

    private Tile GetRandomTile()
    {
        // An elevator tile is skipped and another pick is made as long as a non-elevator tile
        // remains; otherwise null. Elevator tiles stay in the free list.
        Tile tile = SceneControl.sm_freeTiles[UnityEngine.Random.Range(0, SceneControl.sm_freeTiles.Count)];
        if (tile.IsElevatorTile)
        {
            if (SceneControl.sm_freeTiles.Count > 1 && SceneControl.sm_freeTiles.Any(t => !t.IsElevatorTile))
                return GetRandomTile();
            return null;
        }
        SceneControl.sm_freeTiles.Remove(tile);
        // The picked tile leaves the free list even when occupied or under an effect; then another
        // pick is made while tiles remain, else null.
        return tile.IsOccupied || tile.IsEffectActive ? (SceneControl.sm_freeTiles.Count > 0 ? GetRandomTile() : null) : tile;
    }

    #endregion Internals
}

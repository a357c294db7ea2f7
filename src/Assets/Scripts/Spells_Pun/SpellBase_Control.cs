/*
 * Casts one of four spells, chosen by m_spellType, that act on the other wand's receiver.
 * GlimmerBolt and BarsOfTheSun each send one RPC with a duration to the opponent's remote copies
 * and charge m_manaCost once; BarsOfTheSun also spawns a networked effect that is destroyed after
 * that duration. RadiantSiphon and NightLeach run until released: a coroutine drains the
 * opponent's mana or HP, a repeating 0.1 s invoke drains the caster's mana, NightLeach also heals
 * the caster, and SpellHold bends a drawn arc through the aim point. AbortSpellCasting stops these
 * timers and coroutines and removes the effect.
 */
using UnityEngine;

public class SpellBase_Control : SpellBase
{
    public enum OpponentControlSpellTypes
    {
        GlimmerBolt,
        BarsOfTheSun,
        RadiantSiphon,
        NightLeach
    }

    [Header("Control")]
    public OpponentControlSpellTypes m_spellType;
    public float m_timeframe = 3f;
    public int m_statDrain;
    public int m_statGain;

    public GameObject m_spellActiveEffect;
    public GameObject m_controlEffect;
    
    private Vector3[] m_hitPositions;
    private ControlEffectHandler m_effectHandler;
    private WandReceiver m_opponent;
    
    /// <summary>
    /// Found lazily by scanning every WandReceiver in the scene; the last one that is not this
    /// wand's own receiver is kept, and it stays cached until that object is destroyed.
    /// </summary>
    public WandReceiver Opponent
    {
        get
        {
            if (m_opponent == null)
            {
                foreach (WandReceiver recv in FindObjectsOfType<WandReceiver>())
                {
                    if (recv != Wand.Receiver)
                    {
                        m_opponent = recv;
                    }
                }
            }
            return m_opponent;
        }
    }

    public override void SpellPress()
    {
        if (!CanCast())
        {
            return;
        }

        if (Wand.OutOfMana(m_manaCost))
        {
            return;
        }

        m_casting = true;
        switch (m_spellType)
        {
            case OpponentControlSpellTypes.GlimmerBolt:
                // With PhotonTargets.Others, the caster's own copy does not run the RPC.
                Opponent.photonView.RPC("BlindPlayer", PhotonTargets.Others, m_timeframe);
                Wand.Wielder.ChangeMana(-m_manaCost);
                break;
            case OpponentControlSpellTypes.BarsOfTheSun:
                Opponent.photonView.RPC("BlockTeleport", PhotonTargets.Others, m_timeframe);
                InstantiateControlEffect();
                Wand.Wielder.ChangeMana(-m_manaCost);
                break;
            case OpponentControlSpellTypes.RadiantSiphon:
            case OpponentControlSpellTypes.NightLeach:
                SetInitialArchPositions();
                InstantiateControlEffect();
                if(m_spellType == OpponentControlSpellTypes.RadiantSiphon)
                {
                    // The opponent's drain routine runs on this component, so StopAllCoroutines
                    // here ends it.
                    StartCoroutine(Opponent.DrainManaContinuous(m_statDrain));
                }
                else
                {
                    StartCoroutine(Opponent.DrainHPContinuous(m_statDrain));
                    // Ticks every 0.1 s, ten times per second, until cancelled.
                    InvokeRepeating("GainHP", 0.1f, 0.1f);
                }
                InvokeRepeating("DrainMana", 0.1f, 0.1f);
                break;
        }
    }

    private void SetInitialArchPositions()
    {
        // Start at the caster and end at the opponent, both one unit up; SpellHold fills in the
        // middle from the aim point.
        m_hitPositions = new Vector3[]
            {
                transform.position + Vector3.up,
                Vector3.zero,
                Opponent.transform.position + Vector3.up
            };
    }
    public override void SpellHold()
    {
        // Holding after the cast has ended aborts once casting is no longer possible, for example
        // with no opponent.
        if (!m_casting)
        {
            if (!CanCast())
            {
                AbortSpellCasting();
            }
            return;
        }

        switch (m_spellType)
        {
            case OpponentControlSpellTypes.GlimmerBolt:
                break;
            case OpponentControlSpellTypes.BarsOfTheSun:
                break;
            case OpponentControlSpellTypes.RadiantSiphon:
            case OpponentControlSpellTypes.NightLeach:
                // No handler means no VFX prefab was found, so the arc is not drawn.
                if (m_effectHandler == null)
                {
                    return;
                }

                m_hitPositions[1] = m_player.Aim.CurrentHitPoint;
                Wand.CalculateProjectileCurve(m_hitPositions);
                m_effectHandler.UpdateLines(Wand.m_archPositions.ToArray());
                break;
        }
    }
    public override void SpellRelease()
    {
        if (!m_casting)
        {
            return;
        }

        AbortSpellCasting();
    }

    private void InstantiateControlEffect()
    {
        // The prefab path is the spell name with spaces removed, under VFX in Resources; without a
        // prefab no effect spawns.
        if (Resources.Load("VFX/" + Name.Replace(" ", string.Empty)) == null)
        {
            return;
        }

        GameObject obj = null;
        Wielder opponent = null;
        Transform t;

        switch (m_spellType)
        {
            case OpponentControlSpellTypes.GlimmerBolt:
                break;
            case OpponentControlSpellTypes.BarsOfTheSun:
                if (SceneControl.Instance.CanGetOpponentWielder(Wielder, out opponent))
                {
                    // Spawned at the tile whose index is stored in the player property "TI".
                    t = SceneControl.Instance.AllTiles[(int)PlayerProperty.GetPlayerProperty("TI")].transform;
                    obj = PhotonNetwork.Instantiate("VFX/" + Name.Replace(" ", string.Empty), t.position, t.rotation, 0);
                    m_controlEffect = obj;
                    // Removed after m_timeframe, the same duration sent with the block RPC.
                    Invoke("DestroyEffect", m_timeframe);
                }
                break;
            case OpponentControlSpellTypes.RadiantSiphon:
            case OpponentControlSpellTypes.NightLeach:
                obj = PhotonNetwork.Instantiate("VFX/" + Name.Replace(" ", string.Empty), Wand.TipPos, Quaternion.identity, 0);
                m_controlEffect = obj;
                m_effectHandler = obj.GetComponent<ControlEffectHandler>();
                break;
        }
    }
    private void DestroyEffect()
    {
        if (m_controlEffect != null)
        {
            PhotonNetwork.Destroy(m_controlEffect);
        }
    }

    public override void AbortSpellCasting(bool discret = false)
    {
        if (Wielder.m_mode == InputMode.DESKTOP)
        {
            InputManager.Instance.ResetRequired = true;
        }

        m_casting = false;
        switch (m_spellType)
        {
            case OpponentControlSpellTypes.GlimmerBolt:
                break;
            case OpponentControlSpellTypes.BarsOfTheSun:
                break;
            case OpponentControlSpellTypes.RadiantSiphon:
            case OpponentControlSpellTypes.NightLeach:
                // Cleanup runs only when an opponent exists.
                if (Opponent != null)
                {
                    DestroyEffect();
                    StopAllCoroutines();
                    // Stops every coroutine on the opponent's receiver, not only the drain.
                    Opponent.StopAllCoroutines();
                    CancelInvoke("DrainMana");
                    CancelInvoke("GainHP");
                }
                break;
        }
    }
    public override bool CanCast()
    {
        // Unity object conversion: false when no opponent exists or it has been destroyed.
        bool result = !m_casting && Opponent;

        return result;
    }

    private void GainHP()
    {
        // Ends the whole spell, drain included, once the caster's HP is exactly 100.
        if (Wand.Wielder.HP == 100)
        {
            AbortSpellCasting();
            return;
        }
        // Integer division: m_statGain 25 gives 2 HP per tick, 20 per second, and values under 10
        // give nothing.
        Wand.Wielder.UpdateHP(m_statGain / 10);
    }

    private void DrainMana()
    {
        // One tenth of m_manaCost per 0.1 s tick, so m_manaCost acts as a cost per second.
        if(Wand.OutOfMana(m_manaCost / 10))
        {
            AbortSpellCasting();
            return;
        }
        Wand.Wielder.ChangeMana(-(m_manaCost / 10));
    }

    #region Not Used
    protected override void OnPress()
    {
    }

    protected override void OnHold()
    {
    }

    protected override void OnRelease()
    {
    }
    #endregion
}

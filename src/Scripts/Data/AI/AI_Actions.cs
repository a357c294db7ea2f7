/*
 * Drives a bot's behaviour as small actions pushed onto the BotAIController. Action_Think looks at
 * health, mana, the bot's tile effects and its facing, then pushes rotate, hold, teleport or cast
 * actions. The static helpers choose a spell and score destination tiles. Every nested action and
 * helper reads the one static AI controller, which Action_Think's constructor assigns, so an
 * Action_Think must be built before any other action runs. Casting actions write the shared
 * m_targetTime cooldown and Action_Hold waits on it, which is how firing is throttled.
 */
using System.Linq;
using UnityEngine;

public class AI_Actions
{
    /// <summary>
    /// Shared by every nested action and helper, and overwritten whenever an Action_Think is
    /// constructed, so all actions act on the most recently assigned bot.
    /// </summary>
    public static BotAIController AI { get; set; }
    public const int MINIMUM_MANA_VALUE = 25;
    /// <summary>
    /// Passed to Quaternion.RotateTowards as degrees per second, scaled by the frame time.
    /// </summary>
    public const float HEAD_ROTATION_SPEED = 75;
    /// <summary>
    /// Facing counts as aimed once the cosine between head forward and the target direction reaches
    /// this, which is within about a quarter of a degree.
    /// </summary>
    public const float MIN_DOT_VALUE = 0.99999f;

    /// <summary>
    /// Game time the next cast must wait for; Action_Hold finishes when Time.time reaches it, and
    /// Action_UseSpell.OnEnd pushes it forward after each cast.
    /// </summary>
    public static float m_targetTime;
    /// <summary>
    /// Delay last added to m_targetTime; Action_UseSpell.OnEnd recomputes it from the wand's active
    /// spell.
    /// </summary>
    public static float m_fireRate = 0.3f;

    public enum AIStance
    {
        Any = 0,
        Defense,
        Damage
    }

    /// <summary>
    /// Defense with mana under 25 returns wand slot 0 only if a tile is found, and that search also
    /// stores the tile in AI.m_highlightedTile. For Any, a defensive last-known enemy spell
    /// upgrades the stance to Damage; otherwise GetSpell decides. Damage prefers Petrifying Prison
    /// when the target's tile is visible, the target can teleport, and it stands on exactly one
    /// effect that doesn't block teleporting.
    /// </summary>
    public static SpellBase CanGetBestSpell(AIStance stance)
    {
        if (stance == AIStance.Defense)
        {
            if (AI.Mana < MINIMUM_MANA_VALUE && CanGetBestTile(out AI.m_highlightedTile, stance))
                return AI.Wand.m_availableSpells[0];
            return GetSpell(stance);
        }

        Tile currentTargetTile = AI.Target.CurrentTile;
        switch (stance)
        {
            case AIStance.Any:
            case AIStance.Defense:
                if (AI.LastKnownSpell as SpellBase_Defense != null)
                    stance = AIStance.Damage;
                else
                    return GetSpell(stance);
                break;
            case AIStance.Damage:
                break;
        }

        if (AI.m_aoeSpells.Count > 0 && stance == AIStance.Damage && AI.m_visibleTiles.Contains(AI.TargetTile) && currentTargetTile.m_activeEffectHandlers.Count == 1 && !currentTargetTile.m_activeEffectHandlers[0].m_blockTeleport)
        {
            if (AI.Target.CanTeleport)
            {
                // m_currentSpells and Wand.m_availableSpells are parallel, so an index in one
                // selects the same spell's slot in the other.
                if (AI.m_currentSpells.Contains(Spells.Spell_PetrifyingPrison))
                    return AI.Wand.m_availableSpells[AI.m_currentSpells.ToList().IndexOf(Spells.Spell_PetrifyingPrison)];
            }
        }
        return GetSpell(stance);
    }

    /// <summary>
    /// Any resolves by recursion: mana above 75 picks Damage, otherwise Defense. Defense returns
    /// the projectile with the lowest mana cost. Damage prefers Acid Cloud on a visible target tile
    /// with no active effect; otherwise it sorts projectiles ascending by m_spellDmg, with CanCast
    /// breaking ties, and returns the first. m_allProjectiles needs at least one entry for the
    /// final index.
    /// </summary>
    private static SpellBase GetSpell(AIStance stance)
    {
        var validSpells = AI.m_allProjectiles.ToList();
        switch (stance)
        {
            case AIStance.Any:
                if (AI.Mana > 75f)
                    return GetSpell(AIStance.Damage);
                return GetSpell(AIStance.Defense);

            case AIStance.Defense:
                validSpells = validSpells.OrderBy(x => x.Value.m_manaCost).ToList();
                break;

            case AIStance.Damage:
                if (AI.m_visibleTiles.Contains(AI.Target.CurrentTile))
                {
                    if (!AI.Target.CurrentTile.IsEffectActive && AI.m_aoeSpells.Count > 0 && AI.m_currentSpells.Contains(Spells.Spell_AcidCloud))
                        return AI.Wand.m_availableSpells[AI.m_currentSpells.ToList().IndexOf(Spells.Spell_AcidCloud)];
                }
                if (AI.m_allProjectiles.Count > 0)
                    validSpells = validSpells.OrderBy(x => x.Value.m_spellDmg).ThenBy(x => x.Value.CanCast()).ToList();
                break;
        }
        return validSpells[0].Value;
    }

    /// <summary>
    /// Scores every visible tile except the target's tile and occupied ones, and keeps the highest
    /// score; a tie keeps the earlier tile. bestTile is nulled first, so a caller passing
    /// AI.m_highlightedTile clears it when no tile qualifies.
    /// </summary>
    public static bool CanGetBestTile(out Tile bestTile, AIStance searchParam)
    {
        bestTile = null;

        // Starts below the -1100 that both penalties reach together, so a penalised tile can still
        // be chosen when nothing better exists.
        int tileVisibiltyCount = -2000;
        foreach (Tile tile in AI.m_visibleTiles)
        {
            if (AI.Target.CurrentTile == tile || tile.IsOccupied)
                continue;

            int count = 0;
            // Adds 100 for Damage or subtracts 100 for Defense when the tile can see the target's
            // tile; Any ignores line of sight.
            if (searchParam != AIStance.Any && tile.m_visibleTiles.Contains(AI.TargetTile))
                count += 100 * (searchParam == AIStance.Defense ? -1 : 1);

            if (tile.IsElevatorTile || tile.IsEffectActive)
                count -= 1000;

            // Give it a small boost if its attackable
            count += tile.m_visibleTileCount * 10;

            // Adjust via distance
            float dist1 = (tile.transform.position - AI.Target.transform.position).magnitude;
            int roundUp = Mathf.CeilToInt(dist1);
            // Integer division by the ceiling of the distance, clamped to at least 1. Example:
            // Damage stance, the tile sees the target, has 5 visible tiles and is 3.2 units away,
            // giving (100 + 50) / 4 = 37.
            count /= Mathf.Clamp(roundUp, 1, roundUp);

            if (count > tileVisibiltyCount)
            {
                tileVisibiltyCount = count;
                bestTile = tile;
            }
        }
        return bestTile != null;
    }

    /// <summary>
    /// Re-evaluates the bot when it starts, each frame it is the current action, and when it ends;
    /// it never marks itself finished.
    /// </summary>
    public class Action_Think : IAction
    {
        public Action_Think(BotAIController ai)
        {
            AI = ai;
        }

        public bool IsFinished { get; set; }
        public void OnStart()
        {
            Think();
        }
        void Think()
        {
            // Standing in an active effect without armor: escape by teleport first, else by Chaos
            // Leap once the head faces the target.
            if (AI.CurrentTile.IsEffectActive && !AI.IsArmorActive)
            {
                if (AI.CanTeleport && CanGetBestTile(out AI.m_highlightedTile, AIStance.Any) && AI.Mana > 20f)
                {
                    AI.PushAction(new Action_UseSpell(Spells.Spell_Teleport));
                }
                else if (AI.HasChaosPort && AI.Mana > 25f)
                {
                    Vector3 chaosLeapDir = AI.TargetPosition - AI.m_head.position;
                    if (Vector3.Dot(AI.m_head.forward, chaosLeapDir.normalized) < MIN_DOT_VALUE)
                        AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
                    else AI.PushAction(new Action_UseSpell(Spells.Spell_ChaosLeap));
                }
                // Checked even after an escape was pushed, so one Think can push more than one
                // action. Armor is cast when the tile has several effects, or one that doesn't
                // block teleporting. If armor is affordable but that test fails, nothing below
                // runs.
                if (AI.HasArmor && AI.Mana > 30f)
                {
                    if (AI.CurrentTile.m_activeEffectHandlers.Count > 1 || (AI.CurrentTile.m_activeEffectHandlers.Count == 1 && !AI.CurrentTile.m_activeEffectHandlers[0].m_blockTeleport))
                    {
                        AI.PushAction(new Action_UseSpell(Spells.Spell_ArmorOfTheSun));
                        return;
                    }
                }
                else if (m_targetTime > Time.time)
                {
                    // The cooldown from the last cast is still running.
                    AI.PushAction(new Action_Hold());
                }
                else
                {
                    Vector3 targetDir = AI.TargetPosition - AI.m_head.position;
                    if (Vector3.Dot(AI.m_head.forward, targetDir.normalized) < MIN_DOT_VALUE)
                        AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
                    else if (AI.Mana > MINIMUM_MANA_VALUE)
                    {
                        // Casts only when the player is visible or a shield is in the way.
                        if (AI.IsPlayerVisible || AI.IsBlockedByShield)
                            AI.PushAction(new Action_UseSpell(CanGetBestSpell(AIStance.Damage)));
                    }
                }
            }
            else if (AI.HP > 75f)
            {
                // A healthy bot that can't see the target's tile teleports to an attacking tile.
                if (AI.Mana > 50f && !AI.m_visibleTiles.Contains(AI.TargetTile)
                    && AI.CanTeleport && CanGetBestTile(out AI.m_highlightedTile, AIStance.Damage))
                {
                    AI.PushAction(new Action_UseSpell(Spells.Spell_Teleport));
                    return;
                }

                if (m_targetTime > Time.time)
                {
                    AI.PushAction(new Action_Hold());
                    return;
                }

                Vector3 targetDir = AI.TargetPosition - AI.m_head.position;
                // Turns toward the target first; the cast happens on a later Think, once the head
                // is aligned.
                if (Vector3.Dot(AI.m_head.forward, targetDir.normalized) < MIN_DOT_VALUE)
                    AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
                else if (AI.IsPlayerVisible || AI.IsBlockedByShield)
                    AI.PushAction(new Action_UseSpell(CanGetBestSpell(AI.HP < 20f ? AIStance.Defense : AIStance.Any)));
            }
            else if (AI.Mana > 50f)
            {
                if (m_targetTime > Time.time)
                {
                    AI.PushAction(new Action_Hold());
                    return;
                }

                // HP is at most 75 on this path, so HP under 20 switches the spell pick to
                // Defense.
                Vector3 targetDir = AI.TargetPosition - AI.m_head.position;
                if (Vector3.Dot(AI.m_head.forward, targetDir.normalized) < MIN_DOT_VALUE)
                    AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
                else if (AI.IsPlayerVisible || AI.IsBlockedByShield)
                    AI.PushAction(new Action_UseSpell(CanGetBestSpell(AI.HP < 20f ? AIStance.Defense : AIStance.Any)));
            }
            else if (AI.LastKnownSpell as SpellBase_Projectile != null || AI.LastKnownSpell as Tile_AreaEffect != null)
            {
                // Low mana and the enemy last used a projectile or area effect: teleport to a tile
                // out of the target's sight if one scores. Otherwise keep facing the target
                // without restarting a rotation already under way.
                if (AI.m_visibleTiles.Contains(AI.TargetTile) && AI.CanTeleport && CanGetBestTile(out AI.m_highlightedTile, AIStance.Defense))
                    AI.PushAction(new Action_UseSpell(Spells.Spell_Teleport));
                else if (!(AI.CurrentAction as Action_Rotate != null))
                {
                    Vector3 targetDir = AI.TargetPosition - AI.m_head.position;
                    if (Vector3.Dot(AI.m_head.forward, targetDir.normalized) < MIN_DOT_VALUE)
                        AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
                }
            }
            else if (!(AI.CurrentAction as Action_Rotate != null))
            {
                Vector3 targetDir = AI.TargetPosition - AI.m_head.position;
                if (Vector3.Dot(AI.m_head.forward, targetDir.normalized) < MIN_DOT_VALUE)
                    AI.PushAction(new Action_Rotate(AI.m_head, AI.TargetPosition));
            }
        }
        public void During()
        {
            // Re-thinks only while an Action_Think is the controller's current action.
            if (!(AI.CurrentAction as Action_Think != null))
                return;
            Think();
        }
        public void OnEnd()
        {
            // Ending restarts the thinking, so this action loops rather than finishing.
            OnStart();
        }
    }

    public class Action_Flee : IAction
    {
        public Action_Flee(AIStance stance)
        {
            m_stance = stance;
        }

        private AIStance m_stance;
        public bool IsFinished { get; set; }

        public void OnStart()
        {
            // One-shot: pushes a teleport to the best tile for its stance if possible, then
            // finishes in OnStart.
            if (AI.CanTeleport && CanGetBestTile(out AI.m_highlightedTile, m_stance))
                AI.PushAction(new Action_UseSpell(Spells.Spell_Teleport));
            OnEnd();
        }

        public void During()
        {
        }

        public void OnEnd()
        {
            IsFinished = true;
        }
    }

    public class Action_Hold : IAction
    {
        public bool IsFinished { get; set; }

        public void OnStart()
        {
        }

        public void During()
        {
            // Reads the shared m_targetTime each frame, so a later cast that moves it also
            // lengthens this wait.
            if (!IsFinished && Time.time >= m_targetTime)
                OnEnd();
        }

        public void OnEnd()
        {
            IsFinished = true;
        }
    }

    public class Action_UseSpell : IAction
    {
        public Action_UseSpell(Spells spell)
        {
            // An unavailable spell leaves m_spell unset and finishes at once. That also resets the
            // cooldown from whatever spell the wand has active.
            if (!AI.m_currentSpells.Contains(spell))
            {
                OnEnd();
                return;
            }
            m_spell = AI.Wand.m_availableSpells[AI.m_currentSpells.ToList().IndexOf(spell)];
            // Captures the controller's highlighted tile when the action is built.
            m_tile = AI.HighlightedTile;
        }

        public Action_UseSpell(SpellBase spell)
        {
            m_spell = spell;
            m_tile = AI.HighlightedTile;
        }

        public bool IsFinished { get; set; }
        public SpellBase m_spell;
        public Tile m_tile;

        public void OnStart()
        {
            // Teleport spells are cast from wand slot 0 and only pressed; During decides when the
            // action ends.
            if (m_spell as Tile_Teleport != null || m_spell as Tile_TeleportRandom != null)
            {
                AI.Wand.SelectSpell(0);
                AI.Wand.ActiveSpell.SpellPress();
                return;
            }
            else
            {
                if (AI.Wand.ActiveSpell != m_spell)
                    AI.Wand.SelectSpell(m_spell);
                // Area effects aim at the target's current tile through AI.m_highlightedTile.
                if (m_spell as Tile_AreaEffect != null)
                {
                    // An unaffordable area effect sets a two-second wait and pushes a Hold instead
                    // of casting.
                    if (m_spell.m_manaCost > AI.Mana)
                    {
                        m_targetTime = Time.time + 2f;
                        AI.PushAction(new Action_Hold());
                        return;
                    }
                    else AI.m_highlightedTile = AI.Target.CurrentTile;
                }
            }

            AI.Wand.ActiveSpell.SpellPress();
            // Against a defensive enemy spell, Devil's Spit takes a lobbed arc half the time,
            // since Random.Range with ints returns 0 or 1. The arc runs from the wand tip, to five
            // units above the target, to the target position.
            if (m_spell.Type == Spells.Spell_DevilsSpit && AI.LastKnownSpell as SpellBase_Defense != null && Random.Range(0, 2) > 0)
                (m_spell as SpellBase_Projectile).SetOverrideArcPoints(new Vector3[] { AI.Wand.TipPos, AI.Target.transform.position + (Vector3.up * 5), AI.TargetPosition });

            // These channelled spells stay pressed; During keeps holding them and ends the action.
            if (m_spell.Type == Spells.Spell_LightningStrike || m_spell.Type == Spells.Spell_FlamingPhoenix || m_spell.Type == Spells.Spell_ElectricFist)
                return;

            // Other spells are held and released in the same frame.
            AI.Wand.ActiveSpell.SpellHold();
            AI.Wand.ActiveSpell.SpellRelease();
            OnEnd();
        }

        public void During()
        {
            if (m_spell.Type == Spells.Spell_LightningStrike || m_spell.Type == Spells.Spell_FlamingPhoenix)
            {
                // Keeps channelling while the spell is active, the target isn't teleporting and no
                // shield blocks; otherwise it falls through to OnEnd.
                if (AI.Wand.ActiveSpell.IsActive && !AI.Target.Teleport.IsTeleporting && !AI.IsBlockedByShield)
                {
                    AI.Wand.ActiveSpell.SpellHold();
                    return;
                }
            }
            else if (m_spell.Type == Spells.Spell_ElectricFist)
            {
                // Electric Fist is held while active and the target has no highlighted tile, then
                // released unless the target is mid-teleport.
                if (AI.Wand.ActiveSpell.IsActive && AI.Target.HighlightedTile == null)
                {
                    AI.Wand.ActiveSpell.SpellHold();
                    return;
                }
                else if (!AI.Target.Teleport.IsTeleporting)
                    AI.Wand.ActiveSpell.SpellRelease();
            }
            else if (AI.Teleport.IsTeleporting)
            {
                // The bot's own teleport finishes the action without touching the cooldown.
                IsFinished = true;
                return;
            }
            OnEnd();
        }

        /// <summary>
        /// The cooldown comes from the wand's active spell, not m_spell. A numeric SpellDamage of
        /// 40 gives 40 × 0.025 = 1 second, a teleport gives 0.25, and anything else gives 1.5.
        /// </summary>
        public void OnEnd()
        {
            int attackLength = 0;
            if (int.TryParse(AI.Wand.ActiveSpell.SpellDamage, out attackLength))
                m_fireRate = (float)attackLength * 0.025f;
            else if (AI.Wand.ActiveSpell.Type == Spells.Spell_Teleport)
                m_fireRate = 0.25f;
            else m_fireRate = 1.5f;

            m_targetTime = Time.time + m_fireRate;
            IsFinished = true;
        }
    }

    /// <summary>
    /// Turns a transform toward a point fixed at construction, so a moving target isn't followed.
    /// At 75 degrees per second, a 90-degree turn takes about 1.2 seconds.
    /// </summary>
    public class Action_Rotate : IAction
    {
        public Action_Rotate(Transform rotateTf, Vector3 endPoint)
        {
            m_rotateTf = rotateTf;
            m_endPoint = endPoint;
        }

        public bool IsFinished { get; set; }
        private Transform m_rotateTf;
        private Vector3 m_endPoint;

        public void During()
        {
            Vector3 direction = m_endPoint - (m_rotateTf.position);
            Quaternion lookRotation = Quaternion.LookRotation(direction);
            m_rotateTf.transform.rotation = Quaternion.RotateTowards(m_rotateTf.transform.rotation, lookRotation, Time.deltaTime * HEAD_ROTATION_SPEED);
            float dot = Vector3.Dot(m_rotateTf.transform.forward, direction.normalized);
            // Finishes once the facing is within MIN_DOT_VALUE of the end point.
            if (dot >= MIN_DOT_VALUE)
                OnEnd();
        }

        public void OnStart()
        {
        }

        public void OnEnd()
        {
            IsFinished = true;
        }
    }
}

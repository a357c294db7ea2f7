/*
 * Plays spells and combat through TestArena. Each test first tunes a spell prefab's fields so the
 * spawned wand uses those values, then spawns both wielders and starts the match. It then feeds
 * wand input, aims and advances EngineLoop frames. Effects on the network are checked through the
 * RPCs the remote opponent receives, and the opponent's answers, such as PunOccupyTileResponse
 * accepting or refusing a tile, are injected as RPCs. The expected values imply that mana and HP
 * start at 100, so each mana assertion is 100 minus the cast cost set on the prefab.
 */
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Defense;
using Assets.Scripts.Tiles;
using UnityEngine;
using Xunit;

public class SpellAndCombatTests : WandsTest
{
    [Fact]
    public void ProjectileSelectedAndCastFromTheWandReachesTheOpponent()
    {
        // Damage 12 and cost 10 are set on the prefab before Create, so the spawned wand carries
        // them.
        SpellBase_Projectile missile = TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile);
        missile.m_projectileBehaviour = ProjectileBehaviour.Straight;
        missile.m_spellDmg = 12;
        Program.Set(missile, "m_castCost", 10);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();

        // Pushing the stick up selects the missile, as the active-spell assertion confirms.
        arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
        arena.AimAt(arena.OpponentWielder.Dummy.transform.position);
        arena.PressPrimary();
        EngineLoop.RunFrames(2);

        Assert.Equal(Spell.Spell_MagicMissile, arena.LocalPlayer.Wand.ActiveSpell.Type);
        // 100 − 10 = 90.
        Assert.Equal(90f, arena.LocalWielder.Mana);
        var shot = arena.Opponent.ReceivedRpcs.Single(r => r.Method == "CreateProjectile");
        // Args[2] of CreateProjectile carries the damage, 12 here.
        Assert.Equal(12, shot.Args[2]);
    }

    [Fact]
    public void TeleportMovesToAHighlightedFreeTileAndATakenTileRefundsTheCost()
    {
        Program.Set(TestArena.SpellPrefab<Tile_Teleport>(Spell.Spell_Teleport), "m_castCost", 5);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        // Tile 2 is the teleport target.
        Tile target = arena.Tiles[2];

        // Teleport input plus aiming highlights the tile. Two frames let the highlight update.
        arena.Input.OnTeleportInput(InputState.Down);
        arena.AimAt(target.transform.position);
        EngineLoop.RunFrames(2);
        Assert.Same(target, arena.LocalPlayer.HighlightedTile);
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        // The opponent answers the occupy request for the target tile with true, naming the local
        // wielder.
        arena.Opponent.Rpc(2, "PunOccupyTileResponse", PhotonTargets.Others, target.photonView.viewID, true, true, 0f, arena.LocalWielder.ViewID);
        // Waits until the teleport finishes, with 120 as the limit.
        EngineLoop.RunUntil(() => !arena.LocalWielder.Teleport.IsTeleporting, 120);

        Assert.Equal(target.transform.position, arena.LocalPlayer.transform.position);
        Assert.Same(target, arena.LocalWielder.CurrentTile);
        // 100 − 5 = 95.
        Assert.Equal(95f, arena.LocalWielder.Mana);
        Assert.True(target.IsOccupied);

        // The opponent took the next tile at the same moment and the master's answer refuses it: back to the tile, cost refunded.
        Tile taken = arena.Tiles[3];
        // Forty frames let the first teleport settle before the second cast.
        EngineLoop.RunFrames(40);
        arena.AimAt(taken.transform.position);
        EngineLoop.RunFrames(2);
        float mana = arena.LocalWielder.Mana;
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        // The cost is taken at the cast, before any answer arrives.
        Assert.Equal(mana - 5f, arena.LocalWielder.Mana);
        // The answer refuses tile 3 and names the opponent's wielder as holding it.
        arena.Opponent.Rpc(2, "PunOccupyTileResponse", PhotonTargets.Others, taken.photonView.viewID, false, true, 0f, arena.OpponentWielderView);
        EngineLoop.RunFrames(1);
        // One frame after the refusal the 5 mana are back.
        Assert.Equal(mana, arena.LocalWielder.Mana);
        EngineLoop.RunFrames(60);

        Assert.Equal(target.transform.position, arena.LocalPlayer.transform.position);
        Assert.Same(target, arena.LocalWielder.CurrentTile);
        // the opponent keeps its tile, here and on its client
        Assert.Same(arena.OpponentWielder, taken.OccupantWielder);
        // The local client never sent a PunOccupyTile that frees the opponent's tile 3.
        Assert.DoesNotContain(arena.Opponent.ReceivedRpcs, r => r.Method == "PunOccupyTile" && (int)r.Args[0] == taken.photonView.viewID && !(bool)r.Args[1]);
    }

    [Fact]
    public void ChaosLeapLandsOnAFreeTileAndWhenRefusedLeapsOnWithoutRefund()
    {
        Tile_TeleportRandom leap = TestArena.SpellPrefab<Tile_TeleportRandom>(Spell.Spell_ChaosLeap);
        Program.Set(leap, "m_castCost", 15);
        AudioClip clip = Resources.Load<AudioClip>("Sfx/Hit");
        // Two teleport clips are set, which PunChangeClip selects between by index.
        Program.Set(leap, "m_teleportSfxClips", new[] { clip, clip });
        // Adds an AudioSource only if the prefab has none.
        leap.m_initAudioSource = leap.GetComponent<AudioSource>() ?? leap.gameObject.AddComponent<AudioSource>();
        // The wielder prefab's first spell is set to Chaos Leap before Spawn, so the spawned
        // wielder carries it.
        TestArena arena = TestArena.Create(3);
        Resources.Load<Wielder>("Wielder").m_currentSpells[0] = Spell.Spell_ChaosLeap;
        arena.Spawn();
        // The opponent claims tile 1 before the match starts, leaving tile 2 as the free tile for
        // the first leap.
        arena.Opponent.Rpc(2, "PunOccupyTile", PhotonTargets.Others, arena.Tiles[1].photonView.viewID, true, 0f, arena.OpponentWielderView);
        arena.StartMatch();
        Wielder wielder = arena.LocalWielder;
        var rpcs = arena.Opponent.ReceivedRpcs;

        // No tile is highlighted for it: the leap takes the only free tile and pays; its start sound plays on this client only.
        arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
        EngineLoop.RunFrames(2);
        Assert.Null(arena.LocalPlayer.HighlightedTile);
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        // 100 − 15 = 85, paid at the cast.
        Assert.Equal(85f, wielder.Mana);
        Assert.True(arena.LocalPlayer.Wand.ActiveSpell.m_initAudioSource.isPlaying);
        arena.Opponent.Rpc(2, "PunOccupyTileResponse", PhotonTargets.Others, arena.Tiles[2].photonView.viewID, true, true, 0f, wielder.ViewID);
        EngineLoop.RunUntil(() => !wielder.Teleport.IsTeleporting, 120);
        Assert.Same(arena.Tiles[2], wielder.CurrentTile);
        // The last PunChangeClip sent to the opponent selects clip index 0.
        Assert.Equal(0, rpcs.Last(r => r.Method == "PunChangeClip").Args[0]);
        // No PunPlaySfx is sent, so the start sound plays only on this client.
        Assert.DoesNotContain(rpcs, r => r.Method == "PunPlaySfx");

        // The opponent took the tile it leaps to next and its client refuses: it leaps on to a free tile (the one it left), no refund.
        EngineLoop.RunFrames(40);
        float mana = wielder.Mana;
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        // The answer refuses tile 0 and names the opponent.
        arena.Opponent.Rpc(2, "PunOccupyTileResponse", PhotonTargets.Others, arena.Tiles[0].photonView.viewID, false, true, 0f, arena.OpponentWielderView);
        EngineLoop.RunFrames(1);
        // The 15 mana stay spent after the refusal.
        Assert.Equal(mana - 15f, wielder.Mana);
        EngineLoop.RunUntil(() => !wielder.Teleport.IsTeleporting, 120);
        // The leap ends back on tile 2, the tile it started from.
        Assert.Same(arena.Tiles[2], wielder.CurrentTile);
    }

    [Fact]
    public void ArmourCastFromTheWandDeflectsDamageAndDeathEndsTheMatch()
    {
        Spell_ArmorOfTheSun armour = TestArena.SpellPrefab<Spell_ArmorOfTheSun>(Spell.Spell_ArmorOfTheSun);
        Program.Set(armour, "m_castCost", 20);
        // Three highlight colours are set on the armour prefab.
        Program.Set(armour, "m_highlightColors", new[] { Color.yellow, Color.yellow, Color.yellow });
        TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile).m_projectileBehaviour = ProjectileBehaviour.Straight;
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        // Registers the opponent's missile and returns the value OpponentFires takes.
        int missile = arena.OpponentSpell(Spell.Spell_MagicMissile);
        // The shots start above and in front of tile 1 and aim half a unit above the local player.
        Vector3 from = arena.Tiles[1].transform.position + new Vector3(0f, 1f, -1f);
        Vector3 me = arena.LocalPlayer.transform.position + Vector3.up * 0.5f;
        Wielder wielder = arena.LocalWielder;

        // Pushing the stick left selects the armour. Press and release cast it.
        arena.Input.OnPrimaryAxisInput(InputState.AxisLeft | InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        Assert.True(wielder.IsArmorActive);
        // 100 − 20 = 80.
        Assert.Equal(80f, wielder.Mana);

        // A 20-damage shot leaves 96 HP, so the armour lets through 4 and breaks on the hit.
        arena.OpponentFires(missile, from, me, 20);
        EngineLoop.RunUntil(() => wielder.HP < 100f, 300);
        Assert.Equal(96f, wielder.HP, 3);
        Assert.False(wielder.IsArmorActive);
        // Mana rises back above 85 within the 120 limit.
        Assert.True(EngineLoop.RunUntil(() => wielder.Mana > 85f, 120));

        arena.OpponentFires(missile, from, me, 100);
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.GameOver, 300));
        // A 100-damage hit on 96 HP ends at exactly 0.
        Assert.Equal(0f, wielder.HP);
    }

    [Fact]
    public void AreaSpellLandsOnTheHighlightedTileAndTheOpponentsOneHurtsTheWielder()
    {
        Tile_AreaEffect spikes = TestArena.SpellPrefab<Tile_AreaEffect>(Spell.Spell_SoilSpikes);
        spikes.m_effectBehaviour = AreaOfEffectBehaviour.OneShot;
        spikes.m_dmgInflict = 15;
        spikes.m_timeFrame = 5f;
        Program.Set(spikes, "m_castCost", 25);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        Tile opponentTile = arena.Tiles[1];

        // Pushing the stick right selects the spikes.
        arena.Input.OnPrimaryAxisInput(InputState.AxisRight | InputState.Down);
        arena.AimAt(opponentTile.transform.position);
        EngineLoop.RunFrames(2);
        arena.PressPrimary();
        EngineLoop.RunFrames(1);

        // 100 − 25 = 75.
        Assert.Equal(75f, arena.LocalWielder.Mana);
        AreaEffectHandler effect = Assert.Single(opponentTile.m_activeEffectHandlers);
        Assert.IsType<SoilSpikes>(effect);
        // The caster's own HP is untouched by its spikes.
        Assert.Equal(100f, arena.LocalWielder.HP);

        // The opponent's spikes on the local player's tile hurt the local wielder.
        int opponentSpikes = arena.OpponentSpell(Spell.Spell_SoilSpikes);
        Tile myTile = arena.LocalWielder.CurrentTile;
        // The opponent's spikes are spawned with its spell value and the view id of the local
        // player's tile.
        arena.Opponent.Instantiate("SoilSpikes", myTile.transform.position, Quaternion.identity, new object[] { opponentSpikes, myTile.photonView.viewID });
        EngineLoop.RunUntil(() => arena.LocalWielder.HP < 100f, 300);
        // 15 damage from the one-shot spikes: 100 − 15 = 85.
        Assert.Equal(85f, arena.LocalWielder.HP);
    }

    [Fact]
    public void SummonedStoneDemonTakesTheTileAndItsTurretFiresAtTheOpponent()
    {
        SpellBase_Summon summon = TestArena.SpellPrefab<SpellBase_Summon>(Spell.Spell_StoneDemon);
        summon.m_effectBehaviour = AreaOfEffectBehaviour.OneShot;
        Program.Set(summon, "m_castCost", 30);
        Program.Set(summon, "m_projectileDamage", 7);
        GameObject demon = Resources.Load<GameObject>("StoneDemon");
        GameObject turret = Program.Child(demon, "Turret");
        turret.layer = LayerMask.NameToLayer("Turret");
        turret.AddComponent<BoxCollider>();
        TurretDemon turretDemon = turret.AddComponent<TurretDemon>();
        turretDemon.m_projectilePrefab = Resources.Load<GameObject>("DemonBolt");
        turretDemon.m_projectilePrefab.AddComponent<ProjectileMover>();
        // The turret's sight mask holds only the Turret layer, the layer set on the turret itself.
        Program.Set(turretDemon, "m_sightMask", (LayerMask)(1 << LayerMask.NameToLayer("Turret")));
        Program.Set(turretDemon, "m_fireRate", 3f);
        StoneDemon stoneDemon = demon.GetComponent<StoneDemon>();
        stoneDemon.m_turret = turretDemon;
        Program.Set(stoneDemon, "m_rotationSpeed", 720f);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        Tile tile = arena.Tiles[2];

        // Pushing the stick down selects the summon.
        arena.Input.OnPrimaryAxisInput(InputState.AxisDown | InputState.Down);
        arena.AimAt(tile.transform.position);
        EngineLoop.RunFrames(2);
        arena.PressPrimary();
        EngineLoop.RunFrames(1);

        // 100 − 30 = 70.
        Assert.Equal(70f, arena.LocalWielder.Mana);
        Summoned summoned = Assert.IsAssignableFrom<Summoned>(Assert.Single(tile.m_activeEffectHandlers));
        Assert.True(tile.IsOccupied);
        // The summoned object's view becomes the tile's occupant.
        Assert.Same(summoned.photonView, tile.Occupant);
        Assert.True(EngineLoop.RunUntil(() => arena.Opponent.ReceivedRpcs.Any(r => r.Method == "CreateProjectile"), 600));
        var shot = arena.Opponent.ReceivedRpcs.First(r => r.Method == "CreateProjectile");
        // The first shot comes from the turret's view and carries the 7 damage set on the summon.
        Assert.Equal(summoned.m_turret.photonView.viewID, shot.ViewId);
        Assert.Equal(7, shot.Args[2]);
    }

    [Fact]
    public void CostAndDamageRulesGuardTheWielder()
    {
        SpellBase_Projectile missile = TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile);
        missile.m_projectileBehaviour = ProjectileBehaviour.Straight;
        Program.Set(missile, "m_castCost", 10);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        Wielder wielder = arena.LocalWielder;
        arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
        arena.AimAt(arena.OpponentWielder.Dummy.transform.position);

        // Not enough mana: the cast is refused and nothing is paid.
        wielder.ChangeMana(-95f);
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        EngineLoop.RunFrames(1);
        // The refused cast took nothing, within a tolerance of one decimal.
        Assert.Equal(5f, wielder.Mana, 1);
        Assert.DoesNotContain(arena.Opponent.ReceivedRpcs, r => r.Method == "CreateProjectile");

        // A health-cost spell is paid with health.
        Program.Set(arena.LocalPlayer.Wand.ActiveSpell, "m_costType", CostType.Health);
        EngineLoop.RunFrames(20);
        arena.Input.OnPrimaryInput(InputState.Down);
        arena.Input.OnPrimaryInput(InputState.Up);
        // The 10 cost is paid from HP: 100 − 10 = 90.
        Assert.Equal(90f, wielder.HP);

        // Cursed, healing hurts; while invincible (teleporting) no damage lands.
        wielder.IsCurseActive = true;
        // While cursed, a heal of 10 takes 10 instead: 90 becomes 80.
        wielder.UpdateHP(10f);
        Assert.Equal(80f, wielder.HP);
        wielder.IsCurseActive = false;
        wielder.IsInvincible = true;
        // TakeDamage returns false while invincible, and HP stays at 80.
        Assert.False(wielder.TakeDamage(DamageType.Once, 30f, Vector3.forward));
        Assert.Equal(80f, wielder.HP);
    }

    [Fact]
    public void ReleasingTheStickOnTheWandsMenuOptionOpensTheMenu()
    {
        // the wand's radial holds, after its spell slots, the Menu option
        TestArena.PreparePrefabs();
        // The radial used by the stick is found on the Wand prefab, and the Menu slot is added
        // there before spawning.
        GameObject elements = Resources.Load<GameObject>("Wand").transform.Find("Radial" + WandInput.Stick + "/Radial_Elements").gameObject;
        GameObject slot = Program.Child(elements, "SlotMenu");
        var menu = slot.AddComponent<Assets.Scripts.UI.SpellSelection.RadialElement_Option>();
        menu.m_option = Option.Menu;
        menu.m_radialParent = slot.transform;
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        // Fetches the option from the spawned wand, since the one added to the prefab is not the
        // instance in play.
        menu = arena.LocalPlayer.Wand.GetComponentInChildren<Assets.Scripts.UI.SpellSelection.RadialElement_Option>(true);

        // the stick opens the radial on a spell, the player looks at the Menu option and lets the stick go
        arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
        // Thirty frames with the stick held let the radial open.
        EngineLoop.RunFrames(30);
        menu.LookEnter();
        // Releasing the stick while the Menu option is looked at chooses that option.
        arena.Input.OnPrimaryAxisInput(InputState.Up);
        EngineLoop.RunFrames(2);

        Assert.True(Assets.Scripts.UI.HUD.HUD.Instance.IsMenuActive);
    }

    [Fact]
    public void AutoFireArchingSpellWithoutCastTimeFliesToWhereTheWandAims()
    {
        SpellBase_Projectile missile = TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile);
        missile.m_projectileBehaviour = ProjectileBehaviour.Arching;
        // With auto fire, pressing without releasing is enough to fire.
        missile.m_autoFire = true;
        Program.Set(missile, "m_castCost", 10);
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();

        arena.Input.OnPrimaryAxisInput(InputState.AxisUp | InputState.Down);
        arena.AimAt(arena.OpponentWielder.Dummy.transform.position);
        arena.Input.OnPrimaryInput(InputState.Down);
        EngineLoop.RunFrames(2);

        var shot = arena.Opponent.ReceivedRpcs.Single(r => r.Method == "CreateProjectile");
        // Args[0] holds the path points. Index 2 is where the arc ends.
        Vector3 end = ((Vector3[])shot.Args[0])[2];
        Assert.True(Vector3.Distance(end, arena.OpponentWielder.Dummy.transform.position) < 1.5f, "the shot ends at " + end);
        // 100 − 10 = 90.
        Assert.Equal(90f, arena.LocalWielder.Mana);
    }

    [Fact]
    public void BouncingProjectileThatHitsAtItsStartDealsItsDamageOnce()
    {
        SpellBase_Projectile missile = TestArena.SpellPrefab<SpellBase_Projectile>(Spell.Spell_MagicMissile);
        missile.m_projectileBehaviour = ProjectileBehaviour.Straight;
        missile.m_bounceActive = true;
        missile.m_maxBounces = 1;
        TestArena arena = TestArena.Create();
        arena.Spawn();
        arena.StartMatch();
        int spell = arena.OpponentSpell(Spell.Spell_MagicMissile);
        Vector3 me = arena.LocalPlayer.transform.position + Vector3.up * 0.5f;
        Wielder wielder = arena.LocalWielder;

        // the opponent's missile starts right in front of the local player
        arena.OpponentFires(spell, me + new Vector3(0f, 0f, 0.6f), me - new Vector3(0f, 0f, 3f), 10);
        EngineLoop.RunUntil(() => wielder.HP < 100f, 300);
        // Sixty more frames give a bounce time to hit a second time.
        EngineLoop.RunFrames(60);

        // Exactly one 10-damage hit landed: 100 − 10 = 90.
        Assert.Equal(90f, wielder.HP);
    }
}

/*
 * Checks that player data, saving and progression survive a round trip through PlayFabStandIn.
 * Each test seeds the Steam user's account with SeedAccount, often with fields built by Save, and
 * boots the game through SignIn. It then drives the Player directly or through a TestArena duel,
 * and compares the in-memory PlayerSaveData with the JSON fields the account holds, read back by
 * Stored. The account must be seeded before SignIn, because login reads it. WaitForPlayFab must
 * run before any assertion on stored fields, since every upload is answered by a queued callback.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.LootCaches;
using Assets.Scripts.Platform;
using Assets.Scripts.Player;
using Assets.Scripts.PlayFab;
using Assets.Scripts.UI;
using Assets.Scripts.UI.LootCache;
using Assets.Scripts.UI.Vanity;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using Newtonsoft.Json;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Program;
using static TestArena;

// Player data, saving and progression on the PlayFab stand-in.
public class SaveAndProgressionTests : WandsTest
{
    /// <summary>The Steam user's PlayFab account as an earlier session left it (custom id = MD5 of the Steam id).</summary>
    static PlayFabAccount SeedAccount(Dictionary<string, string> data, int? rating = null)
    {
        Steamworks.SteamUser.StandInOwnsApp = true;
        // The account is keyed by the same Steam id the game reads at login, so the boot in SignIn
        // resolves to this seeded account.
        PlayFabAccount account = PlayFabStandIn.AddAccount(Md5Wrapper.ConvertUserIdToMd5(Steamworks.SteamUser.GetSteamID().ToString()));
        foreach (var pair in data)
        {
            account.SetUserData(pair.Key, pair.Value);
        }
        // The rating statistic is written only when a value is passed, so tests that omit it start
        // with no Rating statistic at all.
        if (rating.HasValue)
        {
            account.SetStatistic("Rating", rating.Value);
        }
        return account;
    }

    /// <summary>
    /// Builds a save in the current field layout, marked with client version "1.0". UnlockedData
    /// comes from a fresh PlayerSaveData, so only its default unlocks are present. The params
    /// caches become a JSON array, for example two Default caches for the loot-cache test.
    /// </summary>
    static Dictionary<string, string> Save(int level, int experience = 0, int dust = 0, params LootCacheType[] caches)
    {
        return new Dictionary<string, string>
        {
            { "ClientVersion", "1.0" },
            { "LevelData", JsonConvert.SerializeObject(new PlayerLevelData { Level = level, CurrentExperience = experience }) },
            { "VirtualCurrency", dust.ToString() },
            { "UnlockedData", JsonConvert.SerializeObject(new PlayerSaveData().UnlockedData) },
            { "LootCaches", JsonConvert.SerializeObject(caches) }
        };
    }

    /// <summary>Boots to the Workshop as the host does, then lets every PlayFab call of the login be answered.</summary>
    static GameControl SignIn()
    {
        GameControl game = TestGame.Boot().GameControl;
        // Boot returns before the login callbacks have run, so without this wait Player.Data would
        // not yet hold the seeded account.
        WaitForPlayFab();
        return game;
    }

    static void WaitForPlayFab()
    {
        // Runs engine frames until no PlayFab callback is queued, with 300 as the limit passed to
        // RunUntil. The test fails if the queue never drains.
        Assert.True(EngineLoop.RunUntil(() => PlayFabStandIn.PendingCallbacks == 0, 300));
    }

    // With this seed UnityEngine.Random makes LootCacheFactory roll a rare outfit, Knot_1 (cost 250).
    const int SeedForKnotsOutfit = 6;

    /// <summary>
    /// Account data values are JSON strings. This deserializes one field into T, for example
    /// Stored&lt;PlayerLevelData&gt;(account, "LevelData").
    /// </summary>
    static T Stored<T>(PlayFabAccount account, string field)
    {
        return JsonConvert.DeserializeObject<T>(account.Data[field].Value);
    }

    [Fact]
    public void OldSaveIsMigratedAtLoginAndWhatTheGameSavesIsStored()
    {
        // a save from before UnlockedData: the unlocks in four fields of their own
        var loadouts = new PlayerSaveData().Loadouts;
        // Loadout 1 is unlocked and given three spells and two empty slots, so the migration can
        // be checked to keep a non-default loadout intact.
        loadouts[1].Locked = false;
        loadouts[1].Spells = new[] { Spell.Spell_Teleport, Spell.Spell_Demi, Spell.Spell_MagicMissile, Spell.None, Spell.None };
        // Seeds an old-layout save under client version "0.9", with a rating of 1620.
        PlayFabAccount account = SeedAccount(new Dictionary<string, string>
        {
            { "ClientVersion", "0.9" },
            { "LevelData", "{\"Level\":4,\"CurrentExperience\":300}" },
            { "VirtualCurrency", "120" },
            { "UnlockedSpells", JsonConvert.SerializeObject(Constants.DefaultSpells.Concat(new[] { Spell.Spell_Demi })) },
            { "UnlockedMasks", JsonConvert.SerializeObject(new[] { MaskType.Frenzied_1, MaskType.Plague_3 }) },
            { "UnlockedOutfits", JsonConvert.SerializeObject(new[] { OutfitType.Weyman_1, OutfitType.Knot_1 }) },
            { "UnlockedWands", JsonConvert.SerializeObject(new[] { WandType.Classic }) },
            { "Loadouts", JsonConvert.SerializeObject(loadouts) },
            { "LootCaches", "[0,0]" },
            { "MatchData", "{\"MatchesPlayed\":7,\"MatchesWon\":3}" }
        }, 1620);

        // Login reads the old layout, folds the separate unlock fields into UnlockedData, and
        // uploads the result.
        GameControl game = SignIn();

        PlayerSaveData data = game.Player.Data;
        Assert.Equal(4, data.LevelData.Level);
        Assert.Equal(300, data.LevelData.CurrentExperience);
        Assert.Equal(120, data.VirtualCurrency);
        Assert.Contains(Spell.Spell_Demi, data.UnlockedData.UnlockedSpells);
        Assert.Equal(new[] { MaskType.Frenzied_1, MaskType.Plague_3 }, data.UnlockedData.UnlockedMasks);
        Assert.Equal(new[] { OutfitType.Weyman_1, OutfitType.Knot_1 }, data.UnlockedData.UnlockedOutfits);
        Assert.Equal(new[] { WandType.Classic }, data.UnlockedData.UnlockedWands);
        Assert.Equal(loadouts[1].Spells, data.Loadouts[1].Spells);
        Assert.False(data.Loadouts[1].Locked);
        // The stored "[0,0]" reads back as two Default caches.
        Assert.Equal(new[] { LootCacheType.Default, LootCacheType.Default }, data.LootCaches);
        Assert.Equal(7, data.MatchData.MatchesPlayed);
        Assert.Equal(3, data.MatchData.MatchesWon);
        // the save was uploaded again in the current shape, under this build's client version
        Assert.Equal("1.0", account.Data["ClientVersion"].Value);
        Assert.Equal(data.UnlockedData.UnlockedMasks, Stored<PlayerUnlockedData>(account, "UnlockedData").UnlockedMasks);
        // The account display name is set to the Steam persona name prefixed with "S_".
        Assert.Equal("S_" + Steamworks.SteamFriends.GetPersonaName(), account.DisplayName);

        // play on: a match counted and dust spent are saved
        game.Player.IncrementMatchesPlayed();
        // 120 dust minus 20 leaves 100, which the next assertion expects as the stored string.
        game.Player.AddVirtualCurrency(-20, true);
        WaitForPlayFab();
        Assert.Equal("100", account.Data["VirtualCurrency"].Value);
        // MatchesPlayed goes from the seeded 7 to 8 after one increment.
        Assert.Equal(8, Stored<PlayerMatchData>(account, "MatchData").MatchesPlayed);
        // These fields were not changed by this step, yet the store still holds their migrated
        // values after the save.
        Assert.Equal(300, Stored<PlayerLevelData>(account, "LevelData").CurrentExperience);
        Assert.Equal(loadouts[1].Spells, Stored<Loadout[]>(account, "Loadouts")[1].Spells);
        Assert.Equal(2, Stored<List<LootCacheType>>(account, "LootCaches").Count);
    }

    static void AddSoundManager()
    {
        // The object stays inactive until its music source is assigned, because Unity runs a
        // component's Awake only when its object becomes active.
        GameObject sound = Inactive("SoundManager");
        sound.AddComponent<SoundManager>().m_musicSources = new[] { Child(sound, "Music").AddComponent<AudioSource>() };
        sound.SetActive(true);
    }

    [Fact]
    public void SpellTokenUnlocksTheLockedRelicShownOnTheProjector()
    {
        PlayFabAccount account = SeedAccount(Save(3));        // level 3: one spell token
        GameControl game = SignIn();
        AddSoundManager();
        // Enabled before ShowInfo is called, which goes through the SpellSelectUI type.
        Inactive("SpellSelectUI").AddComponent<SpellSelectUI>().gameObject.SetActive(true);
        // The "Info" child is created while the projector is inactive, so it already exists when
        // UI_ProjectorScreen wakes on activation.
        GameObject projector = Inactive("Projector");
        Child(projector, "Info");
        UI_ProjectorScreen screen = projector.AddComponent<UI_ProjectorScreen>();
        projector.SetActive(true);
        GameObject relic = Inactive("Relic_DevilsTwins");
        var spell = relic.AddComponent<Assets.Scripts.Spells.Defense.Spell_DevilsTwins>();
        // Sets the private m_type so the relic reports Spell_DevilsTwins.
        Set(spell, "m_type", Spell.Spell_DevilsTwins);
        var slot = Child(relic, "Slot").AddComponent<Assets.Scripts.UI.SpellSelection.SpellSlot>();
        slot.m_spell = spell;
        // The slot starts locked, so unlocking it is what the test measures.
        slot.m_behaviourState = SlotState.Locked;
        // One frame lets the new components run their start-up before the token count is read.
        EngineLoop.RunFrames(1);
        Assert.Equal(1, game.Player.GetSpellTokens());

        // the player points at the locked relic (its info goes to the projector) and presses unlock
        SpellSelectUI.ShowInfo(slot);
        // Unlocks the spell whose info ShowInfo last sent to the projector. The save it triggers
        // is awaited next.
        screen.UnlockSpell();
        WaitForPlayFab();

        Assert.True(game.Player.OwnsSpell(Spell.Spell_DevilsTwins));
        // The single token from level 3 is spent, so none remain.
        Assert.Equal(0, game.Player.GetSpellTokens());
        Assert.Contains(Spell.Spell_DevilsTwins, Stored<PlayerUnlockedData>(account, "UnlockedData").UnlockedSpells);
    }

    [Fact]
    public void OpeningALootCacheUnlocksItsItemAndADuplicateBecomesDust()
    {
        // Level 5, 0 experience, 40 dust and two Default caches.
        PlayFabAccount account = SeedAccount(Save(5, 0, 40, LootCacheType.Default, LootCacheType.Default));
        GameControl game = SignIn();
        AddSoundManager();
        // the wardrobe: mirror with its vanity system and roller, the cache, and the cache's UI (shown when a cache opens)
        GameObject mirror = Inactive("Mirus");
        UI_Vanity vanity = mirror.AddComponent<UI_Vanity>();
        mirror.AddComponent<UI_Mirus>();
        GameObject roller = Inactive("VanityRoller");
        VanityRoller vanityRoller = roller.AddComponent<VanityRoller>();
        GameObject cacheObject = Child(roller, "CacheObject");
        GameObject cacheMesh = Child(cacheObject, "Cache");
        // The cache mesh is made inactive before its components are added, so its private fields
        // are set before it wakes.
        cacheMesh.SetActive(false);
        Cache cache = cacheMesh.AddComponent<Cache>();
        Set(cache, "m_animator", cacheMesh.AddComponent<Animator>());
        Set(cache, "m_mirrusHandles", new InteractableGameObject[0]);
        Set(cache, "m_cacheFx", Child(cacheMesh, "Fx").AddComponent<ParticleSystem>());
        Set(cache, "m_cacheFx2", Child(cacheMesh, "Fx2").AddComponent<ParticleSystem>());
        Set(vanityRoller, "m_characterObject", Child(roller, "Character"));
        Set(vanityRoller, "m_cacheObject", cacheObject);
        Set(vanityRoller, "m_hollowCacheObject", Child(roller, "HollowCache"));
        Set(vanityRoller, "m_wandHandlerObject", Child(roller, "WandHandler"));
        GameObject characterBase = Inactive("CharacterBase");
        Child(characterBase, "Base");
        Set(vanity, "m_characterBase", characterBase);
        Set(vanity, "m_vanityRoller", vanityRoller);
        GameObject ui = Inactive("LootCacheUI");
        LootCacheUiHandler handler = ui.AddComponent<LootCacheUiHandler>();
        Set(handler, "m_vanityRoller", vanityRoller);
        Set(handler, "m_cache", cache);
        Set(handler, "m_collectButton", Child(ui, "Collect"));
        Set(handler, "m_backButton", Child(ui, "Back"));
        Set(handler, "m_newIcon", Child(ui, "New"));
        Set(handler, "m_title", Child(ui, "Title").AddComponent<TextMeshProUGUI>());
        Set(handler, "m_currency", Child(ui, "Dust").AddComponent<TextMeshProUGUI>());
        Set(handler, "m_currencyIncrease", Child(ui, "DustIncrease").AddComponent<TextMeshProUGUI>());
        // Activation comes last and in this order, so each component wakes with its references
        // already in place.
        characterBase.SetActive(true);
        roller.SetActive(true);
        mirror.SetActive(true);
        EngineLoop.RunFrames(1);

        // the first cache holds an outfit the player lacks: it joins the player's unlocks
        UnityEngine.Random.InitState(SeedForKnotsOutfit);
        // Random is seeded just before the open, so the roll yields Knot_1.
        handler.OpenLootCache();
        WaitForPlayFab();
        Assert.True(ui.activeSelf);
        Assert.True(game.Player.OwnsOutfit(OutfitType.Knot_1));
        // A new item gives no dust, so the balance stays at 40.
        Assert.Equal(40, game.Player.Data.VirtualCurrency);
        Assert.Contains(OutfitType.Knot_1, Stored<PlayerUnlockedData>(account, "UnlockedData").UnlockedOutfits);
        // One of the two caches was used and the stored list shrank to one.
        Assert.Single(Stored<List<LootCacheType>>(account, "LootCaches"));

        // back in the wardrobe, the second cache holds the same outfit again: a tenth of its cost in dust instead
        handler.Back();
        // Thirty frames let the wardrobe return from the opened cache before the second open.
        EngineLoop.RunFrames(30);
        // The same seed rolls Knot_1 again, which the player now owns.
        UnityEngine.Random.InitState(SeedForKnotsOutfit);
        handler.OpenLootCache();
        WaitForPlayFab();
        // Knot_1 costs 250, and a tenth of that is 25, so 40 becomes 65.
        Assert.Equal(40 + 25, game.Player.Data.VirtualCurrency);
        Assert.Equal("65", account.Data["VirtualCurrency"].Value);
        Assert.Empty(Stored<List<LootCacheType>>(account, "LootCaches"));
        // Both seeded caches are used up.
        Assert.False(game.Player.HasLootCaches());

        // every cache item comes from the catalogue at its rarity; an owned one is dust
        Player player = game.Player;
        // A fixed seed keeps the 300 rolls, and the counts checked below, the same on every run.
        UnityEngine.Random.InitState(7);
        // Each factory cache holds exactly one item, which Single enforces.
        var items = Enumerable.Range(0, 300).Select(i => LootCacheFactory.Create().Items.Single()).ToList();
        foreach (ILootCacheItem item in items)
        {
            var mask = item as MaskLootCacheItem;
            var outfit = item as OutfitLootCacheItem;
            var dust = item as VirtualCurrencyLootCacheItem;
            if (mask != null)
            {
                Assert.Equal(game.Platform.GetMaskObjects()[mask.Skin].Rarity, item.Rarity);
                Assert.True(game.Platform.GetMaskObjects()[mask.Skin].Cost > 0);          // never a free or default mask
            }
            else if (outfit != null)
            {
                Assert.Equal(game.Platform.GetOutfitObjects()[outfit.Skin].Rarity, item.Rarity);
                Assert.True(game.Platform.GetOutfitObjects()[outfit.Skin].Cost > 0);
            }
            else
            {
                // Any item that is neither a mask nor an outfit is treated as dust. Its amount
                // must match the one Constants entry for its rarity, and it always counts as a
                // duplicate.
                Assert.Equal(Constants.VirtualCurrencyObjects.Single(v => v.Rarity == item.Rarity).Amount, dust.Amount);
                Assert.True(item.IsDuplicate);
            }
        }
        int common = items.Count(i => i.Rarity == ItemRarity.Common), epic = items.Count(i => i.Rarity == ItemRarity.Epic);
        // 76 % of 300 is 228 commons, and 2 % is 6 epics. The ranges leave room on both sides.
        Assert.InRange(common, 180, 270);                      // about 76 % common, 22 % rare, 2 % epic
        Assert.InRange(epic, 1, 20);

        // a mask the player lacks unlocks; the same mask again is a duplicate worth a tenth of its cost (epic: 500)
        var fresh = new MaskLootCacheItem(MaskMeshType.Plague, MaskType.Plague_5, "new", ItemRarity.Epic);
        // Ownership decides IsDuplicate: false while Plague_5 is not owned.
        Assert.False(fresh.IsDuplicate);
        player.UnpackLootCache(new LootCache { Items = new List<ILootCacheItem> { fresh } });
        var again = new MaskLootCacheItem(MaskMeshType.Plague, MaskType.Plague_5, "again", ItemRarity.Epic);
        // An item made after the first unpack reports the same mask as a duplicate.
        Assert.True(again.IsDuplicate);
        player.UnpackLootCache(new LootCache { Items = new List<ILootCacheItem> { again } });
        // The epic mask costs 500, and a tenth is 50, so 65 becomes 115.
        Assert.Equal(65 + 50, player.Data.VirtualCurrency);
        // The duplicate did not add Plague_5 a second time.
        Assert.Single(player.Data.UnlockedData.UnlockedMasks, MaskType.Plague_5);
        player.AddVirtualCurrency(20000);
        // 115 + 20000 would be 20115, but the balance stops at 16000.
        Assert.Equal(16000, player.Data.VirtualCurrency);          // dust is capped
        player.AddVirtualCurrency(-20000);
        // 16000 − 20000 stops at 0 rather than going negative.
        Assert.Equal(0, player.Data.VirtualCurrency);
        // No caches are left, so there is none to return.
        Assert.Null(player.GetFirstAvailableLootCache());
    }

    /// <summary>A duel (TestArena) of the saved player against the remote opponent, in a match of the given type, up to
    /// its start.</summary>
    static TestArena StartDuel(int matchType, int opponentRating)
    {
        TestArena arena = TestArena.Create();
        // The room's "C3" holds the match type and "P1" holds "Opponent". These are set before
        // Spawn so the arena reads them as it loads.
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "C3", matchType }, { "P1", "Opponent" } });
        // The opponent's "EL" carries its rating, which the Elo result below is computed against.
        arena.Opponent.SetProperties(new ExitGames.Client.Photon.Hashtable { { "EL", opponentRating }, { "WI", true } });
        arena.Spawn();
        // Waits up to the 600 limit passed to RunUntil for the match to start.
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.MatchStarted, 600));
        return arena;
    }

    /// <summary>The opponent dies on its own client and names the local wielder the winner (as in MatchFlowTests).</summary>
    static void WinDuel(TestArena arena)
    {
        // The opponent asks the master to end the match, naming the local wielder's view id.
        arena.Opponent.Rpc(1, "PunEndMatch", PhotonTargets.MasterClient, arena.LocalWielder.ViewID);
        // The master's PunSetWielderStats reply marks the first step as handled before the
        // opponent sends PunMasterEndMatch.
        Assert.True(EngineLoop.RunUntil(() => arena.Opponent.ReceivedRpcs.Any(r => r.Method == "PunSetWielderStats"), 60));
        arena.Opponent.Rpc(1, "PunMasterEndMatch", PhotonTargets.MasterClient);
        // UpdatedEloRatings becomes non-null once the results are computed. The PlayFab wait then
        // lets the new rating be stored.
        Assert.True(EngineLoop.RunUntil(() => arena.Game.LobbyArenaControl.UpdatedEloRatings != null, 60));
        WaitForPlayFab();
    }

    static string Line(BlackboardUI board, int holder, int line)
    {
        Transform h = board.transform.Find("Holder" + holder);
        return h.GetChild(2 * line).GetComponent<TextMeshPro>().text + " " + h.GetChild(2 * line + 1).GetComponent<TextMeshPro>().text;
    }

    [Fact]
    public void RankedWinRaisesTheRatingSavesItAndTheWorkshopBlackboardShowsIt()
    {
        // Two other ranked accounts are added, one above and one below the player's 1600, so the
        // board has neighbours to order.
        PlayFabStandIn.AddAccount("rival", "S_Rival").SetStatistic("Rating", 1700);
        PlayFabStandIn.AddAccount("novice", "V_Novice").SetStatistic("Rating", 1400);
        // Level 12 is past level 10, so the player can play ranked.
        PlayFabAccount account = SeedAccount(Save(12), 1600);
        // Match type 1 with an opponent rated 1550.
        TestArena arena = StartDuel(1, 1550);
        Assert.Equal(1600, arena.Game.Player.Rating);

        WinDuel(arena);

        // Elo with K = 32: the favourite (expected score 0.57) gains 14, the opponent loses as much
        LobbyArenaControl results = arena.Game.LobbyArenaControl;
        Assert.Equal(new[] { 1600, 1550 }, results.PrevEloRatings);
        // 10^(−50/400) ≈ 0.750, so the expected score is 1/1.750 ≈ 0.571. 32 × 0.429 ≈ 13.7 rounds
        // to 14, giving 1600 + 14 and 1550 − 14.
        Assert.Equal(new[] { 1614, 1536 }, results.UpdatedEloRatings);
        Assert.Equal(1614, arena.Game.Player.Rating);
        Assert.Equal(1614, account.GetStatistic("Rating"));
        // 1614 is above every earlier rating of this account, so HighestRating moves with it.
        Assert.Equal(1614, account.GetStatistic("HighestRating"));
        // Only Rival's 1700 is higher, so the player ranks second.
        Assert.Equal(2, arena.Game.Player.Rank);

        // back in the Workshop the blackboard shows the leaderboards as loaded after the rating was saved
        string me = Steamworks.SteamFriends.GetPersonaName();
        // Registers how the Workshop scene is built before it is loaded.
        EngineLoop.SceneContents["Workshop"] = BuildWorkshop;
        SceneManager.LoadScene("Workshop");
        EngineLoop.RunFrames(10);
        var board = Object.FindObjectOfType<BlackboardUI>();
        Assert.Equal("1. Rival 1700", Line(board, 0, 0));
        Assert.Equal("2. " + me + " 1614", Line(board, 0, 1));
        Assert.Equal("3. Novice 1400", Line(board, 0, 2));
        Assert.Equal("2. " + me + " 1614", Line(board, 1, 1));
        Assert.False(PhotonNetwork.inRoom);      // NetworkCrib left the room and turned the board to the leaderboards
        Assert.True(board.transform.Find("Leaderboards").gameObject.activeSelf);
    }

    [Fact]
    public void LeavingARunningRankedMatchCostsARatingTierSavesItAndReturnsToTheWorkshop()
    {
        PlayFabAccount account = SeedAccount(Save(12), 1600);
        TestArena arena = StartDuel(1, 1550);

        Assets.Scripts.UI.HUD.HUD.Instance.LeaveArena(false);       // the in-match menu's Leave
        WaitForPlayFab();
        // The rating drops by 24, from 1600 to 1576, and the new value is stored.
        Assert.Equal(1576, arena.Game.Player.Rating);
        Assert.Equal(1576, account.GetStatistic("Rating"));
        // The opponent is told that this player left.
        Assert.Contains(arena.Opponent.ReceivedRpcs, r => r.Method == "PunOpponentLeft");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Workshop", 300));
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void MatchExperienceLevelsUpToTenWithACacheAndAStartingRatingAndCarriesOver()
    {
        // Level 9 with 1400 experience.
        PlayFabAccount account = SeedAccount(Save(9, 1400));     // 50 short of level 10
        // Match type 0, an unranked match.
        TestArena arena = StartDuel(0, 1500);
        Assert.False(arena.Game.Player.HasUnlockedRating);

        WinDuel(arena);

        int gained = 0;
        // Drains the badge queue until Stop and adds up the experience value of each badge.
        for (ExperienceType badge = arena.Game.LobbyArenaControl.DequeuePlayerBadge(); badge != ExperienceType.Stop; badge = arena.Game.LobbyArenaControl.DequeuePlayerBadge())
        {
            gained += BadgeUtils.ExperienceObjects[badge].Value;
        }
        Assert.InRange(gained, 250 + 500 + 500, 2000);          // at least the win and the day's first match and win
        PlayerSaveData data = arena.Game.Player.Data;
        Assert.Equal(10, data.LevelData.Level);
        // The experience over level 9's requirement carries over. If level 9 needs 1450 and the
        // match gave 1300, then 1400 + 1300 − 1450 = 1250 remains.
        Assert.Equal(1400 + gained - PlayerUtils.LevelToXp(9), data.LevelData.CurrentExperience);
        // The player's Photon property "PL" follows the new level.
        Assert.Equal(10, (int)PhotonNetwork.player.customProperties["PL"]);
        // The single level-up added exactly one cache.
        Assert.Equal(new[] { LootCacheType.Default }, data.LootCaches);
        Assert.Equal(10, Stored<PlayerLevelData>(account, "LevelData").Level);
        Assert.Single(Stored<List<LootCacheType>>(account, "LootCaches"));
        // level 10 opens ranked play: the unranked match left no rating, the level-up gave the starting one
        Assert.Equal(arena.Game.LobbyArenaControl.PrevEloRatings, arena.Game.LobbyArenaControl.UpdatedEloRatings);
        Assert.Equal(1500, arena.Game.Player.Rating);
        Assert.Equal(1500, account.GetStatistic("Rating"));

        // experience carries over several levels, each level a cache
        Player player = arena.Game.Player;
        // Adds exactly what level 10 still needs, which leaves 0 experience at level 11.
        player.AddExperience(PlayerUtils.LevelToXp(10) - data.LevelData.CurrentExperience, true);   // exactly one level
        Assert.Equal(11, data.LevelData.Level);
        Assert.Equal(0, data.LevelData.CurrentExperience);
        // Two full level requirements plus 30 give levels 12 and 13 with 30 left over. Caches come
        // to 1 + 1 + 2 = 4.
        player.AddExperience(PlayerUtils.LevelToXp(11) + PlayerUtils.LevelToXp(12) + 30, true);
        WaitForPlayFab();
        Assert.Equal(13, data.LevelData.Level);
        Assert.Equal(30, data.LevelData.CurrentExperience);
        Assert.Equal(4, data.LootCaches.Count);
        Assert.Equal(13, Stored<PlayerLevelData>(account, "LevelData").Level);
        Assert.Equal(2 * Constants.ExperiencePerLevel[99], PlayerUtils.LevelToXp(150));   // past 100 the last step doubles

        // back in the Workshop the loadouts of the level open
        EngineLoop.SceneContents["Workshop"] = BuildWorkshop;
        SceneManager.LoadScene("Workshop");
        EngineLoop.RunFrames(10);
        // At level 13, three loadouts are unlocked.
        Assert.Equal(3, player.GetUnlockedLoadouts());

        // spell tokens: one per unlock the level allows, never below none
        Assert.Equal(PlayerUtils.LevelToNumberOfSpellUnlocks(13) - Constants.DefaultSpells.Count, player.GetSpellTokens());
        // Owning all base spells would make that difference negative, and the count stays at 0.
        player.Data.UnlockedData.UnlockedSpells = new List<Spell>(Constants.BaseSpells);
        Assert.Equal(0, player.GetSpellTokens());
    }

    [Fact]
    public void RatingIsClampedBelowLevelTenDefaultsTo1500AndKeepsItsHighest()
    {
        Player player = SignIn().Player;                           // a new player, level 1
        // A level-1 player ignores the rating update and stays at 0.
        player.UpdateRating(1700);
        Assert.Equal(0, player.Rating);                            // unranked until level 10
        player.Data.LevelData.Level = 10;
        // At level 10 a rating of 0 is replaced by 1500.
        player.UpdateRating(0);
        Assert.Equal(1500, player.Rating);
        Assert.False(player.OwnsOutfit(OutfitType.Inquisitor_2));
        player.UpdateRating(2150);
        player.UpdateRating(1800);
        Assert.Equal(1800, player.Rating);
        // A lower later rating does not lower HighestRating.
        Assert.Equal(2150, player.HighestRating);
        Assert.True(player.OwnsOutfit(OutfitType.Inquisitor_2));   // reached the Inquisitor title once
        // 2150 maps to Inquisitor while 2099 is still Unranked, so the title is taken from the
        // highest rating.
        Assert.Equal(RatingTitle.Inquisitor, 2150.RatingToTitle());
        Assert.Equal(RatingTitle.Unranked, 2099.RatingToTitle());

        // the K-factor falls with the rating, and so does the widest rating gap the matchmaker accepts
        Assert.Equal(32, EloUtils.GetKFactor(2099));
        Assert.Equal(24, EloUtils.GetKFactor(2100));
        Assert.Equal(16, EloUtils.GetKFactor(2400));
        // At 1500 a gap of 719 is accepted and 720 is refused. At 2100, 669 is already refused,
        // and at 2400, 597 is.
        Assert.False(EloUtils.GetRatingDiffTooHigh(1500, 719));
        Assert.True(EloUtils.GetRatingDiffTooHigh(1500, 720));
        Assert.True(EloUtils.GetRatingDiffTooHigh(2100, 669));
        Assert.True(EloUtils.GetRatingDiffTooHigh(2400, 597));
    }

    [Fact]
    public void AFailedSaveDoesNotHoldUpTheSavesAfterIt()
    {
        PlayFabAccount account = SeedAccount(Save(3, 0, 10));
        Player player = SignIn().Player;

        // Only the next PlayFab call fails, so the upload of the first +5 is lost.
        PlayFabStandIn.FailNextCalls(1);
        player.AddVirtualCurrency(5, true);
        WaitForPlayFab();
        // The store still holds the seeded 10, while the local balance is 15.
        Assert.Equal("10", account.Data["VirtualCurrency"].Value);
        player.AddVirtualCurrency(5, true);
        WaitForPlayFab();
        // The next save uploads the whole current balance, 20, so the failed one left no gap.
        Assert.Equal("20", account.Data["VirtualCurrency"].Value);
    }

    [Fact]
    public void AnOpponentWhoLeavesARankedMatchKeepsTheRatingHeStartedWith()
    {
        SeedAccount(Save(12), 1600);
        // as from the Lobby: both duellists are in the ranked room with their ratings when the arena loads
        TestArena arena = TestArena.Create(4, new ExitGames.Client.Photon.Hashtable { { "C3", 1 }, { "P1", "Opponent" } }, new ExitGames.Client.Photon.Hashtable { { "EL", 1550 } });
        arena.Spawn();
        Assert.True(EngineLoop.RunUntil(() => arena.Scene.MatchStarted, 600));

        // the opponent disconnects: the local player wins, rated against the opponent's 1550
        arena.Opponent.Leave();
        Assert.True(EngineLoop.RunUntil(() => arena.Game.LobbyArenaControl.UpdatedEloRatings != null, 60));
        Assert.Equal(new[] { 1600, 1550 }, arena.Game.LobbyArenaControl.PrevEloRatings);
        // The result matches a normal win against 1550: 1614 and 1536.
        Assert.Equal(new[] { 1614, 1536 }, arena.Game.LobbyArenaControl.UpdatedEloRatings);
    }
}

using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Enums;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The program's start: MainMenu through platform sign-in, EULA, PlayFab login and save to the Workshop.
public class StartupTests : WandsTest
{
    /// <summary>
    /// Both starts run in one test, so the second start can show that the first start's account and
    /// save are reused.
    /// </summary>
    [Fact]
    public void Start_ReachesWorkshop_AndASecondStartLoadsTheFirstStartsSave()
    {
        // First start: a new cloud account, the EULA accepted by the player, a new save written.
        TestGame.Boot();
        PlayFabAccount account = PlayFabStandIn.LoggedIn;
        string userName = GameControl.Instance.Player.LogInObject.UserName;
        Assert.True(TestGame.Backend.HasAcceptedEula(userName));
        Assert.Contains("LevelData", account.Data.Keys);

        // The player quits; the next start of the program finds the same cloud account, whose save has moved on meanwhile.
        Application.Quit();
        EngineLoop.Reset();
        PlayFabAccount cloud = PlayFabStandIn.FindByCustomId(account.CustomId);
        // The cloud save is changed after the first start, so the level of 12 asserted below can
        // only come from loading the cloud save.
        cloud.SetUserData("LevelData", "{\"Level\":12,\"CurrentExperience\":40}");
        cloud.SetStatistic("Rating", 1620);
        var steps = new List<string>();
        MainMenuScene scene = TestGame.BuildMainMenu();
        Assert.True(Program.RunToWorkshop(scene, Program.FrameLimit, steps.Add));

        GameControl game = GameControl.Instance;
        Assert.Contains(steps, s => s.Contains("save loaded"));
        Assert.DoesNotContain(steps, s => s.Contains("EULA shown"));
        // Exactly one account shows that the second login found the first account and did not
        // create a new one.
        Assert.Single(PlayFabStandIn.Accounts);
        Assert.Equal("Workshop", SceneManager.GetActiveScene().name);
        Assert.True(GameControl.InWorkshop);
        Assert.Equal(PlatformType.Steam, game.Platform.Type);
        Assert.Equal(userName, game.Player.LogInObject.UserName);
        Assert.Equal(12, game.Player.Data.LevelData.Level);
        Assert.Equal(1620, game.Player.Rating); // rated from level 10 on
        Assert.Equal(Language.English, game.GetCurrentLanguage());
        Assert.False(scene.GameControl == null); // kept through the load (DontDestroyOnLoad)
    }

    [Fact]
    public void Start_WithPlayFabUnreachable_GoesOnOfflineToTheWorkshop()
    {
        // Set before Boot, so the login finds PlayFab unreachable from the start.
        PlayFabStandIn.Offline = true;
        TestGame.Boot();

        GameControl game = GameControl.Instance;
        // Offline, the user name is the platform account ID.
        Assert.Equal(game.Player.LogInObject.UserName, game.Platform.AccountID);
        Assert.Empty(PlayFabStandIn.Accounts);
        // Level 1 and the default spells show a fresh local save, with no cloud data behind it.
        Assert.Equal(1, game.Player.Data.LevelData.Level);
        Assert.Equal(Constants.DefaultSpells, game.Player.Data.UnlockedData.UnlockedSpells);
    }
}

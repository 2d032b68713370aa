/*
 * Checks the map's HUD windows starting from ReturningPlayer, which xUnit builds once for the test
 * class: its run wins the first stage and dismisses the map tutorial. Each test makes a new
 * GameRun from that fixture's run, logs in from UILogin, clicks through to a window and asks for a
 * screen dump. Window checks look for the node path followed by a newline after carriage returns
 * are stripped. A window whose name only begins with the expected one therefore does not pass.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>A player who has won the first stage, gone through the map's tutorial and comes back to the map.</summary>
public class ReturningPlayer : IDisposable
{
    public readonly GameRun Run = new GameRun();

    public ReturningPlayer()
    {
        // NextBtn dismisses the UIFTUE step left after the first win, and 50 frames pass before
        // the run is handed to the tests.
        Run.Play(GameRun.Script(GameRun.WinFirstStage, "click UIFTUE/NextBtn", "frames 50"));
    }

    public void Dispose()
    {
        Run.Dispose();
    }
}

/// <summary>The map's HUD opens each of its windows.</summary>
public class HudWindowTests : IClassFixture<ReturningPlayer>
{
    readonly ReturningPlayer m_player;

    public HudWindowTests(ReturningPlayer player)
    {
        m_player = player;
    }

    [Theory]
    [InlineData("RightMenu/StoreBtn2", "UIStore")]
    [InlineData("HeartBoard/AddHeartBtn", "UINoMoreHearts")]
    [InlineData("MainMenuItems/BagBtn", "UIBaggage")]
    [InlineData("MainMenuItems/SettingBtn", "UISetting")]
    [InlineData("MainMenuItems/ArchivementBoard/ArchivementBtn", "UIArchivement")]
    [InlineData("MapBoard/MapBtn", "UIBlockerSelector")]
    [InlineData("MainMenuItems/MyInfoBtn", "UIUserInfo")]
    [InlineData("MissionBoard/MissionBtn", "UIMission")]
    [InlineData("VIPBoard/VIPBtn", "UIVIPAd")]
    [InlineData("FestivalGiftBoard/FestivalGiftBtn", "UIGift")]
    public void HudButtonOpensItsWindow(string button, string window)
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // The map menu's buttons are reached through its main button.
            string open = button.StartsWith("MainMenuItems/") ? "click MainMenu/MainBtn" : "";
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", open, "click " + button, "frames 60", "screen");
            Assert.Contains("Anchor/" + window + "\n", screen.Replace("\r", ""));
        }
    }

    [Fact]
    public void MyInfoShowsThePlayersName()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // The name goes into the save before logging in, so the label can only show it by
            // reading the saved value.
            run.Save("Strings", "DisplayName", "Mia");
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click MainMenu/MainBtn",
                "click MainMenuItems/MyInfoBtn", "frames 60", "screen");
            Assert.Contains("label Main/LabelName: Mia\n", screen.Replace("\r", ""));
        }
    }

    [Fact]
    public void OutOnTheMapAsksFirstThenGoesBackOrQuits()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string[] ask = { "frames 200", "click UILogin/PlayBtn", "frames 200", "click MainMenu/MainBtn", "click MainMenuItems/OutBtn", "frames 60" };
            // The ask script is replayed twice from login. With Cancel, exactly one
            // '/UIQuitConfirm' across both dumps shows that the window opened and then closed
            // again. With Confirm, the run's log must then hold Application.Quit.
            string screens = run.Play(GameRun.Script(ask, "screen", "click UIQuitConfirm/CancelBtn", "frames 60", "screen"));
            Assert.Single(Regex.Matches(screens.Replace("\r", ""), "/UIQuitConfirm\n"));
            run.Play(GameRun.Script(ask, "click UIQuitConfirm/ConfirmBtn", "frames 60"));
            Assert.Contains("Application.Quit", run.Log);
        }
    }
}

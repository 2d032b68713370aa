using System;
using Xunit;

/// <summary>
/// Lives: entering a stage spends one, and lives come back one an interval (1800 s in the shipped
/// config) while the game is closed, keeping the part of an interval already waited.
/// </summary>
public class HeartTests
{
    [Fact]
    public void LivesRefillWhileAwayAndTheWaitedPartIsKept()
    {
        using (GameRun run = new GameRun())
        {
            run.Play(GameRun.WinFirstStage);
            DateTime left = DateTime.UtcNow.AddMinutes(-75);
            run.Save("Ints", "HeartCount", 1);
            run.Save("Strings", "HeartTime", left.Ticks.ToString());

            run.Play("frames 200", "click UILogin/PlayBtn", "frames 100");

            Assert.Equal(3, run.SavedInt("HeartCount"));
            TimeSpan waited = DateTime.UtcNow - new DateTime(long.Parse(run.SavedString("HeartTime")));
            Assert.InRange(waited.TotalMinutes, 15, 17);
        }
    }

    [Fact]
    public void LivesStopAtTheCap()
    {
        using (GameRun run = new GameRun())
        {
            run.Play(GameRun.WinFirstStage);
            run.Save("Strings", "HeartTime", DateTime.UtcNow.AddDays(-1).Ticks.ToString());

            run.Play("frames 200", "click UILogin/PlayBtn", "frames 100");

            Assert.Equal(5, run.SavedInt("HeartCount"));
        }
    }
}

/// <summary>
/// The unlimited-lives activity: once five stages are won, its start window opens at login, and
/// after starting it a stage is entered without lives.
/// </summary>
public class UnlimitedLivesTests : IClassFixture<PlayerAtTheBossStage>
{
    readonly PlayerAtTheBossStage m_player;

    public UnlimitedLivesTests(PlayerAtTheBossStage player)
    {
        m_player = player;
    }

    [Fact]
    public void StartingTheUnlimitedLivesActivityLetsAStageStartWithoutLives()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            run.Play(GameRun.Script("frames 200", "click UILogin/PlayBtn", "frames 200", "tap StageButtons/Stage5", "frames 60",
                "click UIStageInfo/PlayBtn", "frames 150",
                "swipe Block(5,6) down", "swipe Block(6,5) down", "swipe Block(0,3) right", "swipe Block(1,5) right",
                "swipe Block(1,6) right", "swipe Block(2,5) right", "swipe Block(5,2) down", "frames 400"));
            run.Save("Ints", "HeartCount", 0);

            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "screen", "click UIActivityStart/StartBtn",
                "frames 60", "screen", "tap StageButtons/Stage6", "frames 60", "click UIStageInfo/PlayBtn", "frames 150", "screen");
            string[] screens = screen.Split("== screen ==\n");
            Assert.Contains("UIActivityStart", screens[1]);
            // The map's HUD is whole again once the window has closed.
            Assert.Contains("UIHud/MainMenu/MainBtn\n", screens[2]);
            Assert.Contains("RightMenu/StoreBtn2\n", screens[2]);
            Assert.Contains("label MoveStep: 5", screens[3]);
            Assert.Equal(0, run.SavedInt("HeartCount"));
        }
    }
}

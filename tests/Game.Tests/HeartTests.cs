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

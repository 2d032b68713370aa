using System;
using System.Linq;
using Xunit;

/// <summary>
/// The world tree: with 50 stars a leaf of its first layer can be chosen, and its perks count.
/// </summary>
public class TreeTests : IClassFixture<ReturningPlayer>
{
    readonly ReturningPlayer m_player;

    public TreeTests(ReturningPlayer player)
    {
        m_player = player;
    }

    [Fact]
    public void AChosenLeafGrowsAndTheOtherCanBeReborn()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // An earlier session left 17 stages won with three stars (the saved count is masked by its key).
            run.Save("Strings", "StageStars", string.Join(",", Enumerable.Repeat(3, 17).Concat(Enumerable.Repeat(0, 223))));
            run.Save("Strings", "FinishedStageCount", (int.Parse(run.SavedString("FinishedStageCount")) ^ 1 ^ 17).ToString());

            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click UIDailyRewards/CloseBtn", "frames 30",
                "click TreeBoard/TreeBtn", "frames 60", "click TreeBody(Clone)/GrowLeftBtn", "frames 30",
                "click UITreeSelectLeaf/SelectBtn", "frames 100", "click UITree/CloseBtn", "frames 50", "screen");
            Assert.DoesNotContain("UITree", screen);

            // Opened again in the next session, the grown layer offers its other leaf for rebirth.
            screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click UIDailyRewards/CloseBtn", "frames 30",
                "click TreeBoard/TreeBtn", "frames 60", "click UITree/RebornBtn", "frames 20",
                "click TreeBody(Clone)/GrowRightBtn", "frames 30", "screen");
            Assert.Contains("Anchor/UITreeRebirth\n", screen.Replace("\r", ""));
            Assert.Equal(1, run.SavedInt("TreeCurrentLayer"));
        }
    }

    [Fact]
    public void TheLivesPerkRaisesTheCap()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // The third function (one more life) granted once.
            run.Save("Strings", "TreeFunctionState", "2,1,");
            run.Save("Strings", "HeartTime", DateTime.UtcNow.AddDays(-1).Ticks.ToString());

            run.Play("frames 200", "click UILogin/PlayBtn", "frames 100");

            Assert.Equal(6, run.SavedInt("HeartCount"));
        }
    }
}

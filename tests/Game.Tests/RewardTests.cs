/*
 * Checks the achievement list starting from ReturningPlayer, whose run has won one stage, so Item0
 * begins at its first step of finishing 1 stage. Each test builds a GameRun from the fixture's
 * run, logs in and opens the list through the map menu's main button.
 */
using Xunit;

/// <summary>
/// Rewards: an achievement that is reached gives its coins once, and then shows its next step.
/// </summary>
public class RewardTests : IClassFixture<ReturningPlayer>
{
    readonly ReturningPlayer m_player;

    public RewardTests(ReturningPlayer player)
    {
        m_player = player;
    }

    [Fact]
    public void AReachedAchievementPaysItsCoinsOnceAndMovesOn()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200",
                "click MainMenu/MainBtn", "click MainMenuItems/ArchivementBoard/ArchivementBtn", "frames 60", "screen",
                "click List/Item0/GetRewardBtn", "frames 60", "click List/Item0/GetRewardBtn", "frames 60", "screen");
            // IndexOf finds the first 'UIArchivement\n', so before ends one character into that
            // line, and after holds everything from there on, including the dump taken after the
            // clicks.
            string before = screen.Substring(0, screen.IndexOf("UIArchivement\n") + 1);
            string after = screen.Substring(screen.IndexOf("UIArchivement\n") + 1);
            Assert.Contains("Item0/CollectInfo: Finish 1 stages", before);
            Assert.Contains("MoneyNumber: 0", before);
            Assert.Contains("Item0/CollectInfo: Finish 5 stages", after);
            Assert.Contains("button Item0/GetRewardBtn (disabled)", after);
            Assert.Contains("MoneyNumber: 10", after);

            // A later login in the same run still shows 10, so the payment was saved and not
            // repeated.
            string again = run.Play("frames 100", "click UILogin/PlayBtn", "frames 200", "screen");
            Assert.Contains("MoneyNumber: 10", again);
        }
    }

    [Fact]
    public void TheNextStepCountsEveryStageWonSoFar()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // Four stages won (the saved count is masked by its key).
            run.Save("Strings", "FinishedStageCount", (int.Parse(run.SavedString("FinishedStageCount")) ^ 1 ^ 4).ToString());
            // If the saved string is k ^ 1 for some key k, the write above gives (k ^ 1) ^ 1 ^ 4 =
            // k ^ 4, so four stages count as won. Taking the first reward moves Item0 to finishing
            // 5 stages, shown as 4/5.
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click UIDailyRewards/CloseBtn", "frames 30",
                "click MainMenu/MainBtn", "click MainMenuItems/ArchivementBoard/ArchivementBtn", "frames 60",
                "click List/Item0/GetRewardBtn", "frames 60", "screen");
            Assert.Contains("label Item0/CollectInfo: Finish 5 stages", screen);
            Assert.Contains("label Item0/TargetCount: 4/5", screen);
        }
    }
}

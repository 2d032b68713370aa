/*
 * Plays the stage types on top of PlayerAtTheBossStage, whose script xUnit runs once for the
 * class. That script wins stages 2 to 4 after the first and stops with stage 5, the boss stage,
 * next. The fish and gift test reads the fixture's kept output without playing. Every other test
 * builds a GameRun from the fixture's run, logs in, taps stage 5 and starts from its info window.
 * StageStars is read as a comma list with one entry per stage, where a win leaves 3.
 */
using System;
using Xunit;

/// <summary>
/// A player who has won stages 1 to 4 (normal, normal, fish, gift) and taken the gift stage's coins,
/// with the boss stage's info open.
/// </summary>
public class PlayerAtTheBossStage : IDisposable
{
    public readonly GameRun Run = new GameRun();
    /// <summary>
    /// The text returned for the whole fixture script, dumps included, kept so tests can check it
    /// without replaying.
    /// </summary>
    public readonly string Output;

    public PlayerAtTheBossStage()
    {
        // The script clicks UIStageInfo/PlayBtn straight after each win's 400 frames, so it
        // depends on each win leaving the next stage's info window open. Dumps are taken as stages
        // 3 and 4 start and after stage 4 is won, when UIUnlockItem is closed with OKBtn.
        Output = Run.Play(GameRun.Script(
            GameRun.WinFirstStage, "click UIFTUE/NextBtn", "frames 50", "click UIStageInfo/PlayBtn", "frames 150",
            "swipe Block(3,4) right", "swipe Block(6,4) right", "swipe Block(4,0) down", "frames 400",
            "click UIStageInfo/PlayBtn", "frames 150", "screen",
            "swipe Block(4,3) right", "swipe Block(1,4) right", "swipe Block(2,5) down", "frames 400",
            "click UIStageInfo/PlayBtn", "frames 150", "screen",
            "swipe Block(5,4) down", "swipe Block(0,1) down", "swipe Block(4,5) right", "swipe Block(5,1) right",
            "swipe Block(5,5) right", "swipe Block(0,3) down", "swipe Block(3,4) down", "swipe Block(4,2) right",
            "frames 400", "screen", "click UIUnlockItem/OKBtn", "frames 100"));
    }

    public void Dispose()
    {
        Run.Dispose();
    }
}

/// <summary>The stage types: each plays with its own head and target, and is won by reaching it.</summary>
public class StageTypeTests : IClassFixture<PlayerAtTheBossStage>
{
    readonly PlayerAtTheBossStage m_player;

    public StageTypeTests(PlayerAtTheBossStage player)
    {
        m_player = player;
    }

    [Fact]
    public void FishAndGiftStagesAreWonByCollectingTheirTargets()
    {
        Assert.Contains("label Fish/CollectFish: 2", m_player.Output);
        Assert.Contains("label Table/Gift/CollectGift: 3", m_player.Output);
        Assert.Contains("UIUnlockItem", m_player.Output);
        Assert.Contains("label MessageLabel: Your reward: coins", m_player.Output);
        // Stages 1 to 4 each hold 3 stars, and stage 5 is still 0.
        Assert.StartsWith("3,3,3,3,0,", m_player.Run.SavedString("StageStars"));
    }

    [Fact]
    public void BossStageIsWonByBringingTheBossDown()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string screen = run.Play(GameRun.Script("frames 200", "click UILogin/PlayBtn", "frames 200", "tap StageButtons/Stage5", "frames 60",
                "click UIStageInfo/PlayBtn", "frames 150", "screen",
                "swipe Block(5,6) down", "swipe Block(6,5) down", "swipe Block(0,3) right", "swipe Block(1,5) right",
                "swipe Block(1,6) right", "swipe Block(2,5) right", "swipe Block(5,2) down", "frames 400"));
            // The only dump is taken before the seven swipes, so 100% is the boss's health at the
            // start. The win shows as stage 5's entry becoming 3.
            Assert.Contains("HpPercent: 100%", screen);
            Assert.StartsWith("3,3,3,3,3,", run.SavedString("StageStars"));
        }
    }

    [Fact]
    public void AHammerBoughtWithCoinsBreaksABlockWithoutTakingAStep()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // UseItem1Btn opens UIGetItem, and ConfirmBtn buys the hammer with coins. It then
            // shows as one free item in screens[2]. Tapping a block spends it: FreeItem1 is gone
            // in screens[3] and MoveStep is still 12.
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "tap StageButtons/Stage5", "frames 60",
                "click UIStageInfo/PlayBtn", "frames 150", "click UseItem1Btn",
                "frames 30", "screen", "click UIGetItem/ConfirmBtn", "frames 60",
                "screen", "tap Block(3,3)", "frames 60", "screen");
            string[] screens = screen.Split("== screen ==\n");
            Assert.Contains("IntroduceLabel: Hammer", screen);
            Assert.Contains("label UseItem1Btn/FreeItem1: 1", screens[2]);
            Assert.DoesNotContain("FreeItem1", screens[3]);
            Assert.Contains("label MoveStep: 12", screens[3]);
            Assert.Equal("0,0,1", run.SavedString("ActivityMissionProgress"));
        }
    }

    [Fact]
    public void CancellingAChosenItemTakesItsPromptAway()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "tap StageButtons/Stage5", "frames 60",
                "click UIStageInfo/PlayBtn", "frames 150", "click UseItem1Btn", "frames 30", "click UIGetItem/ConfirmBtn",
                "frames 60", "screen", "click ItemAlertBoard/CancelBtn", "frames 40", "screen");
            string[] screens = screen.Split("== screen ==\n");
            // While a chosen item waits for a block, ItemAlertBoard shows its prompt. Cancelling
            // removes the board but keeps the bought hammer as one free item.
            Assert.Contains("label ItemAlertBoard/ItemText: Tap a block to break it.", screens[1]);
            Assert.DoesNotContain("ItemAlertBoard", screens[2]);
            Assert.Contains("label UseItem1Btn/FreeItem1: 1", screens[2]);
        }
    }

    [Fact]
    public void APreGameItemBoughtWithCoinsIsChosenAtOnce()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // Buying Item2 through UIGetItem also selects it, so UIPreGameItem's ConfirmBtn starts
            // the stage with 12 + 5 = 17 moves.
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "tap StageButtons/Stage5", "frames 60",
                "click UIStageInfo/PlayBtn", "frames 150", "click PreGameItemBtn", "frames 30", "click Item2", "frames 30",
                "click UIGetItem/ConfirmBtn", "frames 60", "screen", "click UIPreGameItem/ConfirmBtn", "frames 60", "screen");
            string[] screens = screen.Split("== screen ==\n");
            Assert.Contains("label Body/List/Item2/ItemIcon/ItemNum: 1", screens[1]);
            Assert.Contains("label Body/List/Item2/DesTxt: Start the stage with 5 more moves.", screens[1]);
            Assert.Contains("label MoveStep: 17", screens[2]);
        }
    }

    [Fact]
    public void AScoreStageEndedBelowItsFirstStarOffersOnlyGivingUp()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // Five lives are saved so the run can enter stage 5 and then stage 6 in the same
            // script.
            run.Save("Ints", "HeartCount", 5);
            string screen = run.Play(GameRun.Script("frames 200", "click UILogin/PlayBtn", "frames 200",
                "tap StageButtons/Stage5", "frames 60", "click UIStageInfo/PlayBtn", "frames 150",
                "swipe Block(5,6) down", "swipe Block(6,5) down", "swipe Block(0,3) right", "swipe Block(1,5) right",
                "swipe Block(1,6) right", "swipe Block(2,5) right", "swipe Block(5,2) down", "frames 400",
                "click UIStageInfo/PlayBtn", "frames 150", "screen",
                "swipe Block(2,1) right", "swipe Block(2,2) right", "swipe Block(1,6) right", "swipe Block(2,0) right",
                "swipe Block(4,1) down", "frames 100", "screen"));
            // LastIndexOf starts end at the last NGUIRootUI line, so it holds only the final dump,
            // the one taken after stage 6's five swipes.
            string end = screen.Substring(screen.LastIndexOf("NGUIRootUI\n"));
            Assert.Contains("label MoveStep: 5", screen);
            Assert.Contains("UIGameEndSpecial", end);
            Assert.Contains("button GiveUpBtn", end);
            Assert.DoesNotContain("PlayOn", end);
            // Stage 6 ends with its entry at 0 after stage 5's 3, so no star was reached and only
            // GiveUpBtn is offered.
            Assert.StartsWith("3,3,3,3,3,0,", run.SavedString("StageStars"));
        }
    }

    [Fact]
    public void TheGuideGiftOfFourStagesWonIsPaidOnceAtLogin()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string first = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "screen");
            // A second login in the same run must not pay the guide gift again, and
            // GuildRewardState's first entry is saved as 1.
            string again = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "screen");
            // The gift stage's 100 coins and the first block's guide gift of 50.
            Assert.Contains("MoneyNumber: 150", first);
            Assert.Contains("MoneyNumber: 150", again);
            Assert.StartsWith("1,0,", run.SavedString("GuildRewardState"));
        }
    }

    [Fact]
    public void TheSecondDaysRewardFliesIntoTheBagAndTheMapMenuStays()
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            // The first day's reward was taken yesterday.
            run.Save("Ints", "DailyGetRewardDay", int.Parse(DateTime.Now.AddDays(-1).ToString("yyMMdd")));

            // The saved day is yesterday's date in yyMMdd form parsed to an int, so the login
            // offers the next day's reward. OKBtn takes it, and 400 frames let it fly to the bag.
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click UIDailyRewards/OKBtn", "frames 400",
                "screen", "click MainMenu/MainBtn", "click MainMenuItems/BagBtn", "frames 60", "screen");
            string[] screens = screen.Split("== screen ==\n");
            // After the reward, the HUD's main and store buttons are still in the dump, and the
            // bag then lists the Hammer.
            Assert.Contains("UIHud/MainMenu/MainBtn\n", screens[1]);
            Assert.Contains("RightMenu/StoreBtn2\n", screens[1]);
            Assert.Contains("label Item0/ItemName: Hammer", screens[2]);
            Assert.Equal(1, run.SavedInt("DailyRewardedDay"));
        }
    }
}

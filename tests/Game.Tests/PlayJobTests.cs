/*
 * Plays the game from a fresh save or from a first-stage win, each test in its own GameRun. Three
 * kinds of output are checked: the screen dumps asked for with the 'screen' command, the run's
 * log, and values saved under keys such as HeartCount and StageStars. Where a script asks for
 * several screens, the output is split on the '== screen ==' marker. So screens[0] is whatever
 * came before the first dump and screens[1] is the first screen itself.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The player's jobs, each through the game's own start (the host) and its input commands.
/// </summary>
public class PlayJobTests
{
    /// <summary>Swipes that keep stage 2 going without reaching its targets until its 15 steps run out.</summary>
    static readonly string[] SpendStageTwoSteps =
    {
        "swipe Block(3,1) down", "swipe Block(4,1) down", "swipe Block(2,0) down", "swipe Block(4,0) down",
        "swipe Block(0,0) down", "swipe Block(2,0) right", "swipe Block(1,0) down", "swipe Block(3,0) down",
        "swipe Block(1,0) right", "swipe Block(1,0) down", "swipe Block(0,0) down", "swipe Block(6,0) down",
        "swipe Block(3,0) right", "swipe Block(1,0) right", "swipe Block(1,0) down",
    };

    [Fact]
    public void FreshStartLoadsIntoTheFirstStage()
    {
        using (GameRun run = new GameRun())
        {
            string screen = run.Play("frames 150", "screen");
            Assert.Contains("UIGameProgress", screen);
            Assert.Contains("label MoveStep: 10", screen);
            // A fresh start enters stage 1 at once, and entering spends a life, so 4 of the cap of
            // 5 remain and stage 1's PlayCount is already 1.
            Assert.Equal(4, run.SavedInt("HeartCount"));
            Assert.Equal(1, (int)JObject.Parse(run.SavedString("GameStatistics"))["Stages"]["1"]["PlayCount"]);
        }
    }

    [Fact]
    public void LeavingTheGamePausesItAndComingBackPlaysTheStageMusicAgain()
    {
        using (GameRun run = new GameRun())
        {
            run.Play("frames 150", "pause", "resume");
            // These lines must appear in this exact order with nothing between them: pausing stops
            // GameMusic after pausing all audio, and resuming unpauses and starts GameMusic again.
            Assert.Contains("App Paused = True\nAudioController: pause all\nAudioController: stop music GameMusic\n" +
                "App Paused = False\nAudioController: unpause all\nAudioController: music GameMusic\n", run.Log);
        }
    }

    [Fact]
    public void WinningAStageSavesItsStarsAndOpensTheNextFromTheMap()
    {
        using (GameRun run = new GameRun())
        {
            string screen = run.Play(GameRun.Script(GameRun.WinFirstStage, "screen", "click UIFTUE/NextBtn", "frames 50", "screen"));
            Assert.Contains("RightMenu/StoreBtn2", screen);
            Assert.Contains("label LevelNumber: Level 2", screen);
            // StageStars is a comma list with one entry per stage: stage 1 holds its 3 stars, and
            // stage 2 is only opened, so it holds 0.
            Assert.StartsWith("3,0,", run.SavedString("StageStars"));
            Assert.NotEqual("0", run.SavedString("StageScores").Split(',')[0]);
        }
    }

    [Fact]
    public void WinningTheFirstStageOpensTheMapWithTheFirstAreasStory()
    {
        using (GameRun run = new GameRun())
        {
            string[] win = GameRun.WinFirstStage;
            // The win script is split at its first UIStory click. The commands before it run and a
            // screen is taken with the story still up. Then the rest, starting with that click,
            // runs and a second screen is taken.
            string screen = run.Play(GameRun.Script(win.TakeWhile(c => !c.StartsWith("click UIStory")).ToArray(), "screen",
                win.SkipWhile(c => !c.StartsWith("click UIStory")).ToArray(), "screen"));
            string[] screens = screen.Split("== screen ==\n");
            Assert.Contains("UIStory\n  label DialogContent: Welcome to the forest!", screens[1]);
            Assert.DoesNotContain("UIStory", screens[2]);
            Assert.Contains("label TipText: Tap stage 2 to play on.", screens[2]);
            Assert.Equal(0, run.SavedInt("NeedPlayArearTip"));
        }
    }

    [Fact]
    public void ReturningPlayerGoesFromLoginToTheMapAndIntoAStage()
    {
        using (GameRun run = new GameRun())
        {
            run.Play(GameRun.WinFirstStage);
            string login = run.Play("frames 200", "screen");
            Assert.Contains("UILogin", login);
            Assert.Contains("button PlayBtn", login);
            string map = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "screen",
                "tap StageButtons/Stage2", "frames 60", "screen", "click UIStageInfo/PlayBtn", "frames 150", "screen");
            Assert.Contains("RightMenu/StoreBtn2", map);
            Assert.Contains("label LevelNumber: Level 2", map);
            // 15 is stage 2's starting step count, the same number of swipes SpendStageTwoSteps
            // holds.
            Assert.Contains("label MoveStep: 15", map);
        }
    }

    [Fact]
    public void RunningOutOfStepsLosesTheStageAndLeadsBackToTheMap()
    {
        using (GameRun run = new GameRun())
        {
            // The 15 swipes use up every step of stage 2 without reaching its targets, so
            // UIGameEnd shows. GiveUpBtn2 then leads to UIRetry, and its CloseBtn returns to the
            // map.
            string screen = run.Play(GameRun.Script(GameRun.WinFirstStage, "click UIFTUE/NextBtn", "frames 50", "click UIStageInfo/PlayBtn",
                "frames 150", SpendStageTwoSteps, "frames 100", "screen",
                "click Buy1Board/GiveUpBtn2", "frames 100", "screen", "click UIRetry/CloseBtn", "frames 100", "screen"));
            string[] screens = screen.Split("== screen ==\n");
            Assert.Contains("UIGameEnd", screens[1]);
            Assert.Contains("label MoveStep: 0", screens[1]);
            Assert.Contains("Buy1Board/GiveUpBtn2", screens[1]);
            Assert.Contains("UIRetry", screens[2]);
            Assert.Contains("RightMenu/StoreBtn2", screens[3]);
            // The loss leaves stage 2's entry at 0 while stage 1 keeps its 3.
            Assert.StartsWith("3,0,", run.SavedString("StageStars"));
        }
    }
}

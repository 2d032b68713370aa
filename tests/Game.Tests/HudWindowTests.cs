using System;
using Xunit;

/// <summary>A player who has won the first stage and comes back to the map.</summary>
public class ReturningPlayer : IDisposable
{
    public readonly GameRun Run = new GameRun();

    public ReturningPlayer()
    {
        Run.Play(GameRun.WinFirstStage);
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
    [InlineData("UIHud/StoreBtn2", "UIStore")]
    [InlineData("HeartBoard/AddHeartBtn", "UINoMoreHearts")]
    [InlineData("UIHud/BagBtn", "UIBaggage")]
    [InlineData("UIHud/SettingBtn", "UISetting")]
    [InlineData("ArchivementBoard/ArchivementBtn", "UIArchivement")]
    [InlineData("MapBoard/MapBtn", "UIBlockerSelector")]
    [InlineData("UIHud/MyInfoBtn", "UIUserInfo")]
    [InlineData("MissionBoard/MissionBtn", "UIMission")]
    [InlineData("VIPBoard/VIPBtn", "UIVIPAd")]
    [InlineData("FestivalGiftBoard/FestivalGiftBtn", "UIGift")]
    public void HudButtonOpensItsWindow(string button, string window)
    {
        using (GameRun run = new GameRun(m_player.Run))
        {
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click " + button, "frames 60", "screen");
            Assert.Contains("Anchor/" + window + "\n", screen.Replace("\r", ""));
        }
    }
}

using Xunit;

/// <summary>
/// Buying: the store's purchases go through the billing service, which answers unpaid here, so
/// nothing is granted.
/// </summary>
public class StoreTests
{
    [Fact]
    public void BuyingCoinsWithMoneyEndsUnpaid()
    {
        using (GameRun run = new GameRun())
        {
            run.Play(GameRun.WinFirstStage);
            string screen = run.Play("frames 200", "click UILogin/PlayBtn", "frames 200", "click UIHud/CoinsBoard/AddCoinBtn",
                "frames 40", "click BuyItem1/BuyCoinBtn", "frames 20", "screen", "click UIMessageBox/OKBtn", "frames 20");
            Assert.Contains("UIStore", screen);
            Assert.Contains("MessageText: The purchase failed.", screen);
            Assert.Null(run.SavedString("Coins"));
            Assert.Null(run.SavedInt("Coins"));
        }
    }
}

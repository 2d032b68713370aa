/// <summary>
/// One row of the "GameItemPacks" table: the items given to play on after a failed stage, for
/// coins or for real money.
/// </summary>
public class GameItemPack
{
    public int Coin { get; set; }

    public int PayIndex { get; set; }

    public float Price { get; set; }

    public GameRewards items { get; set; }
}

/// <summary>
/// One row of the "GiftBags" table: a bundle of rewards sold for coins (PayType 0) or real money
/// (through the payment item PayIndex). Its Id is the index of its purchase count in
/// LocalUser.HasBuyGiftBags.
/// </summary>
public class GiftBag
{
    public int Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// 2 marks a bag with a limited number of purchases, shown with the limit art.
    /// </summary>
    public int type { get; set; }

    /// <summary>
    /// 0 when paid with coins, else paid through the payment item PayIndex.
    /// </summary>
    public int PayType { get; set; }

    public int PayIndex { get; set; }

    /// <summary>
    /// The price asked, in coins or money as PayType says.
    /// </summary>
    public float Price { get; set; }

    /// <summary>
    /// The money the pay channel charges, used to offer the cheapest bag first.
    /// </summary>
    public float PayPrice { get; set; }

    /// <summary>
    /// The prices before the discount; the windows show the first.
    /// </summary>
    public float[] Discount { get; set; }

    /// <summary>
    /// How often the bag can be bought; -1 for no limit.
    /// </summary>
    public int BuyCount { get; set; }

    /// <summary>
    /// Position in the store's gift list; 0 keeps the bag out of the store.
    /// </summary>
    public int Order { get; set; }

    public GameRewards Rewards { get; set; }

    public int GetHasBuyCount()
    {
        return LocalUser.Current.HasBuyGiftBags[Id];
    }

    public bool IsAvailable()
    {
        return BuyCount == -1 || GetHasBuyCount() < BuyCount;
    }

    /// <summary>
    /// False for an id that no bag has.
    /// </summary>
    public static bool IsGiftBagAvailable(int id)
    {
        GiftBag bag = CapsConfig.GiftBags.Find(p => p.Id == id);
        return bag != null && bag.IsAvailable();
    }
}

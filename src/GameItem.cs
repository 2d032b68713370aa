/// <summary>
/// One row of the "GameItems" table: what an item costs in coins, from which stage it can be used
/// and whether the store and the bag offer it.
/// </summary>
public class GameItem
{
    public PurchasedItem Item { get; set; }

    public int Price { get; set; }

    public int UnLockStage { get; set; }

    public bool IsStore { get; set; }

    /// <summary>
    /// Position in the store; rows with 0 are not listed.
    /// </summary>
    public int StoreOrder { get; set; }

    /// <summary>
    /// True for items the bag window lets the player use (the heart items).
    /// </summary>
    public bool UseInBag { get; set; }
}

/// <summary>
/// Caches each PurchasedItem value's ToString name up to ENUM_END so that lookups skip repeated
/// conversion. Init must run before GetPurchasedItemName, which indexes the cache directly.
/// </summary>
public class GameEnum
{
    private static string[] purchasedItemName;

    public static void Init()
    {
        purchasedItemName = new string[(int)PurchasedItem.ENUM_END];
        for (int i = 0; i < (int)PurchasedItem.ENUM_END; i++)
        {
            PurchasedItem id = (PurchasedItem)i;
            purchasedItemName[i] = id.ToString();
        }
    }

    public static string GetPurchasedItemName(PurchasedItem id)
    {
        return purchasedItemName[(int)id];
    }
}

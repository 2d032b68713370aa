/// <summary>
/// The packs offered to play on after a failed stage; the number is the index in
/// CapsConfig.GameItemPacks. UIGameEnd picks a step pack by how often the player has continued
/// (0 to 3), so the four step packs come first.
/// </summary>
public enum PurchasedItemPack
{
    ItemAfterGame_PlusStep1,
    ItemAfterGame_PlusStep2,
    ItemAfterGame_PlusStep3,
    ItemAfterGame_PlusStep4,
    ItemAfterGame_PlusBombTime,
    None,
}
